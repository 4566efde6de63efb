/*
 * Plays a HUD sequence for one player: a backdrop fades in to its configured color, a copy of the
 * player appears with colored afterimages closing in on it, then a character-specific flash plays
 * before the backdrop fades away. A three-state FSM (Hidden, RadicalModeStart, RadicalModeFlash)
 * drives it, and Tick and Render are forwarded to whichever state is current. Setup then Init must
 * run before use. StartRadicalMode records the instigating player, primes the tint effects, sets a
 * scene freeze frame and enters the start state. The flash state calls StopRadicalMode when its
 * fade-out completes, which notifies the player, clears the freeze frame and returns to Hidden.
 */
using System;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Menu.Control;
using CalteRia.Scene;
using Paris.System.FSM;
using Paris.System.Utilities;
using Paris.Game.Actor;
using Microsoft.Xna.Framework;

namespace Paris.Game.HUD
{
    public class RadicalModeHUD
    {
        /// <summary>
        /// Durations and delays are in the same units as the deltaTime given to Tick; each progress
        /// value moves by deltaTime divided by its duration, so the fade-in goes from 0 to 1 over
        /// 0.12 and the fade-out from 1 to 0 over 0.3.
        /// </summary>
        private const float RADICAL_MODE_BACKGROUND_FADE_IN_LERP_DURATION = 0.12f;
        private const float RADICAL_MODE_BACKGROUND_FADE_OUT_LERP_DURATION = 0.3f;
        /// <summary>
        /// One trail takes 0.39 to slide from full offset onto the player copy; the start delay
        /// staggers the three trails, so they launch at roughly 0.06, 0.12 and 0.18 after the start
        /// state is entered.
        /// </summary>
        private const float RADICAL_MODE_TRAIL_LERP_DURATION = 0.39f;
        private const float RADICAL_MODE_TRAIL_START_DELAY = 0.06f;

        private GameMenu _hud;
        /// <summary>
        /// Non-null from StartRadicalMode until StopRadicalMode, Reset or entry into Hidden; the
        /// start and flash states dereference it without checks.
        /// </summary>
        private global::Paris.Game.Actor.Player _radicalModeInstigator;
        private GroupControl _radicalModeGroup;
        private AnimatedObjectControl _radicalModePlayer;
        private AnimatedObjectControl _radicalModePlayerUnderlay;
        private AnimatedObjectControl _radicalModeFlash;
        private ColoredBoxControl _radicalModeBackground;
        /// <summary>
        /// Fade endpoints: transparent black, and the color the background control had when Init
        /// ran.
        /// </summary>
        private Color _radicalModeBackgroundInitialColor;
        private Color _radicalModeBackgroundTargetColor;
        /// <summary>
        /// Shared by both visible states: it rises from 0 to 1 for the fade-in in the start state
        /// and falls from 1 to 0 for the fade-out in the flash state.
        /// </summary>
        private float _radicalModeBackgroundColorLerpProgress = 0f;
        private global::Paris.Game.Effects.TintedFlashFX _radicalModeFlashTintedFlashFX;
        /// <summary>
        /// Largest distance of a trail duplicate from the player copy on each axis, scaled by that
        /// trail's progress; set to (48, 48) when the start state begins.
        /// </summary>
        private Vector2 _radicalModeTrailOffset = Vector2.Zero;
        /// <summary>
        /// Countdown to launching the next trail, and the index of that trail; the countdown stays
        /// at zero or below once all three trails have launched.
        /// </summary>
        private float _radicalModeAnimatedTrailsStartDelay = 0f;
        private int _radicalModeAnimatedTrailsIndexToStart = 0;

        /// <summary>
        /// Per trail, 1 at launch and falling toward 0; a value of 0 or less means not yet launched
        /// or already finished, and the tick skips both alike.
        /// </summary>
        private float[] _radicalModeTrailPositionLerpProgress = new float[3];
        /// <summary>
        /// One tint effect per trail, each started with a different character color; the elements
        /// are IndexedTintedFlashFX instances.
        /// </summary>
        private global::Paris.Game.Effects.TintedFlashFX[] _radicalModeTrailTintedFlashFX = new global::Paris.Game.Effects.IndexedTintedFlashFX[3];
        /// <summary>
        /// Three trails by four duplicates; the second index selects the diagonal direction a
        /// duplicate slides in from.
        /// </summary>
        private AnimatedObjectControl[,] _radicalModeAnimatedTrails = new AnimatedObjectControl[3, 4];

