/*
 * Builds the player's state machine and the glue around it. AddStates registers every player
 * state. The input helpers block input while the main HUD is paused, and CanNetworkChangeToState
 * filters which states a network update may force. PreventPitFalloff stops the player stepping
 * into pits, and the render-priority overrides handle the squished state. AddMessageLinks
 * subscribes the player to engine and game messages. Init resolves attack stats, FX pools and HUD
 * menus outside editor mode and stores them in fields that Uninit and Removed later release. Each
 * state ID constant has to stay in step with the order of the AddState calls.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Menu.Control;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Combat;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Input;

namespace Paris.Game.Actor;

public partial class Player : Character, IPlayer, IHealthBlink
{
    /// <summary>
    /// Each ID equals the zero-based position of its state in the list of AddState calls below. For
    /// example, StateFall is the fifth entry, so its ID is 4, and StateSuckedInSurvivalPortal is
    /// the eighty-ninth, so its ID is 88. Inserting, removing or reordering an AddState call before
    /// one of these states leaves its constant pointing at a different state.
    /// </summary>
    private const byte STATE_ID_FALL = 4;
    private const byte STATE_ID_LAND = 5;
    private const byte STATE_ID_HEAVY_SWING_SECOND_ATTACK = 26;
    private const byte STATE_ID_THROW = 33;
    private const byte STATE_ID_SLAM = 34;
    private const byte STATE_ID_TOSS = 35;
    private const byte STATE_ID_SUPLEX = 36;
    private const byte STATE_ID_GRAB_REACTION = 40;
    private const byte STATE_ID_RAT_KING_GRAB_REACTION_END = 47;
    private const byte STATE_ID_MOUSER_MODEL3_GRAB_REACTION_END = 50;
    private const byte STATE_ID_THROWN = 51;
    private const byte STATE_ID_KO = 62;
    private const byte STATE_ID_CUTSCENE = 64;
    private const byte STATE_ID_LEVEL_CELEBRATION = 73;
    private const byte STATE_ID_SQUISHED = 81;
    private const byte STATE_ID_SUCKED_IN_SURVIVAL_PORTAL = 88;

    /// <summary>
    /// The base states are registered first, then the player's states in a fixed order. The byte
    /// constants above and the IDs checked elsewhere follow that order, so new states are only
    /// harmless when appended at the end.
    /// </summary>
    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(new(StateIdle));
        _fsm.AddState(new(StateWalk));
        _fsm.AddState(new(StateSprint));
        _fsm.AddState(new(StateJump));
        _fsm.AddState(new(StateFall));
        _fsm.AddState(new(StateLand));
        _fsm.AddState(new(StateStationaryAttack));
        _fsm.AddState(new(StateStationaryAttack2));
        _fsm.AddState(new(StateStationaryAttack3));
        _fsm.AddState(new(StateStationaryAttack4));
        _fsm.AddState(new(StateStationaryAttackFinisher));
        _fsm.AddState(new(StateMovingAttack));
        _fsm.AddState(new(StateMovingAttack2));
        _fsm.AddState(new(StateMovingAttack3));
        _fsm.AddState(new(StateMovingAttack4));
        _fsm.AddState(new(StateMovingAttackFinisher));
        _fsm.AddState(new(StateAerialAttack));
        _fsm.AddState(new(StateAerialAttack2));
        _fsm.AddState(new(StateAerialAttack3));
        _fsm.AddState(new(StateAerialAttackFinisher));
        _fsm.AddState(new(StateBackKickAttack));
        _fsm.AddState(new(StateHomerunAttack));
        _fsm.AddState(new(StateSpecialAttack));
        _fsm.AddState(new(StateShoulderBashAttack));
        _fsm.AddState(new(StateHeavySwingCharging));
        _fsm.AddState(new(StateHeavySwingAttack));
        _fsm.AddState(new(StateHeavySwingSecondAttack));
        _fsm.AddState(new(StateDiveKick));
        _fsm.AddState(new(StateSuperDiveKick));
        _fsm.AddState(new(StateRisingKick));
        _fsm.AddState(new(StateWhirlwindAttack));
        _fsm.AddState(new(StateGrab));
        _fsm.AddState(new(StateGrabAbort));
        _fsm.AddState(new(StateThrow));
        _fsm.AddState(new(StateSlam));
        _fsm.AddState(new(StateToss));
        _fsm.AddState(new(StateSuplex));
        _fsm.AddState(new(StateHurt));
        _fsm.AddState(new(StateKnockdownFall));
        _fsm.AddState(new(StateDizzy));
        _fsm.AddState(new(StateGrabReaction));
        _fsm.AddState(new(StateLassoGrabReaction));
        _fsm.AddState(new(StateWhipGrabReaction));
        _fsm.AddState(new(StateSmallBiteGrabReaction));
        _fsm.AddState(new(StateBigBiteGrabReaction));
        _fsm.AddState(new(StatePizzaMonsterBiteGrabReaction));
        _fsm.AddState(new(StateRatKingGrabReaction));
        _fsm.AddState(new(StateRatKingGrabReactionEnd));
        _fsm.AddState(new(StateSuperShredderGrabReaction));
        _fsm.AddState(new(StateMouserModel3GrabReaction));
        _fsm.AddState(new(StateMouserModel3GrabReactionEnd));
        _fsm.AddState(new(StateThrown));
        _fsm.AddState(new(StateGetUp));
        _fsm.AddState(new(StateBackflip));
        _fsm.AddState(new(StateFlyingKick));
        _fsm.AddState(new(StateSuperFlyingKick));
        _fsm.AddState(new(StateFlyingGuillotine));
        _fsm.AddState(new(StateSomersaultAttack));
        _fsm.AddState(new(StateRoundOff));
        _fsm.AddState(new(StateRoll));
        _fsm.AddState(new(StateSlidingKick));
        _fsm.AddState(new(StateTaunt));
        _fsm.AddState(new(StateKO));
        _fsm.AddState(new(StateKO_BNO));

        // Cutscene is the sixty-fifth entry, which gives STATE_ID_CUTSCENE its value of 64.
        _fsm.AddState(new(StateCutscene));

        _fsm.AddState(new(StateFallInHole));

        _fsm.AddState(new(StateCheerUp));
        _fsm.AddState(new(StateCheeredUp));

        _fsm.AddState(new(StateCheeredUpNoEffect));
        _fsm.AddState(new(StateRevive));
        _fsm.AddState(new(StateReviveRecovery));
        _fsm.AddState(new(StateReviveReaction));

        _fsm.AddState(new(StateHowToPlayHop));
        _fsm.AddState(new(StateLevelCelebration));
        _fsm.AddState(new(StateRadicalModeStart));
        _fsm.AddState(new(StateFrozenReaction));
        _fsm.AddState(new(StateBurntReaction));
        _fsm.AddState(new(StateElectrocutedReaction));
        _fsm.AddState(new(StateSandwichAttack));
        _fsm.AddState(new(StateTubularSpinThrower));
        _fsm.AddState(new(StateTubularSpinThrown));
        _fsm.AddState(new(StateSquished));
        _fsm.AddState(new(StateHowToPlayDramaticPause));
        _fsm.AddState(new(StateMutationAttack));
        _fsm.AddState(new(StateMutationHitWall));
        _fsm.AddState(new(StateMutationPose));
        _fsm.AddState(new(StateMutationMorph));
        _fsm.AddState(new(StateTeleportRandom));
        _fsm.AddState(new(StateSuckedInSurvivalPortal));

        _fsm.AddState(new(StateWaitForGameToLoad));
    }

    /// <summary>
    /// Returns false when no controller is attached, or while the main HUD reports a pause, so
    /// states that poll input stop reacting during the pause menu. Otherwise the answer comes
    /// straight from the controller.
    /// </summary>
    protected bool IsTriggered(InputActionID action)
    {
        if (Controller == null)
        {
            return false;
        }
        // The pattern match also yields false when Scene or its HUD is null, or when the HUD is
        // some other type, so in those cases input is not blocked.
        if (Scene?.HUD is Game.HUD.MainHUD hud && hud.Paused)
        {
            return false;
        }
        return Controller.IsTriggered(action);
    }

    /// <summary>
    /// Uses the same two guards as IsTriggered but asks the controller for IsJustTriggered, so both
    /// helpers agree on when input is blocked.
    /// </summary>
    protected bool IsJustTriggered(InputActionID action)
    {
        if (Controller == null)
        {
            return false;
        }
        if (Scene?.HUD is Game.HUD.MainHUD hud && hud.Paused)
        {
            return false;
        }
        return Controller.IsJustTriggered(action);
    }

    /// <summary>
    /// Decides whether a state change received from the network may be applied. The checks run in
    /// order, and the first match wins. Level celebration is accepted before anything else, so it
    /// even overrides an active cutscene. For example, during a cutscene state 73 returns true
    /// while state 62 returns false. IDs that fall through every check are passed to the base rule.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        if (newState == STATE_ID_LEVEL_CELEBRATION)
        {
            return true;
        }

        // While a cutscene is running, only the cutscene state itself (or the celebration above)
        // gets through.
        if (_currentCutscene != null && newState != STATE_ID_CUTSCENE)
        {
            return false;
        }
        // Rejects re-entering the cutscene state while already in it.
        if (newState == STATE_ID_CUTSCENE && _fsm.CurrentState == STATE_ID_CUTSCENE)
        {
            return false;
        }
        // Throw, slam, toss and suplex are each refused outright by the four checks that follow.
        if (newState == STATE_ID_THROW)
        {
            return false;
        }
        if (newState == STATE_ID_SLAM)
        {
            return false;
        }
        if (newState == STATE_ID_TOSS)
        {
            return false;
        }
        if (newState == STATE_ID_SUPLEX)
        {
            return false;
        }
        // Fall is accepted only when the player is currently in KO (ID 62). In any other state a
        // networked fall is refused.
        if (newState == STATE_ID_FALL && !_fsm.IsInState(STATE_ID_KO))
        {
            return false;
        }
        // Land, the grab reaction, the two grab-reaction end states, the second heavy swing,
        // thrown and the survival-portal state are all refused by the remaining checks.
        if (newState == STATE_ID_LAND)
        {
            return false;
        }
        if (newState == STATE_ID_GRAB_REACTION)
        {
            return false;
        }
        if (newState == STATE_ID_RAT_KING_GRAB_REACTION_END || newState == STATE_ID_MOUSER_MODEL3_GRAB_REACTION_END)
        {
            return false;
        }
        if (newState == STATE_ID_HEAVY_SWING_SECOND_ATTACK)
        {
            return false;
        }
        if (newState == STATE_ID_THROWN)
        {
            return false;
        }
        if (newState == STATE_ID_SUCKED_IN_SURVIVAL_PORTAL)
        {
            return false;
        }
        return base.CanNetworkChangeToState(newState);
    }


    /// <summary>
    /// Compares the pit flag at this frame's position with the flag at the previous one. The body
    /// is pushed back only when it has just crossed from non-pit ground onto a pit cell. A body
    /// that was already over a pit keeps moving, and a body that has not moved skips both heightmap
    /// lookups.
    /// </summary>
    private void PreventPitFalloff()
    {
        Vector2 prevPos = ParisMath.ToVector2(BodyComponent.PreviousPosition);
        Vector2 pos = ParisMath.ToVector2(BodyComponent.Position);
        Vector2 direction = pos - prevPos;
        if (direction != Vector2.Zero)
        {
            HeightmapInfo info = Scene.Playfield.GetHeightAtPos(pos, true);
            if (info.Flag.HasFlag(PlayfieldFlag.PIT))
            {
                HeightmapInfo previousInfo = Scene.Playfield.GetHeightAtPos(prevPos, true);
                if (!previousInfo.Flag.HasFlag(PlayfieldFlag.PIT))
                {
                    // If I'm going to go into the pit, stop here
                    BodyComponent.Position = BodyComponent.PreviousPosition;
                }
            }
        }
    }

    /// <summary>
    /// While squished, the render priority comes from _squishedRenderPriority instead of the base
    /// character's rule.
    /// </summary>
    public override float GetRenderPriority()
    {
        if (_fsm.IsInState(STATE_ID_SQUISHED))
        {
            return _squishedRenderPriority.GetRenderPriority();
        }
        else
        {
            return base.GetRenderPriority();
        }
    }

    /// <summary>
    /// The flat priority also uses _squishedRenderPriority.GetRenderPriority while squished, so
    /// both priorities return the same value in that state.
    /// </summary>
    public override float GetRenderFlatPriority()
    {
        if (_fsm.IsInState(STATE_ID_SQUISHED))
        {
            return _squishedRenderPriority.GetRenderPriority();
        }
        else
        {
            return base.GetRenderFlatPriority();
        }
    }

    /// <summary>
    /// Base links come first. The player then subscribes to IDs from three enums: the engine's
    /// MessageType, GameNetworkMessageType and GameMessageType. Each is cast to int because
    /// LinkMessage takes a plain integer ID.
    /// </summary>
    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();

        LinkMessage((int)CalteRia.Messaging.MessageType.CutsceneStart);
        LinkMessage((int)CalteRia.Messaging.MessageType.CutsceneStop);
        LinkMessage((int)CalteRia.Messaging.MessageType.Trigger);
        LinkMessage((int)CalteRia.Messaging.MessageType.Cheat);
        LinkMessage((int)CalteRia.Messaging.MessageType.JoinGame);
        LinkMessage((int)CalteRia.Messaging.MessageType.LeaveGame);
        LinkMessage((int)GameNetworkMessageType.CharacterThrown);
        LinkMessage((int)GameNetworkMessageType.CharacterSlammed);
        LinkMessage((int)GameNetworkMessageType.CharacterTossed);
        LinkMessage((int)GameNetworkMessageType.CharacterSuplexed);
        LinkMessage((int)GameNetworkMessageType.PlayerCheeredUp);
        LinkMessage((int)GameNetworkMessageType.PlayerRevived);
        LinkMessage((int)GameNetworkMessageType.LevelCompleted);
        LinkMessage((int)GameNetworkMessageType.PlayerReviveRequest);
        LinkMessage((int)GameNetworkMessageType.PlayerReviveAcknowledge);
        LinkMessage((int)GameNetworkMessageType.PlayerReviveAnimPauseChange);
        LinkMessage((int)GameNetworkMessageType.PlayerReviveAnimVisible);
        LinkMessage((int)GameMessageType.ShowPlayerID);
        LinkMessage((int)GameMessageType.CharacterAttacked);
        LinkMessage((int)GameNetworkMessageType.RoomExit);
        LinkMessage((int)GameNetworkMessageType.PlayerAuthoritativeProjectileSpawned);
        LinkMessage((int)GameNetworkMessageType.PlayerAuthoritativeProjectileSpawnedEx);
        LinkMessage((int)GameNetworkMessageType.PlayerSetTubularSpinThrown);
        LinkMessage((int)GameNetworkMessageType.PlayerCancelTubularSpinThrown);
        LinkMessage((int)GameNetworkMessageType.PlayerCancelTubularSpinThrower);
        LinkMessage((int)GameNetworkMessageType.PlayerReplicatedRatKingSwingCount);
        LinkMessage((int)GameNetworkMessageType.IncreasePlayerCombo);
        LinkMessage((int)GameNetworkMessageType.IncrementScore);
        LinkMessage((int)GameNetworkMessageType.RemotePopupIncrementScore);
        LinkMessage((int)GameNetworkMessageType.PlayerSomersaultAdditionalAttack);
        LinkMessage((int)GameNetworkMessageType.PlayerSuperJump);
        LinkMessage((int)GameNetworkMessageType.PlayerStartBoss);
        LinkMessage((int)GameNetworkMessageType.PlayerEndBoss);
        LinkMessage((int)GameNetworkMessageType.PlayerStopStatusEffect);
        LinkMessage((int)GameNetworkMessageType.PlayerMutationDeactivated);
        LinkMessage((int)GameNetworkMessageType.PlayerIsKOAtRest);
    }

    /// <summary>
    /// base.Init runs first, then the player's own setup.
    /// </summary>
    public override void Init()
    {
        base.Init();

        // The health stat is captured only the first time, so a later Init keeps the original stat
        // rather than whatever _damageTaker holds by then.
        if (_defaultHealthStat == null)
        {
            _defaultHealthStat = _damageTaker.HealthStat;
        }
        _damageTaker.BlinkWhenInvulnerable = true;

        // Each animator gets its animation set path before its Init call.
        _vfxLayerAnimator.AnimationSetPath = AnimationSet;
        _vfxLayerAnimator.Init();

        _playerSpawnIDAnim.AnimationSetPath = PLAYER_SPAWN_ID_ANIMATION_SET_PATH;
        _playerSpawnIDAnim.Init();

        _oneUpAnim.AnimationSetPath = ONE_UP_ANIM_SET_PATH;
        _oneUpAnim.Init();

        _buttonMashAnim.AnimationSetPath = BUTTON_MASH_ANIM_SET_PATH;
        _buttonMashAnim.Init();

        _reviveAnim.AnimationSetPath = REVIVE_ANIM_SET_PATH;
        _reviveAnim.Init();
        // The revive animation name is set only after Init has loaded its set.
        _reviveAnim.CurrentAnimationName = "Revivebubble";

        UpdateNetworkFrequency = 0.1f;

        // A new CombatRing is created on every Init, replacing any previous one.
        _combatRing = new CombatRing(this);

        // In editor mode none of the attack stats, FX pools or HUD menus are loaded. Those fields
        // stay as they were, which is why Uninit null-checks the HUDs.
        if (!ContextManager.Singleton.EditorMode)
        {
            // Each lookup is cast to PlayerAttackStats. A null result stays null, while an entry
            // of another type throws InvalidCastException at this point.
            _stationaryAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(StationaryAttack1Name);
            _stationaryAttack2 = (PlayerAttackStats)AttackList.Singleton.GetAttack(StationaryAttack2Name);
            _stationaryAttack3 = (PlayerAttackStats)AttackList.Singleton.GetAttack(StationaryAttack3Name);
            _stationaryAttack4 = (PlayerAttackStats)AttackList.Singleton.GetAttack(StationaryAttack4Name);
            _stationaryAttackFinisher = (PlayerAttackStats)AttackList.Singleton.GetAttack(StationaryAttackFinisherName);
            _movingAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(MovingAttack1Name);
            _movingAttack2 = (PlayerAttackStats)AttackList.Singleton.GetAttack(MovingAttack2Name);
            _movingAttack3 = (PlayerAttackStats)AttackList.Singleton.GetAttack(MovingAttack3Name);
            _movingAttack4 = (PlayerAttackStats)AttackList.Singleton.GetAttack(MovingAttack4Name);
            _movingAttackFinisher = (PlayerAttackStats)AttackList.Singleton.GetAttack(MovingAttackFinisherName);
            _aerialAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(AerialAttack1Name);
            _aerialAttack2 = (PlayerAttackStats)AttackList.Singleton.GetAttack(AerialAttack2Name);
            _aerialAttack3 = (PlayerAttackStats)AttackList.Singleton.GetAttack(AerialAttack3Name);
            _aerialAttackFinisher = (PlayerAttackStats)AttackList.Singleton.GetAttack(AerialAttackFinisherName);
            _specialAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(SpecialAttackName);
            _heavySwingAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(HeavySwingAttackName);
            _heavySwingSecondAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(HeavySwingSecondAttackName);
            _heavySwingAttackCharged = (PlayerAttackStats)AttackList.Singleton.GetAttack(HeavySwingChargedAttackName);
            _heavySwingSecondAttackCharged = (PlayerAttackStats)AttackList.Singleton.GetAttack(HeavySwingChargedSecondAttackName);
            _diveKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(DiveKickAttackName);
            _superDiveKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(SuperDiveKickAttackName);
            _risingKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(RisingKickName);
            // Whirlwind, flying guillotine, fling slam, fling toss, suplex, sandwich, back kick
            // and thrown-on-others use fixed attack names. The other attacks take their names from
            // the player's name properties.
            _whirlwindAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerWhirlwind");
            _flyingKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(FlyingKickName);
            // The super flying kick is optional. With a null or empty name, _superFlyingKickAttack
            // is not assigned here.
            if (!string.IsNullOrEmpty(SuperFlyingKickName))
            {
                _superFlyingKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(SuperFlyingKickName);
            }
            _flyingGuillotineAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerFlyingGuillotine");
            _somersaultAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(SomersaultAttackName);
            _shoulderThrowAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(ShoulderThrowAttackName);
            _flingSlamAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerFlingSlam");
            _flingTossAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerFlingToss");
            _suplexAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerSuplex");
            _slidingKick = (PlayerAttackStats)AttackList.Singleton.GetAttack(SlidingKickName);
            _shoulderBashAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(ShoulderBashAttackName);
            _homerunAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack(HomerunAttackName);
            _sandwichAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerSandwichAttack");
            _tubularSpin = (PlayerAttackStats)AttackList.Singleton.GetAttack(TubularSpinName);
            _backKickAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerBackKick");
            _thrownAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerThrownOnOthers");

            // Pool sizes scale with the maximum player count. For example, with MaxPlayers at 4,
            // most pools get 4 entries, the super dive kick pool gets 12, and the cheer-up, revive
            // and heal pools get 8 each.
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SpecialSparkFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.HeavyAttackChargeFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.HeavyAttackChargeSparkFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SuperJumpFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SuperDiveKickFX, EngineSettings.Singleton.MaxPlayers * 3, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.WhirlwindAttackFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.CheerUpFXPath, EngineSettings.Singleton.MaxPlayers * 2, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.ReviveFXPath, EngineSettings.Singleton.MaxPlayers * 2, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.HealFXPath, EngineSettings.Singleton.MaxPlayers * 2, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.WhirlwindAttackBurstStartFX, EngineSettings.Singleton.MaxPlayers, true);
            GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.PlayerMutationMorphFXPath, EngineSettings.Singleton.MaxPlayers, true);

            // Each HUD is loaded, its child controls are looked up by name, and then it is
            // initialized and reset. A missing child yields null, while a child of another type
            // makes the cast throw.
            _reviveInstigatorHUD = ContextManager.Singleton.LoadContent<GameMenu>(REVIVE_INSTIGATOR_MENU, true, false);
            _reviveInstigatorGauge = (GaugeBar)_reviveInstigatorHUD.GetMenuObjectByName("GaugeBar");
            _reviveInstigatorButton = (MenuTextControl)_reviveInstigatorHUD.GetMenuObjectByName("ButtonToPress");
            _reviveInstigatorHUD.Init();
            _reviveInstigatorHUD.Reset();

            // The grab reaction HUD only needs its button control, fetched the same way as the
            // revive HUD's.
            _grabReactionHUD = ContextManager.Singleton.LoadContent<GameMenu>(GRAB_REACTION_MENU, true, false);
            _grabReactionButton = (MenuTextControl)_grabReactionHUD.GetMenuObjectByName("ButtonToPress");
            _grabReactionHUD.Init();
            _grabReactionHUD.Reset();

            // The special attack reminder HUD has no child controls looked up here.
            _specialAttackReminderHUD = ContextManager.Singleton.LoadContent<GameMenu>(SPECIAL_ATTACK_REMINDER_MENU, true, false);
            _specialAttackReminderHUD.Init();
            _specialAttackReminderHUD.Reset();
        }

        // Each reach vector is reduced to one radius by taking its larger component. For example,
        // a reach of (40, 24) gives a radius of 40.
        ReviveReachRadius = Math.Max(ReviveReach.X, ReviveReach.Y);
        CheerUpReachRadius = Math.Max(CheerUpReach.X, CheerUpReach.Y);

        // The health blink is initialized last, after every other Init step above.
        _healthBlink.Init();
    }

    /// <summary>
    /// Undoes Init. Base teardown runs first, then the player's animators are uninitialized and its
    /// targets and revive timer are cleared.
    /// </summary>
    public override void Uninit()
    {
        base.Uninit();

        _vfxLayerAnimator.Uninit();
        _playerSpawnIDAnim.Uninit();
        _oneUpAnim.Uninit();
        _buttonMashAnim.Uninit();
        _reviveAnim.Uninit();

        _specialGrabInstigator = null;
        _cheerUpTarget = null;
        _reviveTarget = null;
        _reviveEasingTimer = 0;

        // The HUDs are null only when Init ran in editor mode or Uninit has already released them.
        // Each one is uninitialized before its reference is dropped.
        if (_reviveInstigatorHUD != null)
        {
            _reviveInstigatorHUD.Uninit();
            _reviveInstigatorHUD = null;
        }
        if (_grabReactionHUD != null)
        {
            _grabReactionHUD.Uninit();
            _grabReactionHUD = null;
        }
        if (_specialAttackReminderHUD != null)
        {
            _specialAttackReminderHUD.Uninit();
            _specialAttackReminderHUD = null;
        }

        // The charge FX is deactivated before its reference is cleared, the same as in Removed. A
        // second call finds null and skips the deactivation.
        if (_heavySwingChargeFX != null)
        {
            _heavySwingChargeFX.Active = false;
        }
        _heavySwingChargeFX = null;

        // The mutation is unloaded before the morph FX is deactivated and cleared.
        UnloadMutation();

        if (_mutationMorphFX != null)
        {
            _mutationMorphFX.Active = false;
        }
        _mutationMorphFX = null;

        // The null-conditional skips the call when the active scene has no current camera.
        Scene2d.Active.CurrentCamera?.RemoveTarget(this);
    }

    /// <summary>
    /// Releases only the heavy swing charge FX, using the same steps as Uninit. Calling it again,
    /// or after Uninit, finds the field null and only reassigns null.
    /// </summary>
    public void Removed()
    {
        if (_heavySwingChargeFX != null)
        {
            _heavySwingChargeFX.Active = false;
        }
        _heavySwingChargeFX = null;
    }
}
