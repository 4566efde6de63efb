using System.Collections.Generic;
using System.ComponentModel;
using CalteRia;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Data;
using Paris.System.FSM;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;

public sealed class PartyPizza : Pizza
{
    private enum PartyPizzaStates : int
    {
        /// <summary>
        /// These ids share one FSM with the states registered by base.AddStates, so they must not
        /// collide with the base state ids.
        /// </summary>
        WaitForGameLoad = 3,
        Morph = 4,

        Count,
    }

    private const byte IdleState = 0;

    // Morph animation state, active when transitioning between single-player and multi-player party forms.
    private const float MORPH_BLINK_DURATION = 0.3f;
    /// <summary>
    /// The blink period is 2 × 0.05 = 0.1s. The box is hidden for the first half of each period and
    /// shown for the second half. Over 0.3s that gives three blinks, starting hidden at timer 0.
    /// </summary>
    private const float MORPH_BLINK_INTERVAL = 0.05f;

    private bool _isPartyForm = true;
    private int _previousPlayerCount = 1;
    private float _morphTimer;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class"), Description("Zone where this pickup can be collected, in the XZ plane.")]
    public Rectangle PartyPickupZone { get; set; } = new(-8, -8, 16, 16);

    // Override base PickupZone with configurable XZ-plane zone for party form since Pizza's Hitbox might be too big.
    public override Rectangle PickupZone => _isPartyForm ? PartyPickupZone : base.PickupZone;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class"), Description("Range of Y values where this pickup can be collected.")]
    public Range PartyPickupDepth { get; set; } = new(min: -8f, max: 8f);

    // Override base PickupDepth with configurable Y range for party form since Pizza's PickupDepth might be too big.
    public override Range PickupDepth => _isPartyForm ? PartyPickupDepth : base.PickupDepth;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Animation"), Description("Opened loop animation.")]
    public AnimationID PartyUnopenedIdleAnim { get; set; } = new(name: "PartypizzaIdle");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Animation"), Description("Opened loop animation.")]
    public AnimationID PartyOpenedIdleAnim { get; set; } = new(name: "PartypizzaLoop");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Animation"), Description("Opened loop animation.")]
    public AnimationID PartyOpenedIdleSteamAnim { get; set; } = new(name: "PartypizzaLoopSteam");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Animation"), Description("Box opening animation.")]
    public AnimationID PartyOpeningAnim { get; set; } = new(name: "PartypizzaOpen");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Animation"), Description("Box opening steam animation.")]
    public AnimationID PartyOpeningSteamAnim { get; set; } = new(name: "PartypizzaStartSteam");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class"), Description("Amount of HP to heal when in Party Pizza Form; -1 for full HP.")]
    public int PartyHealAmount { get; set; } = -1;

    public override void Init()
    {
        base.Init();
        PartyUnopenedIdleAnim.Source = Animator;
        PartyOpenedIdleAnim.Source = Animator;
        PartyOpenedIdleSteamAnim.Source = Animator;
        PartyOpeningAnim.Source = Animator;
        PartyOpeningSteamAnim.Source = Animator;
    }

    protected override void AddStates()
    {
        base.AddStates(); // Need to keep Pizza's states to switch to Pizza form from editor.
        _fsm.AddState(new FSM.State(StateWaitForGameLoad));
        _fsm.AddState(new FSM.State(StateMorph));
    }

    public override void Reset()
    {
        _isPartyForm = true; // Show party form during game load so players don't see Pizza flash on screen when loading into a party pizza session.
        base.Reset();
        // In editor mode the box stays in the state base.Reset leaves it in, with no wait for
        // players.
        if (!ContextManager.Singleton.EditorMode)
        {
            _fsm.SetState((byte)PartyPizzaStates.WaitForGameLoad);
        }
    }