        /// <summary>
        /// True for the whole sequence, from StartRadicalMode until the flash state stops it.
        /// </summary>
        public bool IsOpen => _radicalModeInstigator != null;
        public global::Paris.Game.Actor.Player Instigator => _radicalModeInstigator;

        private FSM _fsm = new FSM();
        /// <summary>
        /// These values are passed to the FSM as bytes and match the order in which AddStates
        /// registers the handlers.
        /// </summary>
        private enum States
        {
            Hidden = 0,
            RadicalModeStart = 1,
            RadicalModeFlash = 2
        }

        /// <summary>
        /// Must run before Init, which looks up every control through this menu.
        /// </summary>
        public void Setup(GameMenu hud)
        {
            _hud = hud;
        }

        /// <summary>
        /// Resolves the named HUD controls, and each cast fails if the named object has another
        /// type. The group stays hidden until the start state shows it. Also builds the 3×4 trail
        /// controls and the tint effects, then registers the states on the freshly initialized FSM.
        /// </summary>
        public void Init()
        {
            _radicalModeGroup = (GroupControl)_hud.GetMenuObjectByName("RadicalMode");
            _radicalModeBackground = (ColoredBoxControl)_hud.GetMenuObjectByName("RadicalModeBackground");
            _radicalModeBackgroundInitialColor = ColorHelper.WithAlpha(Color.Black, 0.0f);
            // Read once here; the fades later overwrite the control's Color, so this must happen
            // before any fade runs.
            _radicalModeBackgroundTargetColor = _radicalModeBackground.Color;
            _radicalModePlayer = (AnimatedObjectControl)_hud.GetMenuObjectByName("RadicalModePlayer");
            _radicalModePlayerUnderlay = (AnimatedObjectControl)_hud.GetMenuObjectByName("RadicalModePlayerUnderlay");
            _radicalModeFlash = (AnimatedObjectControl)_hud.GetMenuObjectByName("RadicalModeFlash");
            _radicalModeGroup.Visible = false;

            for (int trailIndex = 0; trailIndex < _radicalModeAnimatedTrails.GetLength(0); trailIndex++)
            {
                _radicalModeTrailTintedFlashFX[trailIndex] = new global::Paris.Game.Effects.IndexedTintedFlashFX();
                _radicalModeTrailTintedFlashFX[trailIndex].Init();
                for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                {
                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex] = new AnimatedObjectControl();
                }
            }

            _radicalModeFlashTintedFlashFX = new global::Paris.Game.Effects.IndexedTintedFlashFX();
            _radicalModeFlashTintedFlashFX.Init();

            _fsm.Init();
            AddStates();
        }

