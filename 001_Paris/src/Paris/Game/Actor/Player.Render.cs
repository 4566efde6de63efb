/*
 * Draws the player's on-screen overlay and debug visuals, and passes tinted-flash calls on to the
 * mutation. RenderOverlay first points the shared button renderer at this player's controller and
 * restores the previous one at the end. In between it draws the base overlay, the spawn ID bubble,
 * the button-mash prompt and the revive prompt (all skipped by the HideUI cheat), then score
 * popups, the infinite ninja power countdown, the one-up, and three prompt HUDs. Each element is
 * placed at Position projected to 2D plus its own offset. The tinted-flash overrides call base
 * first, then repeat the call on _mutation when a mutation is applied.
 */
using System;
using System.Linq;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Physic;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.System;
using Paris.Game.Controller;
using static Paris.Game.Actor.Projectile;
using CalteRia.Menu.Control;
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Menu;
using CalteRia.Graphics.Animations;
using Paris.Game.Effects;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using IPlayer = CalteRia.GameObject.IPlayer;
using CalteRia.Controller;

namespace Paris.Game.Actor;

public partial class Player : Character, IPlayer, IHealthBlink
{
    #region Methods
    public override void RenderOverlay()
    {
        var renderer = Renderer.Singleton;
        // Saved so the last line of the method can put it back; any button glyph drawn in between
        // uses this player's controller.
        var oldController = Renderer.Singleton.ButtonRender.CurrentController;
        Renderer.Singleton.ButtonRender.CurrentController = Controller;

        Vector2 screenDrawPos = ParisMath.To2D(Position);

        base.RenderOverlay();

        if(!CheatManager.Singleton.IsActive((int)Syriren.Cheats.HideUI))
        {
            if (HasControl)
            {
                // Shown only while the timer is in the range (0, 3], and only for the player with
                // authority when the how-to-play screen is not up.
                if (_playerSpawnIDShowTimer > 0 && _playerSpawnIDShowTimer <= 3f && !HowToPlayActive && HasAuthority)
                {
                    var charInfo = CharacterInfo;
                    if (charInfo != null)
                    {
                        _playerSpawnIDAnim.SetPosition(screenDrawPos + ParisMath.InvertFacing(CurrentPlayerSpawnIDOffset, IsFacingRight));

                        int bubbleColorID1 = _playerSpawnIDAnim.GetAnimationByName("Bubbleunderlay");
                        int bubbleFrameID = _playerSpawnIDAnim.GetAnimationByName("Bubbleframe");
                        // The overlay layer is picked per player: PlayerID 0 uses
                        // "Bubbleoverlayp1", PlayerID 1 uses "Bubbleoverlayp2".
                        int bubbleColorID2 = _playerSpawnIDAnim.GetAnimationByName("Bubbleoverlayp" + (PInfo.PlayerID + 1));
                        // On for the first half of each cycle: with the interval of 0.2, a timer of
                        // 0.5 gives 0.5 % 0.4 = 0.1, which is under 0.2, so the flash colours
                        // are used.
                        bool flashWordColor = (_playerSpawnIDShowTimer % (PLAYER_SPAWN_ID_FLASH_INTERVAL * 2)) < PLAYER_SPAWN_ID_FLASH_INTERVAL;

                        // Out of the flash phase the underlay is black and the overlay takes the
                        // base colour. In the flash phase the underlay takes the base colour and
                        // the overlay takes the flash colour.
                        Color flashColor1 = flashWordColor ? charInfo.PlayerSpawnIDBaseColor : Color.Black;
                        Color flashColor2 = flashWordColor ? charInfo.PlayerSpawnIDFlashColor : charInfo.PlayerSpawnIDBaseColor;

                        // Drawn bottom to top: the tinted underlay, then the untinted frame, then
                        // the tinted player overlay.
                        _playerSpawnIDAnim.Render(0f, bubbleColorID1, 0, 0, flashColor1);
                        _playerSpawnIDAnim.Render(0f, bubbleFrameID, 0, 0, Color.White);
                        _playerSpawnIDAnim.Render(0f, bubbleColorID2, 0, 0, flashColor2);
                    }
                }

                if (_buttonMashAnim.Visible)
                {
                    _buttonMashAnim.SetPosition(screenDrawPos + ButtonMashHUDOffset);
                    _buttonMashAnim.Render();
                }
            }

            if (Active && !_fsm.IsInState((byte)PlayerStates.KO_BNO))
            {
                // Check if the game is currently in the middle of a smooth scene transition.
                // If so, skip rendering this object's Revive HUD.
                if ((ContextManager.Singleton.CurrentContext as Stage)?.IsSwitchingScene != true)
                {
                    // The revive prompt is hidden while falling from a knockdown or already
                    // reviving, even if the animation is marked visible.
                    if (!_fsm.IsInState((byte)PlayerStates.KnockdownFall) && !_fsm.IsInState((byte)PlayerStates.Revive) && _reviveAnim.Visible)
                    {
                        _reviveAnim.SetPosition(screenDrawPos + ReviveAnimOffset);
                        _reviveAnim.Render(_hudRenderPriority.GetRenderPriority());
                    }
                }
            }
        }

        foreach (var popup in _scorePopups)
        {
            // The popup's enum value is used as an index, so SCORE_POPUP_TYPES must list the types
            // in the enum's order.
            var popupType = SCORE_POPUP_TYPES[(int)popup.Type];

            // Total life of the popup is `0.8` seconds.
            // 
            // It scrolls up during the first `0.5` seconds,
            // and may blink from `0.6` seconds on.

            float timer = 0.8f - popup.Timer;   //converts a timer going to 0 into one that starts at 0 and goes up.
            // Scroll progress rather than transparency: it goes from 0 to 1 over the first 0.5 s.
            // With timer 0.25 it is 0.5, so the text sits 6 px higher.
            float alpha = ParisMath.Clamp(timer / 0.5f, 0, 1);

            // The colour steps every 0.05 s and wraps around: at timer 0.17 the step is 3, so the
            // colour is Colors[3 % Colors.Length].
            int colorID = ((int)(timer / 0.05f)) % popupType.Colors.Length;
            Color color = popupType.Colors[colorID];

            // Apply blink, hold on to the first color
            bool blink = true;
            if (popupType.BlinkInterval != null && timer >= 0.6f)
            {
                // The phase is measured from 0.5 s plus the blink delay. The text shows during the
                // first BlinkInterval of each period of twice that length.
                blink = ((timer - 0.5f - SCORE_POPUP_BLINK_DELAY) % ((float)popupType.BlinkInterval * 2)) < (float)popupType.BlinkInterval;
                color = popupType.Colors[0];
            }

            if (blink)
            {
                // The block starts 12 px per line (less 1) above the anchor, then moves up with
                // the scroll. With two lines the lines sit 23 px and 11 px above the anchor,
                // before scrolling.
                Vector2 textDrawPos = screenDrawPos + PlayerSpawnIDOffset - (alpha * 12f * Vector2.UnitY) - ((12f * popup.TextLines.Count) - 1) * Vector2.UnitY;
                foreach (var line in popup.TextLines)
                {
                    renderer.DrawTextAligned(
                        SCORE_POPUP_FONT.GetFontIndex(),
                        textDrawPos,
                        line,
                        color,
                        Color.Black,
                        Renderer.Alignment.Centered
                    );
                    textDrawPos += 12f * Vector2.UnitY;
                }
            }
        }

        // [Achievements] Render the remaining infinite ninja power time above the player
        {
            // The countdown is held back while an InfiniteNinjaPower popup is playing, since both
            // draw at the same spot.
            bool playingInfiniteNinjaPopup = false;
            foreach (var scorePopup in _scorePopups)
            {
                if (scorePopup.Type == ScorePopupType.InfiniteNinjaPower)
                {
                    playingInfiniteNinjaPopup = true;
                }
            }

            var status = FindStatusEffect(StatusEffectTypes.InfiniteNinjaPower);
            if (status != null && !playingInfiniteNinjaPopup)
            {
                // Rounded up, so 2.3 s remaining shows 3. A value at or below 0 gives 0, which is
                // not drawn.
                int remainingSeconds = Math.Max((int)Math.Ceiling(status.TimeRemaining.Value), 0);

                bool flashColor = true;
                // With less than 1 s left it blinks fast: visible for 0.05 of every 0.1 s. From 1
                // s to 2 s it blinks on a 0.48 s period. Above 2 s it stays steady.
                if (status.TimeRemaining < 1.0f)
                {
                    flashColor = (status.TimeRemaining % 0.1f) < 0.05f;
                }
                else if (status.TimeRemaining < 2.0f)
                {
                    flashColor = (status.TimeRemaining % 0.48f) < INFINITE_NINJA_COUNTDOWN_BLINK_SLOW_INTERVAL;
                }

                if (flashColor && remainingSeconds > 0)
                {
                    renderer.DrawTextAligned(
                        SCORE_POPUP_FONT.GetFontIndex(),
                        screenDrawPos + PlayerSpawnIDOffset - (12f * Vector2.UnitY),
                        remainingSeconds.ToString(),
                        INFINITE_NINJA_POPUP_COLORS[0],
                        Color.Black,
                        Renderer.Alignment.Centered
                    );
                }
            }
        }

        if (_oneUpTimer > 0)
        {
            bool showOneUp = true;
            if (_oneUpTimer < 0.3f)
            {
                // During the last 0.3 s the one-up blinks: visible for 0.05 of every 0.1 s.
                showOneUp = _oneUpTimer % 0.1f < 0.05f;
            }

            if (showOneUp)
            {
                // It is 0 while the timer is 0.8 or more and reaches 1 once the timer falls to
                // 0.5. At 0.65 it is 0.5, so the sprite has risen half of
                // ONE_UP_SCROLL_MAX_HEIGHT.
                float drawT = ParisMath.Clamp((0.8f - _oneUpTimer) / 0.3f, 0, 1);
                _oneUpAnim.SetPosition(screenDrawPos + PlayerSpawnIDOffset - (drawT * ONE_UP_SCROLL_MAX_HEIGHT * Vector2.UnitY));
                _oneUpAnim.Render();
            }
        }

        // Don't render revive instigator HUD if main HUD paused menu is active
        bool mainHUDPaused = false;
        // If the scene or its HUD is missing, or the HUD is not a MainHUD, the game is treated as
        // not paused.
        if (Scene?.HUD is MainHUD mainHUD)
        {
            mainHUDPaused = mainHUD.Paused;
        }

        if (!mainHUDPaused && _showReviveInstigatorHUD)
        {
            _reviveInstigatorHUD.Controller = Controller;
            // The controller is reassigned every frame. The button glyph shows only for a local
            // player, and the gauge only while the instigator timer is running.
            _reviveInstigatorButton.Visible = GamePInfo.IsLocalPlayer;
            // Only the first object of the HUD is moved. A mutated player uses the offset from
            // GameSettings instead of the player's own.
            _reviveInstigatorHUD.ObjectList[0].Position2D = ParisMath.To2D(Position) + (IsMutationApplied ? GameSettings.Singleton.ReviveMutatedInstigatorHUDOffset : ReviveInstigatorHUDOffset);
            _reviveInstigatorGauge.Visible = (_reviveInstigatorTimer > 0);
            _reviveInstigatorHUD.Render();
        }

        if (_showGrabReactionHUD)
        {
            _grabReactionHUD.ObjectList[0].Position2D = ParisMath.To2D(Position) + GrabReactionHUDOffset;
            _grabReactionHUD.Render();
        }

        if(_showSpecialAttackReminderHUD)
        {
            _specialAttackReminderHUD.ObjectList[0].Position2D = ParisMath.To2D(Position) + GameSettings.Singleton.SpecialAttackReminderHUDOffset;
            _specialAttackReminderHUD.Render();
        }

        Renderer.Singleton.ButtonRender.CurrentController = oldController;
    }

