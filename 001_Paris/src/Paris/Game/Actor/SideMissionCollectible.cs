/*
 * Defines a collectible that is switched off in Arcade mode or once every player's save records
 * it, and otherwise plays a collection sequence when picked up. Reset decides whether the instance
 * stays active, ApplyPickupEffect writes the pickup into each local save, and StateCollected runs
 * the collected state. That state plays the pickup animation, then holds the post-pickup animation
 * for PostPickupDuration seconds and blinks near the end before CompletePickup. Meanwhile the
 * object follows the collecting player and draws a localized celebration message that slides and
 * fades in and out. Tick and Render share _localTimer and _postPickupTimer, which the Constructor
 * step resets.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.System.FSM;
using Paris.System.FSM;
using System.ComponentModel;
using Paris.Game.Data;
using Paris.Game.Actor;
using Paris;
using Paris.Game.System;

namespace Paris.Game.Actor
{
    /// <summary>
    /// A collectible pickup that contributes to a Side Mission Collectible
    /// </summary>
    public class SideMissionCollectible : Pickup
    {
        /// <summary>
        /// Together with Id, the type is the key used when asking a save whether this collectible
        /// was already picked up.
        /// </summary>
        public enum SideMissionCollectibleType
        {
            Headline,
            SecretDiary,
            DisgustingBug,
            VHSTape,
            CrystalShard,
            /// <summary>
            /// Count sits after the five real types, so its value is 5.
            /// </summary>
            Count,
            /// <summary>
            /// Invalid is the default for CollectibleType until a value is set on the class.
            /// </summary>
            Invalid
        }
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Animation")]
        [DescriptionAttribute("Idle Animation")]
        public AnimationID IdleAnim { get; set; } = new AnimationID("Idle");
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Animation")]
        [DescriptionAttribute("Pickup animation")]
        public AnimationID PickupAnim { get; set; } = new AnimationID("Pickup");
        //----------------------------------------------------------------------------------------------
        // Post-pickup animation class/default
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Animation")]
        [DescriptionAttribute("Post-pickup animation")]
        public AnimationID PostPickupAnim { get; set; } = new AnimationID("PostPickup");
        //----------------------------------------------------------------------------------------------
        // Post-pickup Duration
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Animation")]
        [DescriptionAttribute("Duration to hold the post-pickup animation")]
        public float PostPickupDuration { get; set; } = 5f;
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [CategoryAttribute("Instance - Sound")]
        [DescriptionAttribute("Voice-over to play when picked up")]
        public SoundID VoiceOverOnPickup { get; set; } = new SoundID("");
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Class - UI")]
        [DescriptionAttribute("UI celebration name")]
        public LocID UICelebrationName { get; set; } = new LocID();
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Type")]
        [DescriptionAttribute("Type of collectible")]
        public SideMissionCollectibleType CollectibleType { get; set; } = SideMissionCollectibleType.Invalid;
        //----------------------------------------------------------------------------------------------
        private static readonly FontID CELEBRATION_FONT_ID = new FontID( "AverageJoe");
        private static readonly Color CELEBRATION_FONT_COLOR = new Color(255, 255, 255);
        private static readonly Color CELEBRATION_OUTLINE_COLOR = new Color(0, 0, 0);
        /// <summary>
        /// Negated when applied, so the object is placed 72 units along Z from the collecting
        /// player.
        /// </summary>
        private static readonly float CELEBRATION_Y_RENDER_OFFSET = -72.0f;
        /// <summary>
        /// Filled once in the Constructor step from the localized template and UICelebrationName,
        /// then drawn on every Render step.
        /// </summary>
        private string _celebrationMessage = "";
        /// <summary>
        /// False while the pickup animation plays; once set, the Tick step advances both timers and
        /// the blink logic.
        /// </summary>
        private bool _postPickupStarted = false;
        /// <summary>
        /// Seconds spent in the post-pickup phase; the pickup completes when it passes
        /// PostPickupDuration.
        /// </summary>
        private float _postPickupTimer = 0;
        public static readonly LocID CELEBRATION_COLLECTED = new LocID("mnuCollectibleFound");
        /// <summary>
        /// _localTimer starts at minus this value, so the message stays invisible for the first 0.5
        /// seconds of the post-pickup phase.
        /// </summary>
        private const float CELEBRATION_MESSAGE_SLIDE_IN_DELAY = 0.5f;
        private const float CELEBRATION_MESSAGE_SLIDE_IN_DURATION = 0.3f;
        private const float CELEBRATION_MESSAGE_SLIDE_OUT_DURATION = 0.3f;
        /// <summary>
        /// Measured on _localTimer, so the fade-out starts 4.5 seconds after the post-pickup phase
        /// begins and ends 0.3 seconds later.
        /// </summary>
        private const float CELEBRATION_MESSAGE_SLIDE_OUT_DELAY = 4.0f;
        private const int CELEBRATION_Y_OFFSET = -4;
        /// <summary>
        /// The text starts 8 pixels lower and rises into place as alpha goes from 0 to 1.
        /// </summary>
        private const int CELEBRATION_Y_SLIDE_OFFSET = 8;
       
        /// <summary>
        /// The object blinks only during the last 0.15 seconds of the post-pickup hold.
        /// </summary>
        private const float COLLECT_BLINK_DURATION = 0.15f;
        /// <summary>
        /// Each blink cycle is twice this value, 0.04 seconds: visible for the first 0.02 and
        /// hidden for the next.
        /// </summary>
        private const float COLLECT_BLINK_INTERVAL = 0.02f;
        //----------------------------------------------------------------------------------------------
        public override void Init()
        {
            base.Init();
            // Binds each animation ID to this object's animator so that GetAnimID and IsEmpty
            // resolve against it.
            IdleAnim.Source = Animator;
            PickupAnim.Source = Animator;
            PostPickupAnim.Source = Animator;
        }
        //----------------------------------------------------------------------------------------------
        public override void Reset()
        {
            base.Reset();
            // The idle animation is set before the early returns, so deactivated instances also
            // get it.
            if (!IdleAnim.IsEmpty)
            {
                base.Animator.CurrentAnimationID = IdleAnim.GetAnimID();
            }

            // The Arcade check comes before the editor check, so in Arcade mode the collectible is
            // disabled even in the editor.
            if (GameInfo.Singleton.GameMode == GameMode.Arcade)
            {
                // Don't spawn in Arcade mode
                Active = false;
                return;
            }
            else if (ContextManager.Singleton.EditorMode)
            {
                return; // Don't disable in editor mode
            }

            // Check if collectible is already picked up
            bool allPickedUp = true;
            // Only players with a non-null SaveGame save can keep the collectible active; with no
            // such player, allPickedUp stays true and the object is deactivated.
            foreach (PlayerInfo player in PlayerManager.Singleton.Players)
            {
                if (player != null && player.Save != null)
                {
                    SaveGame saveGame = player.Save as SaveGame;
                    if (saveGame != null && !saveGame.IsSideMissionCollectiblePickedUp(CollectibleType, Id))
                    {
                        allPickedUp = false;
                        break;
                    }
                }
            }
            if (allPickedUp)
            {
                Active = false;
                return;
            }
        }
        //----------------------------------------------------------------------------------------------
        public override bool CanPickup(Player player)
        {
            // Any living, non-null player may collect it.
            if (player == null || (player as Player).IsDead)
            {
                return false;
            }
            return true;
        }
        //----------------------------------------------------------------------------------------------
        protected override void ApplyPickupEffect()
        {
            // The pickup is recorded in every local player's save, not only the collector's, so it
            // stays hidden for each of them on the next Reset.
            foreach (var p in PlayerManager.Singleton.Players)
            {
              var player = (GamePlayerInfo)p;

              if (p != null)
              {
                var save = (SaveGame)p.Save;
                if (save != null && p.Save.IsLocal)
                {
                  // The stage name is null when there is no current stage data.
                  save.OnSideMissionCollectiblePickUp(
                    GameInfo.Singleton.CurrentStageData?.Name,
                    this,
                    true
                  );
                }
              }
            }
        }
        //----------------------------------------------------------------------------------------------
        protected override void StateCollected(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // With no pickup animation, the Tick step moves straight to the post-pickup
                    // phase.
                    if (!PickupAnim.IsEmpty)
                    {
                        Animator.CurrentAnimationID = PickupAnim.GetAnimID();
                    }
                    _postPickupStarted = false;
                    _postPickupTimer = 0;
                    // The negative start delays the message fade-in; for example, after 0.65
                    // seconds of post-pickup time _localTimer is 0.15 and the fade-in is halfway.
                    _localTimer = -CELEBRATION_MESSAGE_SLIDE_IN_DELAY;
                    base.StateCollected(stateStep, deltaTime);
                   
                    // The localized template is expected to have a format slot that receives the
                    // collectible's display name.
                    _celebrationMessage = string.Format(CELEBRATION_COLLECTED.GetString(), UICelebrationName.GetString());
                    // The voice-over is played for the collecting player's ID and is skipped when
                    // there is no target player info.
                    if (_targetPlayer != null && _targetPlayer.PInfo != null)
                    {
                        AudioManager.Singleton.PlaySound(VoiceOverOnPickup, (int)_targetPlayer.PInfo.PlayerID);
                    }
                    // Display on top of other objects
                    OverrideRenderPriority.ID = "Foreground";
                    break;
                case FSM.StateStep.Tick:
                    // _localTimer advances only in the post-pickup phase, so the message timing
                    // starts there, not at collection.
                    if (_postPickupStarted)
                    {
                        // Advance the celebration message timer
                        _localTimer += deltaTime;
                        // Positive only in the last COLLECT_BLINK_DURATION seconds; with the
                        // default 5-second hold, blinking starts once the timer passes 4.85.
                        float postPickupElapsed = _postPickupTimer - (PostPickupDuration - COLLECT_BLINK_DURATION);
                        if (postPickupElapsed > 0)
                        {
                            // Visible is true for the first half of each 0.04-second cycle; at a
                            // timer of 4.87, 4.87 % 0.04 is 0.03, so the object is hidden.
                            Visible = (_postPickupTimer % (COLLECT_BLINK_INTERVAL * 2.0)) < COLLECT_BLINK_INTERVAL;
                        }
                        // The timer stops advancing once it passes the duration, and
                        // CompletePickup is called on the same tick it does so.
                        if (_postPickupTimer <= PostPickupDuration)
                        {
                            _postPickupTimer += deltaTime;
                            if (_postPickupTimer > PostPickupDuration)
                            {
                                CompletePickup(true);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // The post-pickup phase starts at once when no pickup animation resolves
                        // (negative ID), otherwise when the pickup animation is current and
                        // finished.
                        if (PickupAnim.GetAnimID() < 0 || (Animator.CurrentAnimationID == PickupAnim.GetAnimID() && Animator.Finished))
                        {
                            // If no post-pickup animation resolves, the last animation keeps
                            // showing during the hold.
                            _postPickupStarted = true;
                            // Switch to the post pickup anim, if one is specified
                            if (PostPickupAnim.GetAnimID() >= 0) 
                            {
                                Animator.CurrentAnimationID = PostPickupAnim.GetAnimID();
                            }
                        }
                    }
                    // Move pickup up with target
                    if (_targetPlayer != null)
                    {
                        // Re-applied every tick so the collectible keeps following the player
                        // while the sequence plays.
                        Position = _targetPlayer.Position;
                        Position += new Vector3(0, 0, -CELEBRATION_Y_RENDER_OFFSET);
                    }
                    break;
                case FSM.StateStep.Render:
                    // Draw the celebration message
                    {
                        // Reaches 1 after 0.3 seconds of positive _localTimer and stays 0 while
                        // the timer is negative.
                        float fadeIn = (float)ParisMath.Clamp(_localTimer / CELEBRATION_MESSAGE_SLIDE_IN_DURATION, 0, 1.0f);
                        float fadeOut = (float)ParisMath.Clamp((_localTimer - CELEBRATION_MESSAGE_SLIDE_OUT_DELAY) / CELEBRATION_MESSAGE_SLIDE_OUT_DURATION, 0, 1.0f);

                        // Alpha rises to 1, holds, then drops back to 0, because fadeOut only
                        // starts once fadeIn is already 1.
                        float alpha = fadeIn - fadeOut;
                        // Cubing eases the fade: at a linear alpha of 0.5 the drawn alpha is
                        // 0.125.
                        alpha = alpha * alpha * alpha;

                        // The Y position is taken from the top of frame 0 of the current
                        // animation.
                        Rectangle animbounds = Animator.GetFrameRect(Animator.CurrentAnimationID, 0, true);
                        int top = animbounds.Top;
                        int fontIndex = CELEBRATION_FONT_ID.GetFontIndex();
                        // Floored to whole pixels; at alpha 0 the text sits 4 pixels below the
                        // frame top, and at alpha 1 it sits 4 pixels above it.
                        Vector2 txtPos =
                            (Vector2)ParisMath.GetFloor((new Vector2(Position.X, top + CELEBRATION_Y_OFFSET + CELEBRATION_Y_SLIDE_OFFSET * (1.0f - alpha))));
                        Vector2 msgSz = Renderer.Singleton.MeasureString(fontIndex, _celebrationMessage);
                        var camPos = Scene.CurrentCamera.Position;
                        // Keeps the centered text inside the camera view with an 8-pixel margin;
                        // horizontal bounds allow for half the text width, and the minimum Y
                        // allows for the full text height.
                        txtPos = ParisMath.Clamp(txtPos,
                            new Vector2((msgSz.X / 2) + 8 + camPos.X, msgSz.Y + 8 + camPos.Y),
                            new Vector2(EngineSettings.Singleton.GameResolution.X - (msgSz.X / 2) - 8 + camPos.X,
                                EngineSettings.Singleton.GameResolution.Y - 8 + camPos.Y));

                        Renderer.Singleton.DrawTextAligned(fontIndex,
                            txtPos,
                            _celebrationMessage,
                            CELEBRATION_FONT_COLOR.WithAlpha(alpha),
                            CELEBRATION_OUTLINE_COLOR.WithAlpha(alpha),
                            Renderer.Alignment.Centered);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Reset to default render priority
                    OverrideRenderPriority.Clear();
                    break;
            }
        }
        //----------------------------------------------------------------------------------------------
    }
}