        /// <summary>
        /// The null checks let this run even if Init never created the trail objects, and a second
        /// call is harmless because each slot is nulled after release.
        /// </summary>
        public void Uninit()
        {
            _hud = null;

            for (int trailIndex = 0; trailIndex < _radicalModeAnimatedTrails.GetLength(0); trailIndex++)
            {
                if (_radicalModeTrailTintedFlashFX[trailIndex] != null)
                {
                    _radicalModeTrailTintedFlashFX[trailIndex].Uninit();
                }
                _radicalModeTrailTintedFlashFX[trailIndex] = null;

                for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                {
                    if (_radicalModeAnimatedTrails[trailIndex, duplicateIndex] != null)
                    {
                        _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Uninit();
                    }
                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex] = null;
                }
            }
        }

        /// <summary>
        /// Added in the same order as the States values 0, 1 and 2.
        /// </summary>
        private void AddStates()
        {
            _fsm.AddState(new FSM.State(StateHidden));
            _fsm.AddState(new FSM.State(StateRadicalModeStart));
            _fsm.AddState(new FSM.State(StateRadicalModeFlash));
        }

        /// <summary>
        /// Returns to Hidden at once. Unlike StopRadicalMode, it does not call the instigator back
        /// and leaves the freeze frame duration untouched.
        /// </summary>
        public void Reset()
        {
            _radicalModeInstigator = null;
            _fsm.SetState((byte)States.Hidden);
        }

        /// <summary>
        /// Only advances the FSM; the player copy, underlay copy and flash animators are advanced
        /// only in TickFromPlayerFreezeFrame.
        /// </summary>
        public void Tick(float deltaTime)
        {
            _fsm.Tick(deltaTime);
        }

        public void Render()
        {
            _fsm.Render();
        }

        /// <summary>
        /// instigator must not be null, since it is dereferenced immediately.
        /// </summary>
        public void StartRadicalMode(global::Paris.Game.Actor.Player instigator)
        {
            _radicalModeInstigator = instigator;

            // The tint effects are reset and restarted only when the player has a selected
            // character; otherwise they keep their previous state. Trails 0 to 2 receive start
            // colors 1 to 3.
            byte? playerCharacter = instigator.GamePInfo?.SelectedCharacter;
            global::Paris.Game.Data.CharacterInfo characterInfo = playerCharacter.HasValue ? global::Paris.Game.System.CharacterManager.Singleton.Characters[(int)playerCharacter.Value] : null;
            if (characterInfo != null)
            {
                for (int trailIndex = 0; trailIndex < _radicalModeAnimatedTrails.GetLength(0); trailIndex++)
                {
                    _radicalModeTrailTintedFlashFX[trailIndex].Reset();
                }
                _radicalModeTrailTintedFlashFX[0].Start(global::Paris.Game.Effects.TintedFlashMode.Trail, characterInfo.RadicalModeStartColor1);
                _radicalModeTrailTintedFlashFX[1].Start(global::Paris.Game.Effects.TintedFlashMode.Trail, characterInfo.RadicalModeStartColor2);
                _radicalModeTrailTintedFlashFX[2].Start(global::Paris.Game.Effects.TintedFlashMode.Trail, characterInfo.RadicalModeStartColor3);
                _radicalModeFlashTintedFlashFX.Reset();
                _radicalModeFlashTintedFlashFX.Start(global::Paris.Game.Effects.TintedFlashMode.Trail, characterInfo.RadicalModeFlashBaseColor);
            }

            // The assert reports a missing scene, but the null check lets the method continue
            // either way; the FreezeFrameDuration of 3 set here is returned to 0 by
            // StopRadicalMode.
            Assert.Throw(Scene2d.Active != null, "Starting Radical Mode but no scene.");
            if (Scene2d.Active != null)
            {
                Scene2d.Active.FreezeFrameDuration = 3f;
            }

            _fsm.ChangeState((byte)States.RadicalModeStart);
        }

        /// <summary>
        /// Called only by the flash state once its fade-out ends. The callback goes through the
        /// instigator field, so it must come before the field is cleared, both here and in the
        /// Hidden constructor.
        /// </summary>
        private void StopRadicalMode()
        {
            _radicalModeInstigator?.OnRadicalModeStarted();
            _radicalModeInstigator = null;

            Assert.Throw(Scene2d.Active != null, "Stopping Radical Mode but no scene.");
            if (Scene2d.Active != null)
            {
                Scene2d.Active.FreezeFrameDuration = 0f;
            }

            _fsm.ChangeState((byte)States.Hidden);
        }

        /// <summary>
        /// Runs a normal Tick, then advances the three animators that the state handlers never tick
        /// themselves.
        /// </summary>
        public void TickFromPlayerFreezeFrame(global::Paris.Game.Actor.Player owner, float deltaTime)
        {
            Tick(deltaTime);
            _radicalModeFlash.Animator.Tick(deltaTime);
            _radicalModePlayer.Animator.Tick(deltaTime);
            _radicalModePlayerUnderlay.Animator.Tick(deltaTime);
        }

        #region StateRadicalModeHidden
        /// <summary>
        /// On entry it only clears the instigator; the group is already hidden, either by Init or
        /// by the destructor of the state being left.
        /// </summary>
        private void StateHidden(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _radicalModeInstigator = null;
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
            }
        }
        #endregion

        #region StateRadicalModeStart
        private void StateRadicalModeStart(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Shows the group, stops any leftover flash animation and restarts the
                        // fade-in from transparent.
                        _radicalModeGroup.Visible = true;
                        _radicalModeFlash.Animator.Stop();
                        _radicalModeBackgroundColorLerpProgress = 0f;

                        // Both copies share the instigator's animation set. On the ground they
                        // play the dedicated start animations; in the air they freeze on the frame
                        // the instigator is currently showing.
                        _radicalModePlayer.AnimationPath = _radicalModeInstigator.Animator.AnimationSetPath;
                        _radicalModePlayerUnderlay.AnimationPath = _radicalModeInstigator.Animator.AnimationSetPath;
                        _radicalModePlayerUnderlay.Stop();
                        if (_radicalModeInstigator.IsOnGround)
                        {
                            _radicalModePlayer.Animator.CurrentAnimationName = "RadicalModeStart";
                            if (_radicalModeInstigator.UnderlayComponent != null)
                            {
                                _radicalModePlayerUnderlay.Animator.CurrentAnimationName = _radicalModeInstigator.RadicalModeStartUnderlayAnim;
                            }
                        }
                        else
                        {
                            _radicalModePlayer.Animator.CurrentAnimationID = _radicalModeInstigator.Animator.CurrentAnimationID;
                            _radicalModePlayer.Animator.CurrentFrameID = _radicalModeInstigator.Animator.CurrentFrameID;
                            _radicalModePlayer.Animator.Paused = true;
                            if (_radicalModeInstigator.UnderlayComponent != null)
                            {
                                _radicalModePlayerUnderlay.Animator.CurrentAnimationID = _radicalModeInstigator.UnderlayComponent.Animator.CurrentAnimationID;
                                _radicalModePlayerUnderlay.Animator.CurrentFrameID = _radicalModeInstigator.UnderlayComponent.Animator.CurrentFrameID;
                                _radicalModePlayerUnderlay.Animator.Paused = true;
                            }
                        }

                        // Both copies are placed at the instigator's screen position and use its
                        // animator's texture ID.
                        _radicalModePlayer.Position2D = _radicalModeInstigator.GetScreenPosition();
                        _radicalModePlayer.Animator.CurrentAnimationTextureID = _radicalModeInstigator.Animator.CurrentAnimationTextureID;
                        _radicalModePlayerUnderlay.Position2D = _radicalModeInstigator.GetScreenPosition();
                        _radicalModePlayerUnderlay.Animator.CurrentAnimationTextureID = _radicalModeInstigator.Animator.CurrentAnimationTextureID;

                        // Trails start hidden with zero progress and take the player copy's
                        // animation set; Tick makes them visible one at a time.
                        for (int trailIndex = 0; trailIndex < _radicalModeAnimatedTrails.GetLength(0); trailIndex++)
                        {
                            _radicalModeTrailPositionLerpProgress[trailIndex] = 0f;
                            for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                            {
                                _radicalModeAnimatedTrails[trailIndex, duplicateIndex].AnimationPath = _radicalModePlayer.AnimationPath;
                                _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.Visible = false;
                            }
                        }
                        _radicalModeTrailOffset = new Vector2(48f, 48f);

                        _radicalModeAnimatedTrailsStartDelay = RADICAL_MODE_TRAIL_START_DELAY;
                        _radicalModeAnimatedTrailsIndexToStart = 0;
                    }
                    break;
                case FSM.StateStep.Tick:
                    // At 60 frames per second deltaTime is about 0.0167, so progress passes 1 on
                    // the 8th tick (8 × 0.0167 ≈ 0.133 > 0.12), and Math.Min holds the color at
                    // the target.
                    if (_radicalModeBackgroundColorLerpProgress < 1f)
                    {
                        _radicalModeBackgroundColorLerpProgress += (float)(deltaTime / RADICAL_MODE_BACKGROUND_FADE_IN_LERP_DURATION);
                        _radicalModeBackground.Color = ParisMath.Lerp(_radicalModeBackgroundInitialColor, _radicalModeBackgroundTargetColor, Math.Min(1f, _radicalModeBackgroundColorLerpProgress));
                    }
                    // When the countdown crosses zero, the next trail launches at progress 1 with
                    // the player copy's current animation, and also its frozen frame when
                    // airborne. The delay is reset to a fresh 0.06 only while trails remain, so
                    // any overshoot is dropped and the countdown stops after trail 2.
                    if (_radicalModeAnimatedTrailsStartDelay > 0f)
                    {
                        _radicalModeAnimatedTrailsStartDelay -= deltaTime;
                        if (_radicalModeAnimatedTrailsStartDelay <= 0f)
                        {
                            _radicalModeTrailPositionLerpProgress[_radicalModeAnimatedTrailsIndexToStart] = 1f;
                            int trailIndex = _radicalModeAnimatedTrailsIndexToStart;
                            for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                            {
                                _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.Visible = true;
                                _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.CurrentAnimationID = _radicalModePlayer.Animator.CurrentAnimationID;
                                if (!_radicalModeInstigator.IsOnGround)
                                {
                                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.CurrentFrameID = _radicalModePlayer.Animator.CurrentFrameID;
                                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.Paused = true;
                                }
                            }
                            _radicalModeAnimatedTrailsIndexToStart++;
                            if (_radicalModeAnimatedTrailsIndexToStart < _radicalModeAnimatedTrails.GetLength(0))
                            {
                                _radicalModeAnimatedTrailsStartDelay = RADICAL_MODE_TRAIL_START_DELAY;
                            }
                        }
                    }
                    // A trail launched in this tick is already reduced below 1 in the same tick.
                    for (int trailIndex = 0; trailIndex < _radicalModeAnimatedTrails.GetLength(0); trailIndex++)
                    {
                        _radicalModeTrailTintedFlashFX[trailIndex].Tick(deltaTime);
                        if (_radicalModeTrailPositionLerpProgress[trailIndex] > 0f)
                        {
                            _radicalModeTrailPositionLerpProgress[trailIndex] -= deltaTime / RADICAL_MODE_TRAIL_LERP_DURATION;
                            if (_radicalModeTrailPositionLerpProgress[trailIndex] > 0f)
                            {
                                for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                                {
                                    Vector2 offset = Vector2.Zero;
                                    // Duplicates 0 to 3 take the diagonals (1,1), (1,-1), (-1,-1)
                                    // and (-1,1).
                                    switch (duplicateIndex)
                                    {
                                        case 0:
                                            offset = Vector2.One;
                                            break;
                                        case 1:
                                            offset = new Vector2(1f, -1f);
                                            break;
                                        case 2:
                                            offset = new Vector2(-1f, -1f);
                                            break;
                                        case 3:
                                            offset = new Vector2(-1f, 1f);
                                            break;
                                    }

                                    // This is a component-wise product. At progress 0.5, duplicate
                                    // 1 sits at the player position plus (24, -24), and it closes
                                    // onto the player as progress nears 0.
                                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Position = _radicalModePlayer.Position + ParisMath.ToVector3((_radicalModeTrailOffset * offset) * Math.Max(0f, _radicalModeTrailPositionLerpProgress[trailIndex]));

                                    // Airborne duplicates stay paused on the frozen frame, so only
                                    // grounded ones are animated.
                                    if (_radicalModeInstigator.IsOnGround)
                                    {
                                        _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Tick(deltaTime);
                                    }
                                }
                            }
                            else
                            {
                                // A finished trail is hidden. Trail 2 launches last with the same
                                // duration, so its finish, about 0.57 after entry, ends the start
                                // state; the break leaves the trail loop right after the state
                                // change.
                                for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                                {
                                    _radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator.Visible = false;
                                }

                                if (trailIndex == _radicalModeAnimatedTrails.GetLength(0) - 1)
                                {
                                    _fsm.ChangeState((byte)States.RadicalModeFlash);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Render:
                    // Trails draw from 2 down to 0, each duplicate through its trail's tint
                    // effect, and then the player copy and the underlay copy draw last.
                    for (int trailIndex = (_radicalModeAnimatedTrails.GetLength(0) - 1); trailIndex >= 0; trailIndex--)
                    {
                        for (int duplicateIndex = 0; duplicateIndex < _radicalModeAnimatedTrails.GetLength(1); duplicateIndex++)
                        {
                            _radicalModeTrailTintedFlashFX[trailIndex].Render(_radicalModeAnimatedTrails[trailIndex, duplicateIndex].Animator, 0f);
                        }
                    }
                    _radicalModePlayer.Render();
                    _radicalModePlayerUnderlay.Render();
                    break;
                case FSM.StateStep.Destructor:
                    // Hides the group on leaving; the flash constructor shows it again.
                    _radicalModeGroup.Visible = false;
                    break;
            }
        }
        #endregion

        #region StateRadicalModeFlash
        private void StateRadicalModeFlash(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Grounded players switch to the end animations, while airborne copies
                        // stay paused on the frame chosen in the start state.
                        _radicalModeGroup.Visible = true;

                        if (_radicalModeInstigator.IsOnGround)
                        {
                            _radicalModePlayer.Animator.CurrentAnimationName = "RadicalModeEnd";
                            if (_radicalModeInstigator.UnderlayComponent != null)
                            {
                                _radicalModePlayerUnderlay.Animator.CurrentAnimationName = _radicalModeInstigator.RadicalModeEndUnderlayAnim;
                            }
                        }
                        
                        // Restarts the flash at the player copy's position, using the animation
                        // named from "Fx" plus the character's internal name.
                        _radicalModeFlash.Animator.Replay(false);
                        _radicalModeFlash.Position = _radicalModePlayer.Position;
                        _radicalModeFlash.PlayAnimation("Fx" + _radicalModeInstigator.CharacterInfo.InternalName);
                        // Progress 0 here means waiting: the background normally stays at the
                        // target color reached by the fade-in until the flash nears its end.
                        _radicalModeBackgroundColorLerpProgress = 0f;
                    }
                    break;
                case FSM.StateStep.Tick:
                    _radicalModeFlashTintedFlashFX.Tick(deltaTime);

                    // Progress falls from 1 to 0 over 0.3, moving the color back to transparent
                    // black. Reaching 0 ends the sequence, and the break skips the restart check
                    // below.
                    if (_radicalModeBackgroundColorLerpProgress > 0f)
                    {
                        _radicalModeBackgroundColorLerpProgress -= (float)(deltaTime / RADICAL_MODE_BACKGROUND_FADE_OUT_LERP_DURATION);
                        _radicalModeBackground.Color = ParisMath.Lerp(_radicalModeBackgroundInitialColor, _radicalModeBackgroundTargetColor, Math.Max(0f, _radicalModeBackgroundColorLerpProgress));
                        if (_radicalModeBackgroundColorLerpProgress <= 0f)
                        {
                            StopRadicalMode();
                            break;
                        }
                    }

                    // Starts the fade-out once the flash is within 0.27 of its end, so the fade
                    // finishes about 0.03 after the animation does. With a 1.0 flash, the fade
                    // begins after 0.73 and ends near 1.03.
                    if (_radicalModeBackgroundColorLerpProgress <= 0f && _radicalModeFlash.Animator.CurrentTimeInAnimation > (_radicalModeFlash.Animator.CurrentAnimationDuration - RADICAL_MODE_BACKGROUND_FADE_OUT_LERP_DURATION + 0.03f))
                    {
                        _radicalModeBackgroundColorLerpProgress = 1f;
                    }
                    break;
                case FSM.StateStep.Render:
                    // In this state the player copy is drawn only through the flash tint effect,
                    // with the flash animation drawn on top.
                    _radicalModeFlashTintedFlashFX.Render(_radicalModePlayer.Animator, 0f);
                    _radicalModeFlash.Render();
                    break;
                case FSM.StateStep.Destructor:
                    // Hides the group as StopRadicalMode moves to Hidden.
                    _radicalModeGroup.Visible = false;
                    break;
            }
        }
        #endregion
    }
}