    public override bool CanPickup(Player player)
    {
        if (_isPartyForm)
        {
            // Can pick up if there is at least one non-dead player that is not at full health.
            foreach (IPlayer p in Scene2d.Active.Players.Values)
            {
                Player pl = (Player)p;
                // In party form the picking player is ignored. Any living player below max HP,
                // local or not, makes the box collectible.
                if (!pl.IsDead && pl.HP < pl.MaxHP)
                    return true;
            }
            return false;
        }

        return base.CanPickup(player);
    }

    protected override void ApplyPickupEffect()
    {
        if (_isPartyForm)
        {
            // Heal all players and show heal FX on them.
            // To avoid overflowing Save.CoopPlayersCollected Count when playing Co-op mode on the same device at the same time, keep track Saves being updated.
            List<StatsAchievementsSave> savesUpdated = new();
            foreach (IPlayer p in Scene2d.Active.Players.Values)
            {
                Player pl = (Player)p;

                if (pl.IsDead)
                    continue;

                // Show heal FX on player.
                GameObject2d healFx = GameObjectPoolManager.Singleton.SpawnObject(
                    GameSettings.Singleton.HealFXPath,
                    pl.Position + Vector3.UnitY * 0.1f + ((pl.Animator.GetCurrentFrameRect(false).Height / 2) * Vector3.UnitZ));
                healFx.Link = pl;
                pl.StartReviveFlashFX();

                if (pl.PInfo.IsLocalPlayer)
                {
                    // Only heal local players.
                    pl.Heal(PartyHealAmount);
                }

                // Local co-op players can share one save. Counting each save once means two
                // players on one save add 1, not 2. Dead players are skipped above and never
                // counted.
                if (pl.CurrentSave is not null && !savesUpdated.Contains((StatsAchievementsSave)pl.CurrentSave))
                {
                    savesUpdated.Add((StatsAchievementsSave)pl.CurrentSave);
                    StatsManagerBase.Singleton.IncrementStatForSave((StatsAchievementsSave)pl.CurrentSave, (int)GameStatsID.PizzasEaten, 1f);
                }
            }
        }
        else
        {
            base.ApplyPickupEffect(); // Regular Pizza heal with full-screen healing FX.
        }
    }

    protected override void StartOpening()
    {
        base.StartOpening();
        if (_isPartyForm)
            Animator.CurrentAnimationID = PartyOpeningAnim.GetAnimID();
    }

    /// <summary>
    /// When PartyOpeningAnim has no valid id (negative), only the base check decides whether
    /// opening is finished.
    /// </summary>
    protected override bool IsOpeningFinished() => base.IsOpeningFinished() || (PartyOpeningAnim.GetAnimID() >= 0 && Animator.CurrentAnimationID == PartyOpeningAnim.GetAnimID() && Animator.Finished);

    protected override void FinishOpening()
    {
        base.FinishOpening();
        if (_isPartyForm)
        {
            // Loop with steam into opened animation after opening finishes.
            Animator.CurrentAnimationID = PartyOpenedIdleAnim.GetAnimID();
            _steamAnim.CurrentAnimationID = PartyOpeningSteamAnim.GetAnimID();
        }
    }

    protected override void RenderBoxes()
    {
        // In the editor both the base boxes and the party boxes are drawn. In game only the boxes
        // of the current form are drawn.
        if (ContextManager.Singleton.EditorMode || !_isPartyForm)
            base.RenderBoxes(); // To display box collisions in editor/dev mode, only show base's boxes if in Single-player Mode.

        if (ContextManager.Singleton.EditorMode || _isPartyForm)
        {
            // Show PartyPickupZone and PartyPickupDepth.
            Vector2 screenPos = ParisMath.To2D(Position);
            Rectangle zone = PartyPickupZone;
            Range depth = PartyPickupDepth;

            // For editor/dev mode, display XZ-plane zone (same style as Pizza's Hitbox zone).
            Renderer.Singleton.DrawRectangle(
                new Rectangle((int)screenPos.X + zone.X, (int)screenPos.Y + (int)depth.Min, zone.Width, (int)depth.Spread),
                Color.Green);

            // Displays Y-depth range (same style as Pizza's PickupDepth zone).
            Renderer.Singleton.DrawRectangle(
                new Rectangle((int)screenPos.X + zone.X, (int)screenPos.Y + (int)depth.Max - zone.Y - zone.Height, zone.Width, zone.Height),
                Color.Yellow);
        }
    }

