/*
 * A rolling hazard that waits in its own WaitingToSpawn state until a trigger message arrives or
 * it becomes visible on screen. It then switches to Idle, where it moves along a configured
 * direction at a capped speed, with gravity if enabled. InitialState picks the starting state:
 * SurvivalHidden when ShouldSurivivalHide is set, Idle for pooled objects or auto-scroll levels,
 * and WaitingToSpawn otherwise. While rolling it plays a looping roll sound. The object holding
 * authority despawns it once it is off screen and moving away from the camera centre.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Gameplay;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.System;
using Paris.System.FSM;
using System.ComponentModel;


namespace Paris.Game.Actor
{
    public class Boulder : Hazard
    {
        protected const string CATEGORY_CLASS_BOULDER = DefaultCategories.CLASS + " - Boulder";
        protected const string CATEGORY_INSTANCE_BOULDER = DefaultCategories.INSTANCE + " - Boulder";

        /// <summary>
        /// WaitingToSpawn uses the same byte state id space as the HazardState values in the shared
        /// FSM, so its value must not match any of them.
        /// </summary>
        private enum BoulderState
        {
            WaitingToSpawn = 7,
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BOULDER), Description("")]
        public Vector2 MovementDir { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BOULDER), Description("")]
        public float MovementSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_BOULDER), Description("")]
        public float MovementAcceleration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND), Description("")]
        public SoundID RollSoundLoop { get; set; } = new SoundID("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SOUND), Description("")]
        public bool RollSoundRequireOnGround { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOULDER), Description("")]
        public bool UseGravity { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_BOULDER), Description("")]
        public bool IgnorePlayfieldCollisions { get; set; }

        /// <summary>
        /// Set by a Trigger message only while waiting. It is read and cleared on the next
        /// WaitingToSpawn tick, and Reset clears it too.
        /// </summary>
        bool _trigger;
        /// <summary>
        /// A unit vector in the direction of MovementDir, or zero when MovementDir is zero. The
        /// Idle state's constructor scales speed and acceleration by it.
        /// </summary>
        Vector2 _movementDirNormalized = Vector2.Zero;
        
        protected override byte InitialState
        {
            get
            {
                if (ShouldSurivivalHide)
                    return (int)HazardState.SurvivalHidden;
                else if (PoolObject || _isAutoScollLevel)
                    return (int)HazardState.Idle;
                else
                    return (int)BoulderState.WaitingToSpawn;
            }
        }
        /// <summary>
        /// Despawns of this hazard are always reported.
        /// </summary>
        public override bool ShouldNotifyDespawn => true;

        public Boulder()
        {
            // A live boulder holds up wave completion.
            BlockWaveCompletion = true;
        }

        protected override void AddStates()
        {
            base.AddStates();

            // Registers the extra state alongside the base hazard states, so InitialState and the
            // Trigger check can refer to it.
            _fsm.AddState(new FSM.State(StateWaitingToSpawn));
        }

        public override void Reset()
        {
            // The direction is normalised before base.Reset runs, so anything the reset starts
            // already sees the current MovementDir.
            _movementDirNormalized = MovementDir.NormalizedOrZero();
            base.Reset();
            _trigger = false;

            // Without this flag, the collision settings from the base reset stay as they are.
            if (BodyComponent != null && IgnorePlayfieldCollisions)
            {
                BodyComponent.CollisionMask = CollisionFlag.NONE;
                BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
            }
        }


        public override void OnTriggered(Trigger3D trigger, GameObject2d activator)
        {
            // Only the instance with authority acts on trigger volumes.
            if (HasAuthority)
                base.OnTriggered(trigger, activator);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch ((MessageType)messageType)
            {
                // Deactivate only clears StartActive, while Activate sets Active directly.
                case MessageType.Deactivate:
                    StartActive = false;
                    break;
                case MessageType.Activate:
                    Active = true;
                    break;
                case MessageType.Trigger:
                    // A Trigger that arrives after the boulder has left WaitingToSpawn is ignored.
                    if (HasAuthority && _fsm.IsInState((byte)BoulderState.WaitingToSpawn))
                        _trigger = true;
                    break;

                default: 
                    break;
            }
        }

        /// <summary>
        /// Leaving the scene always despawns, unlike the off-screen check in Tick, which needs
        /// authority.
        /// </summary>
        public override void OnMovedOutsideScene()
        {
            Despawn();
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (BodyComponent != null)
                    {
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        // For example, MovementDir (3,4) and MovementSpeed 100 give a normalised
                        // direction of (0.6,0.8) and a cap of (60,80). The third component is the
                        // gravity cap, or 0 when UseGravity is off.
                        BodyComponent.Displacement.MaxSpeed = new Vector3(MovementSpeed * _movementDirNormalized, UseGravity ? GameSettings.Singleton.GravityMaxSpeed : 0f);
                        // Acceleration uses the absolute direction, so for a direction of
                        // (-0.6,0.8) and an acceleration of 10 it is (6,8). The third component is
                        // gravity acceleration, or 0 without gravity.
                        BodyComponent.Displacement.Acceleration = new Vector3(MovementAcceleration * _movementDirNormalized.Abs(), UseGravity ? GameSettings.Singleton.GravityAcceleration : 0f);
                    }
                    break;
                case FSM.StateStep.Tick:
                    // The loop sound is requested on every tick while the boulder is visible and
                    // moving in the plane. When RollSoundRequireOnGround is set, it also has to be
                    // on the ground.
                    if (!RollSoundLoop.IsEmpty && (IsOnGround || !RollSoundRequireOnGround))
                    {
                        if (IsVisibleOnScreen && BodyComponent.Displacement.Speed.ToVector2() != Vector2.Zero)
                            AudioManager.Singleton.PlaySound(RollSoundLoop);
                    }

                    // Parsed as (Speed.X < 0) == (Position.X < camera centre X). Zero horizontal
                    // speed never despawns.
                    if (HasAuthority && !IsVisibleOnScreen && BodyComponent.Displacement.Speed.X != 0 && BodyComponent.Displacement.Speed.X < 0 == Position.X < Scene2d.Active.CurrentCamera.CenterPos.X)
                        Despawn();
                    break;
                case FSM.StateStep.Destructor:
                    // Leaving Idle stops the boulder.
                    BodyComponent.Displacement.ResetSpeed();
                    break;
                default: break;
            }
        }

        protected void StateWaitingToSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    
                    // Force wait animation
                    if (WaitingAnimation != null && !WaitingAnimation.IsEmpty)
                        PlayAnimation(WaitingAnimation.ID);
                    else if (!ActiveAnimation.IsEmpty)
                        PlayAnimation(ActiveAnimation.ID);

                    // Speed is zeroed on entry, so the boulder holds still while waiting.
                    BodyComponent.Displacement.ResetSpeed();
                    break;
                case FSM.StateStep.Tick:
                    // Only authority moves the boulder on. A pending trigger or simply being on
                    // screen both lead to Idle.
                    if (HasAuthority)
                    {
                        if (_trigger)
                        {
                            // The latch is cleared as it is used, so a later return to this state
                            // does not start rolling at once.
                            _trigger = false;
                            _fsm.ChangeState((byte)(int)HazardState.Idle);
                        }
                        else if (IsVisibleOnScreen)
                        {
                            _fsm.ChangeState((byte)(int)HazardState.Idle);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
