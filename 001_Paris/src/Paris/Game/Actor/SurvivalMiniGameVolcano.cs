/*
 * A volcano for a survival mini-game that, once started, shakes, flashes and then detonates.
 * StartShake enters a pre-shake state that runs a short shake. That is followed by a shaking state
 * that loops a tinted flash and counts up to TimeToDetonate, after which the authority calls
 * Detonate. Detonate sends a complex attack message on the authority, marks the event for
 * replication and enters the death state, and peers replay it from the packet. Attacks are ignored
 * outside the shaking state, and a death not caused by detonation revives the volcano instead of
 * destroying it.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Effects;
using Paris.System.FSM;
using CalteRia.System;
using Paris.Game.System;
using Paris.Game.Data;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class SurvivalMiniGameVolcano : Breakable
    {
        /// <summary>
        /// State IDs continue after the base class's custom range, and Custom is moved past Count
        /// so further states can be added without clashing.
        /// </summary>
        protected enum SurvivalMiniGameVolcanoState
        {
            PreShaking = BreakableState.Custom,
            Shaking,

            Count,
            Custom = Count,
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("Spawn animation.")]
        public AnimationID ShakeAnim { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Breakable")]
        [Description("FX to spawn on hitting the volcano, resetting it.")]
        [ActorPath("FX", typeof(CalteRia.Effects.FX))]
        public string ResetFXPath { get; set; } = @"FX\MetalheadDudDeflect";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Volcano")]
        [Description("")]
        public float PreShakeDuration { get; set; } = 0.4f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Volcano")]
        [Description("")]
        public float PreShakeAmplitude { get; set; } = 1.5f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Volcano")]
        [Description("")]
        public float PreShakeFrequency { get; set; } = 12f;

        public float PreShakeTimer { get; set; }
        public float TimeToDetonate { get; set; }

        private bool _wasDetonated;
        private bool _replicateDetonate;
        private float _detonateTimer;

        /// <summary>
        /// True only while idle, which is when a new shake can be started from a fresh state.
        /// </summary>
        public bool IsAvailable { get { return _fsm.IsInState((byte)BreakableState.Idle); } }

        /// <summary>
        /// Shared by all volcanoes and rebuilt on each Init; null when the blink settings are
        /// disabled.
        /// </summary>
        private static TintedFlashAnimation _blinkAnimation;

        private static TintedFlashAnimation GenerateBlinkAnimation()
        {
            const float step = 0.01f; // precision of steps; divider of every fade time range because we'll use a number of steps

            // Animation duration
            float fadeInTime = GameSettings.Singleton.BossHealthBlinkFastestFadeInDuration;
            float fadeOutTime = GameSettings.Singleton.BossHealthBlinkFastestFadeOutDuration;
            int steps = GameSettings.Singleton.BossHealthBlinkOpacityStepCount;

            // Cancel if min defined times are at 0 (not activated in game settings)
            if (fadeInTime <= 0f || fadeOutTime <= 0f || steps <= 0)
                return null;

            // A fade-in of 0.2 s and a fade-out of 0.3 s give ceil(0.5 / 0.01) = 50 keyframes, one
            // every 0.01 s.
            float totalBlinkAnimationDuration = fadeInTime + fadeOutTime;
            int stepCount = (int)Math.Ceiling(totalBlinkAnimationDuration / step);
            Color[] keyframes = new Color[stepCount];

            Color blinkColor = GameSettings.Singleton.BossHealthBlinkColor;

            // Create the keyframes
            for (int idx = 0; idx < stepCount; ++idx)
            {
                float currentStepTotalTime = idx * step;

                // Opacity ramps linearly up during the fade-in and down during the fade-out; with
                // a 0.2 s fade-in, the keyframe at 0.1 s gets 0.5.
                float r = currentStepTotalTime < fadeInTime ? ParisMath.Clamp(currentStepTotalTime / fadeInTime)
                    : ParisMath.Clamp(1 - ((currentStepTotalTime - fadeInTime) / fadeOutTime));

                // Quantised to the configured number of levels: with 4 steps, 0.5 becomes round(2)
                // / 4 = 0.5 and 0.3 becomes round(1.2) / 4 = 0.25.
                r = (float)Math.Round(r * GameSettings.Singleton.BossHealthBlinkOpacityStepCount, MidpointRounding.AwayFromZero);
                r = r / steps;

                // The final alpha is the blink colour's own alpha scaled by the level.
                keyframes[idx] = blinkColor.WithAlpha((blinkColor.A / 255f) * r);
            }

            return new TintedFlashAnimation(TintedFlashMode.Flash, step, keyframes);
        }

        public override void Init()
        {
            base.Init();

            _blinkAnimation = GenerateBlinkAnimation();

            // The reset FX pool is registered only outside editor mode.
            if (!ContextManager.Singleton.EditorMode)
                GameObjectPoolManager.Singleton.AddPool(ResetFXPath, 6, true);
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new global::Paris.System.FSM.FSM.State(StatePreShaking));
            _fsm.AddState(new global::Paris.System.FSM.FSM.State(StateShaking));
        }

        public override void Reset()
        {
            base.Reset();

            _detonateTimer = 0f;
            _replicateDetonate = false;
            // Clears the detonation flags so each new cycle starts as not detonated.
            _wasDetonated = false;
        }

        protected override bool ShouldIgnoreAttack(DamageInfo dmg)
        {
            // Attacks land only while shaking; in every other state they are ignored before the
            // base check runs.
            if (!_fsm.IsInState((byte)SurvivalMiniGameVolcanoState.Shaking))
                return true;

            return base.ShouldIgnoreAttack(dmg);
        }

        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            // The replication flag always comes first and the damage flag follows only when it is
            // set; ReadPacketInternal reads them in the same order, before the base data.
            packetWriter.Write(_replicateDetonate);

            if (_replicateDetonate)
            {
                packetWriter.Write(CanDoDamage);
                // Cleared after writing so the detonation is sent in one packet only.
                _replicateDetonate = false;
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            bool replicateDetonate = packetReader.ReadBoolean();

            if (replicateDetonate)
            {
                bool canDoDamage = packetReader.ReadBoolean();

                // Peers replay the detonation locally; inside Detonate, HasAuthority decides
                // whether it is broadcast again.
                Detonate(canDoDamage);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// Records that the death came from detonation, which StatePreDeath checks to choose
        /// between dying and reviving. Only the authority broadcasts the complex attack and queues
        /// replication; every caller then enters the death state.
        /// </summary>
        public void Detonate(bool canDoDmaage)
        {
            _wasDetonated = true;

            CanDoDamage = canDoDmaage;

            if (HasAuthority)
            {
                _replicateDetonate = true;
                MessageSystem.Singleton.SendMessage(this, (int)MessageType.COMPLEX_ATTACK, null);
            }

            _fsm.ChangeState((byte)BreakableState.Death);
        }

        public void StartShake(float preShakeDuration, float duration)
        {
            // duration sets how long Shaking lasts before the authority detonates; the pre-shake
            // length comes from the PreShakeDuration property.
            TimeToDetonate = duration;
            _fsm.ChangeState((byte)SurvivalMiniGameVolcanoState.PreShaking);
        }

        public override CollisionFlag GetVulnerabilityBoxDefaultType()
        {
            return CollisionFlag.NONE;
        }

        protected void StatePreShaking(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // A short shake counted down by _localTimer; the Destructor stops it
                        // whenever the state is left.
                        _shakable.StartShake(PreShakeDuration, PreShakeFrequency, PreShakeAmplitude);
                        _localTimer = PreShakeDuration;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        _localTimer -= deltaTime;

                        if (_localTimer <= 0)
                            _fsm.ChangeState((byte)SurvivalMiniGameVolcanoState.Shaking);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        _shakable.StopShake();
                    }
                    break;
            }
        }

        protected void StateShaking(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _detonateTimer = 0;
                        // The flash loops until the state is left, where the Destructor stops it.
                        StartTintedFlashEffect(_blinkAnimation, TintedFlashFX.LoopType.Loop);

                        if (ShakeAnim.IsValid)
                            PlayAnimation(ShakeAnim.ID, false);
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        _detonateTimer += deltaTime;

                        // The timer runs on every peer but only the authority detonates; peers
                        // receive the event through the packet instead.
                        if (HasAuthority && _detonateTimer >= TimeToDetonate)
                            Detonate(true);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        TintedFlashEffect.Stop();
                    }
                    break;
            }
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor: break;
                case FSM.StateStep.Tick: break;
                case FSM.StateStep.Destructor: break;
                case FSM.StateStep.PostTick: break;
                case FSM.StateStep.Render: break;
            }
        }

        protected override void StatePreDeath(FSM.StateStep stateStep, float deltaTime)
        {
            // Returning before base.StatePreDeath keeps a non-detonation death from running the
            // base pre-death behaviour.
            if (stateStep == FSM.StateStep.Constructor && !_wasDetonated)
            {
                if (HasAuthority)
                    Revive();

                return; // Don't destroy because the game sends a complex attack message to this object on wave complete, destroying it.
            }

            base.StatePreDeath(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor: break;
                case FSM.StateStep.Tick:
                    // After a detonation, the first tick of pre-death returns the volcano to Idle,
                    // making IsAvailable true again.
                    _fsm.ChangeState((byte)BreakableState.Idle);
                    break;
                case FSM.StateStep.Destructor:
                case FSM.StateStep.PostTick:
                    break;
            }
        }
    }
}
