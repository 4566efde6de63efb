/*
 * Declares the nested types Character uses for attacks, grabs, shields and vehicles, and drives
 * the spark effects and animations of a character riding a vehicle. The walk and run start, update
 * and end hooks choose a spark type from the facing and turn state. They then call the
 * type-and-phase overload, which looks up the vehicle's VehicleAnimationInfo and forwards
 * animation names to the spawning overload. That overload replaces the pooled front and back FX
 * and either starts a shared particle emitter or marks it as stopping. The spark fields persist
 * between calls, so a Loop phase reads the FX that the Start phase left behind. Editor property
 * linking and log dumping close the file.
 */
using Syriren.Combat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Attributes;
using Paris.Game.Actor;
using static Paris.Game.Actor.Player;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.System;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Base class for all movable, interactive entitites.
    /// </summary>
    public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable
    {
        #region Types
        public enum AttackResultProcessType
        {
            Local,
            NetworkActor,
            NetworkMessage,
        }
        /// <summary>
        /// Per-vehicle animation and effect names, fetched by vehicle type in the type-and-phase
        /// spark overload. VFXPath is the pool path for both the front and back spark FX. An empty
        /// Start name for a spark type means its Loop phase never spawns, because the loop check
        /// requires that name.
        /// </summary>
        public class VehicleAnimationInfo
        {
            public string AnimationSet { get; set; }
            public string IdleAnim { get; set; }
            public string BrakeAnim { get; set; }
            public string JumpAnim { get; set; }
            public string VFXPath { get; set; }
            public string BrakeVFXStartAnim { get; set; }
            public string BrakeVFXLoopAnim { get; set; }
            public string BrakeVFXEndAnim { get; set; }
            public string HardBrakeVFXStartAnim { get; set; }
            public string HardBrakeVFXLoopAnim { get; set; }
            public string HardBrakeVFXEndAnim { get; set; }
            public string SprintVFXFrontStartAnim { get; set; }
            public string SprintVFXFrontLoopAnim { get; set; }
            public string SprintVFXFrontEndAnim { get; set; }
            public string SprintVFXBackStartAnim { get; set; }
            public string SprintVFXBackLoopAnim { get; set; }
            public string SprintVFXBackEndAnim { get; set; }
            /// <summary>
            /// Chooses flat or upright rendering for the front spark FX only; the back FX is always
            /// rendered flat.
            /// </summary>
            public bool RenderFrontVFXFlat { get; set; }
            /// <summary>
            /// Defaults to true when an initializer leaves it unset.
            /// </summary>
            public bool AllowFlip { get; set; } = true;
        }

        /// <summary>
        /// Plain data holder with public fields and no logic; Recipent is spelled as declared.
        /// </summary>
        protected class DelayedMessageInfo
        {
            public GameObject2d Recipent;
            public int MessageType;
            public MessageExtraInfo ExtraInfo;
            public string LogName;
        }

        public enum AttackStates
        {
            None,
            Antic,
            Delivery,
            Recovery
        }
        public enum GrabType
        {
            None,
            Grab,
            RoadkillRodneyLassoGrab,
            FootWhipGrab,
            SmallBite,
            SmallBiteImmediateFromSpawn,
            BigBite,
            RatKingSwingingCharge,
            SuperShredderGrab,
            Frozen,
            PizzaMonster,
            MouserModel3SwingingCharge
        }
        protected enum HomingDataType
        {
            Normal,
            Super,
            /// <summary>
            /// Count is not a data kind: as the last member it equals 2, the number of entries
            /// before it.
            /// </summary>
            Count
        }
        public enum ShieldSetupType
        {
            ShieldBlocker,
            WeakSpots
        }
        public enum StopGrabReason
        {
            VictimNormalReaction,
            VictimInterrupted,
            AttackerInterrupted,
            AttackerDisappeared,
            AuthoritativeReplication,
            SimultaneousGrabArbitration
        }
        public enum VehicleAnimationState
        {
            Idle,
            Brake,
            Jump
        }

        public enum VehicleSparkType
        {
            Brake,
            HardBrake,
            Sprint
        }
        public enum VehicleSparkPhase
        {
            Start,
            Loop,
            End
        }
        #endregion Types

        #region member
        /// <summary>
        /// Replaces the vehicle spark effects with new front and back animations, and an empty name
        /// skips that side. Existing FX are despawned whenever either name is set. This happens
        /// before the _canSpawnVehicleFX check, so disabling spawning still clears old sparks. The
        /// type-and-phase overload passes dieOnAnimationFinish as true only for End phases.
        /// </summary>
        protected void SpawnVehicleSparkFX(VehicleAnimationInfo animInfo, string frontAnim, string backAnim, bool dieOnAnimationFinish)
        {
            if (!string.IsNullOrEmpty(frontAnim) || !string.IsNullOrEmpty(backAnim))
            {
                DespawnVehicleSparkFX();
            }

            if (!_canSpawnVehicleFX)
            {
                return;
            }

            if (!string.IsNullOrEmpty(frontAnim))
            {
                // Spawned from the pool at the vehicle position raised 0.02 on Y plus the vehicle
                // offset, then linked to this character with the same 0.02 attachment offset so it
                // follows the vehicle.
                _vehicleSparkFXFront = (FX)GameObjectPoolManager.Singleton.SpawnObject(animInfo.VFXPath, VehiclePosition + (Vector3.UnitY * 0.02f) + ParisMath.To3D(_vehicleOffset));
                _vehicleSparkFXFront.LinkAttachmentOffset = Vector3.UnitY * 0.02f;
                _vehicleSparkFXFront.LinkType = LINK_TYPE_VEHICLE;
                _vehicleSparkFXFront.Link = this;
                _vehicleSparkFXFront.PlayAnimation(frontAnim, false);
                _vehicleSparkFXFront.DieOnAnimationFinish = dieOnAnimationFinish;
                _vehicleSparkFXFront.HorizontalFlipped = false;
                _vehicleSparkFXFront.AnimatorOrientation = animInfo.RenderFrontVFXFlat ? RenderOrientation3D.Flat : RenderOrientation3D.Upright;
                _vehicleSparkFXFront.Visible = true;
            }

            //Spawn the particles if going at full speed
            if (!HasFlyingVehicle && !string.IsNullOrEmpty(frontAnim) && ((frontAnim.Contains("SprintfxStart") || frontAnim.Contains("SprintfxLoop") 
                || frontAnim.Contains("HardbrakefxStart") || frontAnim.Contains("HardbrakefxLoop"))))
            {
                // Reached only for a ground vehicle whose front name contains a sprint or
                // hard-brake Start or Loop marker; any other name, or an empty one, takes the else
                // branch. The active flag stops repeated Loop calls from restarting the emitter.
                if (!_vehicleSparkParticleActive)
                {
                    // An existing emitter is reused while it is still active; a new one is pooled
                    // only when there is none or the last one has gone inactive.
                    if(_vehicleSparkParticleFX == null
                        || !_vehicleSparkParticleFX.Active)
                    {
                        Vector3 pos = GetSpawnFXPosition(_vehicleAnimator);
                        Vector3 offset = Vector3.Zero;
                        Vector2 anchorPoint;
                        // The anchor is looked up on the current vehicle frame first, then on the
                        // first frame of the first animation; if neither has it, the offset stays
                        // zero. InvertFacing mirrors the anchor according to the vehicle
                        // animator's flip.
                        if (_vehicleAnimator.TryGetAnchorPointByName(VEHICLE_SPARK_PARTICLE_ANCHOR, out anchorPoint, false))
                            offset = ParisMath.InvertFacing(ParisMath.To3D(anchorPoint), !_vehicleAnimator.HorizontalFlipped);
                        else if (_vehicleAnimator.AnimationData.Animations[0].Frames[0].AnchorPointsByName.TryGetValue(VEHICLE_SPARK_PARTICLE_ANCHOR, out var pt))
                            offset = ParisMath.InvertFacing(ParisMath.To3D(pt.Point), !_vehicleAnimator.HorizontalFlipped);

                        // The 0.1 lift goes into the offset itself, so both the spawn position and
                        // the stored attachment offset include it.
                        offset.Y += 0.1f;
                        pos += offset;
                        _vehicleSparkParticleFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(VEHICLE_SPARK_PARTICLE_PATH, pos);
                        _vehicleSparkParticleFX.LinkType = GetSpawnFXLinkType(_vehicleAnimator);
                        _vehicleSparkParticleFX.LinkAttachmentOffset = offset;
                        _vehicleSparkParticleFX.Link = this;
                        _vehicleSparkParticleFX.Creator = this;
                        _vehicleSparkParticleFX.HorizontalFlipped = false;
                    }
                    _vehicleSparkParticleFX?.StartEmitters();
                    _vehicleSparkParticleActive = true;
                }
                // Each qualifying call clears the stopping flag and the timer, which keeps a
                // running emitter alive while sprint or hard-brake sparks continue.
                _vehicleSparkParticleStopping = false;
                _vehicleSparkParticleTimer = 0f;
            }
            else
            {
                // The emitter is not stopped here; only the stopping flag is set.
                _vehicleSparkParticleStopping = true;
            }

            if (!string.IsNullOrEmpty(backAnim))
            {
                // The back FX mirrors the front one 0.02 below the vehicle, is always flat, and
                // starts hidden.
                _vehicleSparkFXBack = (FX)GameObjectPoolManager.Singleton.SpawnObject(animInfo.VFXPath, VehiclePosition - (Vector3.UnitY * 0.02f) + ParisMath.To3D(_vehicleOffset));
                _vehicleSparkFXBack.LinkAttachmentOffset = -Vector3.UnitY * 0.02f;
                _vehicleSparkFXBack.LinkType = LINK_TYPE_VEHICLE;
                _vehicleSparkFXBack.Link = this;
                _vehicleSparkFXBack.PlayAnimation(backAnim, false);
                _vehicleSparkFXBack.DieOnAnimationFinish = dieOnAnimationFinish;
                _vehicleSparkFXBack.HorizontalFlipped = false;
                _vehicleSparkFXBack.AnimatorOrientation = RenderOrientation3D.Flat;
                _vehicleSparkFXBack.Visible = false;
            }
        }


        /// <summary>
        /// Only deactivates the FX. The fields keep their references, which the Loop checks in the
        /// overload below still read. The particle emitter is not stopped directly, only flagged as
        /// stopping.
        /// </summary>
        protected void DespawnVehicleSparkFX()
        {
            _vehicleSparkParticleStopping = true;

            if (_vehicleSparkFXFront != null && _vehicleSparkFXFront.Active)
            {
                _vehicleSparkFXFront.Active = false;
            }

            if (_vehicleSparkFXBack != null && _vehicleSparkFXBack.Active)
            {
                _vehicleSparkFXBack.Active = false;
            }
        }
        /// <summary>
        /// Maps a spark type and phase to names from the current vehicle's VehicleAnimationInfo,
        /// and does nothing when _vehicleType has no entry. Brake and HardBrake pass an empty back
        /// name, so only Sprint spawns a back FX.
        /// </summary>
        protected void SpawnVehicleSparkFX(VehicleSparkType type, VehicleSparkPhase phase)
        {
            if (!VEHICILE_ANIM_INFOS.TryGetValue(_vehicleType, out var animInfo))
            {
                return;
            }

            switch (type)
            {
                case VehicleSparkType.Brake:
                    switch (phase)
                    {
                        case VehicleSparkPhase.Start:
                            SpawnVehicleSparkFX(animInfo, animInfo.BrakeVFXStartAnim, "", false);
                            break;
                        case VehicleSparkPhase.Loop:
                            // Loop spawns only when there is no front FX or the Start FX has
                            // finished. Trace: Start plays BrakeVFXStartAnim, and each Loop call
                            // fails until that animation finishes. The next call respawns the
                            // front with the loop animation. The current name then no longer
                            // matches the start name, so later Loop calls do nothing.
                            if ((!string.IsNullOrEmpty(animInfo.BrakeVFXStartAnim)
                                && (_vehicleSparkFXFront == null
                                || (_vehicleSparkFXFront.Animator.Finished && _vehicleSparkFXFront.Animator.CurrentAnimationName == animInfo.BrakeVFXStartAnim))))
                            {
                                SpawnVehicleSparkFX(animInfo, animInfo.BrakeVFXLoopAnim, "", false);
                            }
                            break;
                        case VehicleSparkPhase.End:
                            SpawnVehicleSparkFX(animInfo, animInfo.BrakeVFXEndAnim, "", true);
                            break;
                    }
                    break;
                case VehicleSparkType.HardBrake:
                    switch (phase)
                    {
                        case VehicleSparkPhase.Start:
                            SpawnVehicleSparkFX(animInfo, animInfo.HardBrakeVFXStartAnim, "", false);
                            break;
                        case VehicleSparkPhase.Loop:
                            if ((!string.IsNullOrEmpty(animInfo.HardBrakeVFXStartAnim)
                                && (_vehicleSparkFXFront == null
                                || (_vehicleSparkFXFront.Animator.Finished && _vehicleSparkFXFront.Animator.CurrentAnimationName == animInfo.HardBrakeVFXStartAnim))))
                            {
                                SpawnVehicleSparkFX(animInfo, animInfo.HardBrakeVFXLoopAnim, "", false);
                            }
                            break;
                        case VehicleSparkPhase.End:
                            SpawnVehicleSparkFX(animInfo, animInfo.HardBrakeVFXEndAnim, "", true);
                            break;
                    }
                    break;
                case VehicleSparkType.Sprint:
                    switch (phase)
                    {
                        case VehicleSparkPhase.Start:
                            SpawnVehicleSparkFX(animInfo, animInfo.SprintVFXFrontStartAnim, animInfo.SprintVFXBackStartAnim, false);
                            break;
                        case VehicleSparkPhase.Loop:
                            if ((!string.IsNullOrEmpty(animInfo.SprintVFXFrontStartAnim) 
                                && (_vehicleSparkFXFront == null || 
                                (_vehicleSparkFXFront.Animator.Finished && _vehicleSparkFXFront.Animator.CurrentAnimationName == animInfo.SprintVFXFrontStartAnim))))
                            {
                                SpawnVehicleSparkFX(animInfo, animInfo.SprintVFXFrontLoopAnim, animInfo.SprintVFXBackLoopAnim, false);
                            }
                            break;
                        case VehicleSparkPhase.End:
                            SpawnVehicleSparkFX(animInfo, animInfo.SprintVFXFrontEndAnim, animInfo.SprintVFXBackEndAnim, true);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// The test holds when exactly one of IsTurningAround and HorizontalFlipped is true, for
        /// example flipped and not turning, or turning while unflipped. Brake sparks start only in
        /// that case.
        /// </summary>
        protected virtual void StartWalking()
        {
            // Get the vehicle direction
            if ((!IsTurningAround && HorizontalFlipped) || (IsTurningAround && !HorizontalFlipped))
            {
                SpawnVehicleSparkFX(VehicleSparkType.Brake, VehicleSparkPhase.Start);
            }
        }
        protected void UpdateWalking()
        {
            // Get the vehicle direction
            if ((!IsTurningAround && HorizontalFlipped) || (IsTurningAround && !HorizontalFlipped))
            {
                SpawnVehicleSparkFX(VehicleSparkType.Brake, VehicleSparkPhase.Loop);
            }
        }
        /// <summary>
        /// Ends brake sparks under the same facing test as StartWalking, and otherwise despawns
        /// whatever spark FX remain.
        /// </summary>
        protected void EndWalking()
        {
            if ((!IsTurningAround && HorizontalFlipped) || (IsTurningAround && !HorizontalFlipped))
            {
                SpawnVehicleSparkFX(VehicleSparkType.Brake, VehicleSparkPhase.End);
            }
            else
            {
                DespawnVehicleSparkFX();
            }
        }

        /// <summary>
        /// Plays the vehicle run-start animation when riding a vehicle that defines one, and
        /// otherwise the normal run animation. Facing picks the sparks: flipped gives HardBrake and
        /// unflipped gives Sprint.
        /// </summary>
        protected virtual void StartRunning()
        {
            if (_vehicleType != VehicleType.None && VehicleRunStartAnim.IsValid)
            {
                PlayAnimation(VehicleRunStartAnim.ID, false);
            }
            else
            {
                PlayAnimation(GetRunAnim(), false);
            }
            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
        }
        protected void UpdateRunning()
        {
            // Once the run-start animation finishes, this switches to the vehicle run animation if
            // one is defined; without one, the finished start animation stays.
            if (Animator.Finished && VehicleRunStartAnim.IsValid && Animator.CurrentAnimationName == VehicleRunStartAnim.ID)
            {
                if (VehicleRunAnim.IsValid)
                {
                    PlayAnimation(VehicleRunAnim.ID, false);
                }
            }
            // Facing is read again on each call, so turning mid-run requests Loop for the other
            // spark type, and that type's Start-name check decides whether anything spawns.
            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
        }
        protected void EndRunning()
        {
            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
        }
        protected virtual void StartHandleRunToIdle()
        {
            // The run-to-idle transition plays only when the vehicle run animation is current;
            // otherwise idle starts at once.
            if (_vehicleType != VehicleType.None && VehicleRunAnim.IsValid && Animator.CurrentAnimationName == VehicleRunAnim.ID && VehicleRunToIdleAnim.IsValid)
            {
                PlayAnimation(VehicleRunToIdleAnim.ID, false);
            }
            else
            {
                PlayAnimation(GetIdleAnim(), false);
            }
        }
        /// <summary>
        /// Returns true while the transition animation is still playing. When it finishes, idle is
        /// played and false is returned, and false is also returned when no transition is playing.
        /// </summary>
        protected bool UpdateHandleRunToIdle()
        {
            if (VehicleRunToIdleAnim.IsValid && Animator.CurrentAnimationName == VehicleRunToIdleAnim.ID)
            {
                if (Animator.Finished)
                {
                    PlayAnimation(GetIdleAnim(), false);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        protected void EndHandleRunToIdle() {}
		
		/// <summary>
		/// Links an editor-picked object. The DeathTriggerHandle property stores it directly, and
		/// any Pickup is stored as PickupToDropHandle whatever the property name. Returns false
		/// when the object is null or matches neither case.
		/// </summary>
		public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
        {
            GameObject2d linkedObject2D = (GameObject2d)linkedObject;

            if (linkedObject2D != null)
            {
                if (propertyName == "DeathTriggerHandle")
                {
                    DeathTriggerHandle = linkedObject;
                    return true;
                }
                else if (linkedObject2D is Pickup)
                {
                    PickupToDropHandle = linkedObject;
                    return true;
                }
            }

            return false;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Dumps the base state, then each attached animator that exists under its label, then
        /// every component.
        /// </summary>
        public override void LogDump()
        {
            base.LogDump();
            _overlayAnimator?.LogDump("Overlay");
            _equipmentAnimator?.LogDump("Equipment");
            _vehicleAnimator?.LogDump("Vehicle");

            foreach (var comp in _components)
                comp.LogDump();
        }
        #endregion member
    }
}