    public override void RenderDebug()
    {
        // Debug view: the combat ring, then the base visuals, then the revive reach (green) and
        // cheer-up reach (pink) drawn around the player.
        _combatRing.RenderDebug();

        base.RenderDebug();

        Renderer.Singleton.DrawEllipse(Position2D, ReviveReach, 2, Color.Green);
        Renderer.Singleton.DrawEllipse(Position2D, CheerUpReach, 2, Color.Pink);

        // Two homing target slots are checked. For each slot that holds a target, an orange line
        // is drawn from that target to the player.
        for (int i = 0; i < 2; i++)
        {
            if (_homingTarget[i] != null)
            {
                Renderer.Singleton.DrawLine(ParisMath.To2D(_homingTarget[i].Position), ParisMath.To2D(Position), Color.Orange);
            }
        }
    }

    /// <summary>
    /// Draws nothing; it does not call base, so the base multiplayer debug text is not drawn for
    /// players.
    /// </summary>
    protected override void RenderDebugMultiplayer(ref Vector2 drawPosition)
    {
    }

    public override void StartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting = TintedFlashFX.LoopType.PlayOnce)
    {
        base.StartTintedFlashEffect(animation, loopSetting);

        // A mutated player's mutation gets the same flash and loop setting, so both flash
        // together.
        if (IsMutationApplied)
        {
            _mutation.TintedFlashEffect.Start(animation, loopSetting);
        }
    }

    public override void SetTintedFlashEffectInterruptible(bool interruptible)
    {
        base.SetTintedFlashEffectInterruptible(interruptible);

        if (IsMutationApplied)
        {
            // The interruptible flag is kept the same on the mutation's flash effect.
            _mutation.TintedFlashEffect.Interruptible = interruptible;
        }
    }

    public override void StopTintedFlashEffect()
    {
        base.StopTintedFlashEffect();

        if (IsMutationApplied)
        {
            // The mutation's flash is stopped as well, so it does not keep playing after the base
            // effect stops.
            _mutation.TintedFlashEffect.Stop();
        }
    }
    #endregion Methods

}
