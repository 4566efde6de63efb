/*
 * Runs a coaster actor that waits a random time, then, once the boss is active, rides sideways
 * from its start point and may carry an item and throw it toward the traps. Reset sets the throw
 * target to the average trap position, finds the boss and selects the first configured drop.
 * StateWaiting counts down and, on the authority, starts StateActive. StateActive sets the motion,
 * spends one loop from the countdown and, when the loop, boss and health conditions all pass,
 * spawns the drop from a pool and times the throw for when its X reaches the target, then selects
 * the next drop. A ride ends when the actor leaves the screen after having been seen, which
 * returns it to waiting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.System.FSM;
using Paris.Game.Data;
using Microsoft.Xna.Framework;
using CalteRia.Physic;

namespace Paris.Game.Actor
{
	/// <summary>
	/// One entry of Drops; PrepareNextDrop uses the entries in list order, each only once.
	/// </summary>
	[ParisSerializable]
	public class LeatherheadFrogCoasterDrop
    {
		[Description("Path to spawn when dropped.")]
		[ActorPath]
		public string Path
		{
			get;
			set;
		} = "";
		/// <summary>
		/// Counted down once per ride: with 3 the countdown goes 2, 1, 0, so the third ride is the
		/// first that can throw; values of 1 or less allow the very next ride.
		/// </summary>
		[Description("Minimum number of normal loops required before spawning")]
		public int LoopCountRequirement
		{
			get;
			set;
		} = 3;
		/// <summary>
		/// The throw needs the boss HPRatio to be at or below this; with 0.5, a boss at 0.7 is
		/// skipped for that ride.
		/// </summary>
		[Description("Health required")]
		public float HealthRatioRequirement
		{
			get;
			set;
		} = 1;
	}
	public class LeatherheadFrogCoaster : CalteRia.Actor2d
	{

		enum State
		{
			Waiting,
			Active
		}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Duration to wait before becoming active.")]
		public Range WaitDuration
		{
			get;
			set;
		} = new Range(6.0f, 10.0f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("List of drops to throw")]
		public List<LeatherheadFrogCoasterDrop> Drops {
			get;
			set;
		} = new();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Starting speed of the movement.")]
		public float MoveStartSpeed {
			get;
			set;
		} = 100;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Max speed of the movement.")]
		public float MoveMaxSpeed {
			get;
			set;
		} = 500;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Acceleration of the movement.")]
		public float MoveAcceleration {
			get;
			set;
		} = 1800f;

		/// <summary>
		/// Added to both the Y and Z of the spawn point.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Extra height to displace the thrown object (to account for the fact the roller coaster inside a bg wall)")]
		public int ThrowHeightOffset {
			get;
			set;
		} = 72;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Acceleration of the thrown object.")]
		public Vector3 ThrowAcceleration {
			get;
			set;
		} = new Vector3(500f, 1200, GameSettings.Singleton.GravityAcceleration * 2.0f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Speed of the thrown object.")]
		public Vector3 ThrowSpeed {
			get;
			set;
		} = new Vector3(-150, 300, 400f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Max speed of the thrown object.")]
		public Vector3 ThrowMaxSpeed {
			get;
			set;
		} = new Vector3(0, 0, GameSettings.Singleton.GravityMaxSpeed);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Animation")]
		[Description("")]
		public AnimationID IdleAnim {
			get;
			set;
		} = new AnimationID("Active");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Animation")]
		[Description("")]
		public AnimationID PreThrowAnim {
			get;
			set;
		} = new AnimationID("Prethrow");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Animation")]
        [Description("")]
        public AnimationID ThrowAnim {
			get;
			set;
		} = new AnimationID("Throw");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Animation")]
        [Description("")]
        public AnimationID PostThrowAnim {
			get;
			set;
		} = new AnimationID("Postthrow");

		private static readonly SoundID ROLLERCOASTER_SOUND = new SoundID("VO\\RollerCoaster");

		/// <summary>
		/// First Boss found at Reset; while it is null the coaster never leaves Waiting.
		/// </summary>
		private Boss _boss;
		/// <summary>
		/// Decremented at every ride start, including rides that carry nothing; a throw needs it at
		/// zero or below.
		/// </summary>
		private int _loopsUntilNextDrop;
		/// <summary>
		/// Drop currently being counted toward; null once the list is used up, so later rides never
		/// throw.
		/// </summary>
		private LeatherheadFrogCoasterDrop _dropInfo;
		/// <summary>
		/// Set on every peer so proxies switch to the throw animation too; only the authority
		/// spawns and throws.
		/// </summary>
		private bool _shouldDropItem;
		/// <summary>
		/// The coaster starts off screen, so leaving the screen ends the ride only after it has
		/// been seen once.
		/// </summary>
		private bool _wasVisible;
		private IHeldItem _heldItem;

		/// <summary>
		/// Mean trap position; it stays Vector3.Zero when the scene has no traps.
		/// </summary>
		private Vector3 _throwPosition = Vector3.Zero;
		/// <summary>
		/// Starts at -1 so the first PrepareNextDrop selects index 0.
		/// </summary>
		private int _dropIndex = -1;
		/// <summary>
		/// Path to number of Drops entries using it; two entries with the same path give that path
		/// a pool of 2.
		/// </summary>
		private Dictionary<string, int> _dropPools = new();
		private AnimatedObject2d _dropAnimator = new();

		/// <summary>
		/// While connected, the host owns the coaster and clients simulate it; RemoteRole below is
		/// the mirror of this.
		/// </summary>
		public override NetworkRole Role
        {
			get
			{
				if (NetworkManagerBase.Singleton.IsConnected)
                {
					return NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;
                }

				return base.Role;
			}
        }

		public override NetworkRole RemoteRole
        {
			get {
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    return NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority;
                }

                return base.RemoteRole;
            }
        }
		
		/// <summary>
		/// Binds the animation IDs to this animator and registers one pool per distinct drop path,
		/// sized by its entry count.
		/// </summary>
		public override void Init()
		{
			base.Init();
			IdleAnim.Source = Animator;
			PreThrowAnim.Source = Animator;
			ThrowAnim.Source = Animator;
			PostThrowAnim.Source = Animator;

			// Register pools for the items to drop
			foreach (var drop in Drops)
			{
				// A path seen for the first time leaves objectCount at 0.
				_dropPools.TryGetValue(drop.Path, out int objectCount);
				_dropPools[drop.Path] = objectCount + 1;
			}

			foreach (var pair in _dropPools)
            {
				GameObjectPoolManager.Singleton.AddPool(pair.Key, pair.Value, true);
            }
		}

        public override void Reset()
        {
            base.Reset();

			// These must be cleared before PrepareNextDrop, which increments _dropIndex and loads
			// the loop requirement.
			_loopsUntilNextDrop = 0;
            _dropIndex = -1;
			_dropInfo = null;
			_heldItem = null;

			// The editor skips the scene searches and drop selection.
			if (!GameContextManager.Singleton.EditorMode)
            {
				_boss = (Boss)Scene2d.Active.GetGameObjectsOfType<Boss>().FirstOrDefault();

				// Find average position of traps
				int trapCount = 0;
				_throwPosition = Vector3.Zero;

				foreach (var trap in Scene2d.Active.GetGameObjectsOfType<LeatherheadTrap>())
                {
					_throwPosition += trap.Position;
					trapCount++;
                }

				// Guards the division; traps at X 100 and 300 give a target X of 200.
				if (trapCount > 0)
                {
					_throwPosition /= trapCount;
                }

				PrepareNextDrop();
            }

			if (BodyComponent != null)
            {
                // Clearing both masks lets the coaster move through objects and tiles.
                BodyComponent.CollisionMask = CollisionFlag.NONE;
                BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
                BodyComponent.Displacement.ResetSpeed();
            }
            
			_fsm.SetState((byte)State.Waiting);
        }

		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateWaiting));
			_fsm.AddState(new FSM.State(StateActive));
		}

		/// <summary>
		/// When the list is used up, _dropInfo becomes null and _loopsUntilNextDrop is left as it
		/// was.
		/// </summary>
		void PrepareNextDrop()
        {
			// Determine if there's even an item to drop next, or if we should just wait
			_dropIndex++;

			if (_dropIndex < Drops.Count)
            {
				_dropInfo = Drops[_dropIndex];
				_loopsUntilNextDrop = _dropInfo.LoopCountRequirement;
            }
			else
            {
				_dropInfo = null;
            }
        }

		void StateWaiting(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _localTimer = WaitDuration.GetRandomFloat();
                    Animator.CurrentAnimationID = IdleAnim.GetAnimID();

					// Outside the editor, each wait puts the coaster back at InitialPosition, at
					// rest and with its animation paused.
					if (!GameContextManager.Singleton.EditorMode)
                    {
						BodyComponent.Displacement.ResetSpeed();
						Position = InitialPosition;
						Animator.Stop();
                    }

                    break;
                case FSM.StateStep.Tick:
					// Only the authority counts down and starts the ride.
					if (HasAuthority)
                    {
						_localTimer -= deltaTime;

						if (_localTimer <= 0 && _boss != null && _boss.Active)
						{
							_fsm.ChangeState((byte)State.Active);
						}
					}

                    break;
                case FSM.StateStep.Render:
					// Resumes the animation that was stopped when the wait began.
					Animator.Resume();
                    break;
                default:
                    break;
            }
        }

		void StateActive(FSM.StateStep stateStep, float deltaTime)
        {
			switch (stateStep)
            {
				case FSM.StateStep.Constructor:
				{
					// Start moving
					AudioManager.Singleton.PlaySound(ROLLERCOASTER_SOUND, -1);

                    // All three vectors take the same facing-dependent X direction, so the coaster
                    // speeds up from MoveStartSpeed toward MoveMaxSpeed.
                    BodyComponent.Displacement.Acceleration = ParisMath.InvertFacing(Vector3.UnitX, IsFacingRight) * MoveAcceleration;
                    BodyComponent.Displacement.Speed = ParisMath.InvertFacing(Vector3.UnitX, IsFacingRight) * MoveStartSpeed;
                    BodyComponent.Displacement.MaxSpeed = ParisMath.InvertFacing(Vector3.UnitX, IsFacingRight) * MoveMaxSpeed;

					_loopsUntilNextDrop--;
					_shouldDropItem = false;

					// Any one of these gives a plain ride: loops still left, no boss, no drop
					// selected, a dead boss, or boss health above the drop's requirement.
					if (_loopsUntilNextDrop > 0 || _boss == null || _dropInfo == null || _boss.IsDead || _dropInfo.HealthRatioRequirement < _boss.HPRatio)
                    {
						Animator.CurrentAnimationID = IdleAnim.GetAnimID();
                    }
					else
                    {
						Animator.CurrentAnimationID = PreThrowAnim.GetAnimID();

						// _localTimer is reused as the time until X reaches the throw target under
						// this acceleration and speed cap.
						_localTimer = Vector3Displacement.CalculateTimeToReachPosition(Position.X, BodyComponent.Displacement.Acceleration.X, BodyComponent.Displacement.Speed.X, BodyComponent.Displacement.MaxSpeed.X, _throwPosition.X);
						_shouldDropItem = true;

						if (HasAuthority)
                        {
							// Spawn the item
							var pathRect = Animator.GetAnchorPointCount() > 0 ? Animator.GetAnchorPoint(0, true) + new Vector2(0, Position.Z) : Position2D - Animator.GetCurrentFrameRect(true).Height * Vector2.UnitY;
							// The 2D height between carry point and Position becomes extra Z,
							// keeping Y on the actor's ground line.
							var spawnPosition = new Vector3(pathRect.X, Position.Y, Position.Z - (pathRect.Y - Position.Y));
							spawnPosition.Y += ThrowHeightOffset;
							spawnPosition.Z += ThrowHeightOffset;
				
							_heldItem = (IHeldItem)GameObjectPoolManager.Singleton.SpawnObject(_dropInfo.Path, spawnPosition, true, true, true);
							_heldItem.HoldItem(this);
                        }
                    }

					_wasVisible = false;
					break;
				}

				case FSM.StateStep.Tick:
				{
					// The Tick block below throws when this countdown runs out.
					_localTimer -= deltaTime;

					// _heldItem is set only where the item was spawned. Clearing _shouldDropItem
					// after the throw stops this block from running again within the same ride.
					if (_shouldDropItem && _localTimer <= 0)
                    {
						_shouldDropItem = false;

						if (HasAuthority)
                        {
							// Drop the item
							_heldItem?.ThrowItem(ThrowAcceleration, ThrowSpeed, ThrowMaxSpeed);
							_heldItem = null;
                        }

						Animator.CurrentAnimationID = ThrowAnim.GetAnimID();

						// Selecting the next drop here also reloads the loop countdown, so rides
						// count again from after the throw.
						PrepareNextDrop();
					}

					// The throw animation hands over to the post-throw animation once it finishes.
					if (Animator.CurrentAnimationID == ThrowAnim.GetAnimID() && Animator.Finished)
                    {
						Animator.CurrentAnimationID = PostThrowAnim.GetAnimID();
                    }

					// Check if we're no longer visible after we were, if so change back
                    if (IsVisibleOnScreen)
                    {
						_wasVisible = true;
                    }
					else if (_wasVisible)
                    {
						// Waiting's constructor moves the coaster back to InitialPosition for the
						// next ride.
						_fsm.ChangeState((byte)State.Waiting);
                    }

					break;
				}
            }
        }
	}
}