    private void StateWaitForGameLoad(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                Visible = false;
                _steamAnim.Visible = false;
                break;

            case FSM.StateStep.Tick:
                // With zero players the box stays hidden here indefinitely. Form selection waits
                // until the player list is synched and non-empty.
                if (PlayerManager.Singleton.Synched && PlayerManager.Singleton.Players.Count > 0)
                {
                    // Determine initial form using player count and proceed to Idle state.
                    _previousPlayerCount = PlayerManager.Singleton.Players.Count;
                    // Exactly one player gives the regular Pizza form, and two or more give the
                    // party form.
                    _isPartyForm = PlayerManager.Singleton.Players.Count > 1;
                    _fsm.ChangeState(IdleState);
                }
                break;

            case FSM.StateStep.Destructor:
                // This undoes the hiding done in Enter, so the box appears only once its form is
                // known.
                Visible = true;
                break;
        }
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // In the editor the form is left as set, so the designer can switch to Pizza form.
                // In game, every entry to Idle, including after Morph, re-derives the form.
                if (!ContextManager.Singleton.EditorMode)
                {
                    // Determine form using player count when entering Idle during game load.
                    _previousPlayerCount = PlayerManager.Singleton.Players.Count;
                    _isPartyForm = PlayerManager.Singleton.Players.Count > 1;
                }
                if (_isPartyForm)
                    Animator.CurrentAnimationID = PartyUnopenedIdleAnim.GetAnimID();
                break;

            case FSM.StateStep.Tick:
                if (_isOpened && _steamActive
                    && _steamAnim.CurrentAnimationID == PartyOpeningSteamAnim.GetAnimID() && _steamAnim.Finished)
                {
                    // The opening steam runs once, then hands over to the looping steam animation.
                    _steamAnim.CurrentAnimationID = PartyOpenedIdleSteamAnim.GetAnimID();
                }

                // Check for player count change to trigger morph animation and form swap.
                if (!_fsm.HasChanged && _previousPlayerCount != PlayerManager.Singleton.Players.Count)
                {
                    _previousPlayerCount = PlayerManager.Singleton.Players.Count;
                    _isPartyForm = PlayerManager.Singleton.Players.Count > 1;
                    if (IsVisibleOnScreen)
                        _fsm.ChangeState((byte)PartyPizzaStates.Morph);
                    else
                        _fsm.ChangeState(IdleState); // Snap to new idle form when offscreen.
                }

                break;
        }
    }
    private void StateMorph(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _morphTimer = 0f;
                // Steam stays hidden during the blink. Visible is rewritten every Update from the
                // timer.
                _steamAnim.Visible = false;
                break;

            case FSM.StateStep.Tick:
                _morphTimer += deltaTime;
                // With a duration of 0.3s the form swaps at 0.15s.
                float swapThreshold = MORPH_BLINK_DURATION / 2f; // Swap form at exactly halfway of morph animation.

                // Determine form based on morph animation timer.
                bool shouldBeParty = _morphTimer >= swapThreshold ? _isPartyForm : !_isPartyForm;

                // Blink on/off in morph animation.
                bool visible = (_morphTimer % (MORPH_BLINK_INTERVAL * 2f)) >= MORPH_BLINK_INTERVAL;

                Animator.CurrentAnimationID = shouldBeParty ? PartyUnopenedIdleAnim.GetAnimID() : UnopenedIdleAnim.GetAnimID();
                Visible = visible;

                if (_morphTimer >= MORPH_BLINK_DURATION)
                    _fsm.ChangeState(IdleState);
                break;

            case FSM.StateStep.Destructor:
                Visible = true;
                break;
        }
    }
}
