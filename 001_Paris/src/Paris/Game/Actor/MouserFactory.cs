/*
 * Runs a conveyor-belt spawner that carries hooks between two gears and hangs Mousers from them.
 * Reset measures the sprites and counts the hooks, ComputeVisibilityZone turns those widths into
 * the gear and hook coordinates, Tick advances the belt, and Render draws from those same values.
 * On the network authority, each time the belt advances one Spacing the factory may pull a Mouser
 * from the pool onto the current hook, then drops all hooked Mousers when a random timer expires.
 * Remote peers learn about the spawns through an ActorSpawned message and through the packet
 * state, which carries the spawn count, belt progress and the list of hooked Mousers. The factory
 * can also hold a camera-block wave open until its spawn budget is used up.
 */
using Engine = CalteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using Paris.System;
using Paris.System.Utilities;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Data;
using Range = CalteRia.Types.Range;
namespace Paris.Game.Actor {
	public class MouserFactory : GameObject2d, ICameraBlockWaveObject
	{
	#region Construction

		public MouserFactory() : base() {}

	#endregion

	#region Type Info

		protected const string CATEGORY_CLASS_MOUSERFACTORY = "Class - MouserFactory";
	#endregion

		/// <summary>
		/// Movement rate of the belt. Tick divides it by Spacing to get hooks passed per second, so
		/// Speed 32 with Spacing 32 advances exactly one hook per second.
		/// </summary>
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Speed")]
		public float				Speed						{ get; set; } = 32;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Distance between each hook")]
		public float				Spacing						{ get; set; } = 32;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Hooks moving left or right.")]
		public bool					MoveRight					{ get; set; } = true;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Chance for a hook to spawn a Mouser")]
		public float				SpawnChance					{ get; set; } = 0.25f;
		/// <summary>
		/// Random range for the drop timer. It is rolled again after every drop and halved when
		/// ShouldForceSpawn reports the factory is holding the wave.
		/// </summary>
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Delay for all hooked Mouser to drop and attack")]
		public Range				DropDelay					{ get; set; } = new(3, 6);
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Maximum amount of Mousers spawned by this factory active at once.")]
		public int ActiveSpawnAmountMax {
			get;
			set;
		} = 10;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Maximum amount of Mousers spawned by this factory total; then it stops spawning completely.")]
		public int SpawnAmountMax {
			get;
			set;
		} = 10;


		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("")]
		public bool AddMousersToCurrentWave { get; set; } = true;

		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public Vector2 MouserSpawnOffset {
			get;
			set;
		} = new Vector2(-5, -91);

		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description(""), ActorPath("Enemy", typeof(Enemy))]
		public string MouserSpawnPath				{ get; set; } = "Enemy\\Mouser";
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public RenderPriorityID MouserSpawnRenderPriority			{ get; set; } = new();
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public float HookPositionTopY				{ get; set; } = 13;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public float HookPositionBottomY				{ get; set; } = 42;
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public float HookDistanceIntoGearSprite { get; set; } = 26;

		protected Rectangle _visibilityZone = Rectangle.Empty;

		protected AnimatedObject2d _gearLeftAnimator = new();
		protected AnimatedObject2d _gearRightAnimator = new();
		protected AnimatedObject2d _conveyorAnimator = new();
		protected AnimatedObject2d _hookAnimator = new();

		protected AnimationID _gearLeftAnimation = new();
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public AnimationID GearLeftAnimation {
			get { return _gearLeftAnimation; }
			// In editor mode the setter applies the animation at once and caches its frame width
			// so the preview follows edits. At runtime Reset does this instead.
			set {
				_gearLeftAnimation = value;
				if(ContextManager.Singleton.EditorMode) {
					_gearLeftAnimator.CurrentAnimationID	= _gearLeftAnimation.GetAnimID();
					_gearLeftRenderWidth					= _gearLeftAnimator.GetFrameRect(_gearLeftAnimator.CurrentAnimationID).Width;
				}
				ComputeVisibilityZone();
			}
		}

		protected AnimationID _gearRightAnimation = new();
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public AnimationID GearRightAnimation {
			get { return _gearRightAnimation; }
			set {
				_gearRightAnimation = value;
				if(ContextManager.Singleton.EditorMode) {
					_gearRightAnimator.CurrentAnimationID	= _gearRightAnimation.GetAnimID();
					_gearRightRenderWidth					= _gearRightAnimator.GetFrameRect(_gearRightAnimator.CurrentAnimationID).Width;
				}
				ComputeVisibilityZone();
			}
		}

		protected AnimationID _conveyorAnimation = new();
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public AnimationID ConveyorAnimation {
			get { return _conveyorAnimation; }
			set {
				_conveyorAnimation = value;
				if(ContextManager.Singleton.EditorMode) {
					_conveyorAnimator.CurrentAnimationID	= _conveyorAnimation.GetAnimID();
					_conveyorRenderWidth					= _conveyorAnimator.GetFrameRect(_conveyorAnimator.CurrentAnimationID).Width;
				}
				ComputeVisibilityZone();
			}
		}

		protected AnimationID _hookAnimation = new();
		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("")]
		public AnimationID HookAnimation {
			get { return _hookAnimation; }
			set {
				_hookAnimation = value;
				if(ContextManager.Singleton.EditorMode) {
					_hookAnimator.CurrentAnimationID = _hookAnimation.GetAnimID();
				}
			}
		}

		/// <summary>
		/// Every animation ID is resolved against the left gear's animator in Init, so all four
		/// animators share one animation set path.
		/// </summary>
		[AnimationPath][GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MOUSERFACTORY),
		Description("Animation Set")]
		public virtual string AnimationSet {
			// Reads the path from the left gear animator, which stands in for the whole set.
			get { return Animator != null ? Animator.AnimationSetPath : ""; }
			set {
				_gearLeftAnimator.AnimationSetPath = value;
				_gearRightAnimator.AnimationSetPath = value;
				_conveyorAnimator.AnimationSetPath = value;
				_hookAnimator.AnimationSetPath = value;
				// Outside the editor, Init initialises the animators after copying this path
				// again.
				if(ContextManager.Singleton.EditorMode) {
					_gearLeftAnimator.Init();
					_gearRightAnimator.Init();
					_conveyorAnimator.Init();
					_hookAnimator.Init();
				}
			}
		}

		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Size")]
		public virtual int Size {
			get { return _size; }
			set {
				// Clamped to at least 1, so there is always one conveyor segment between the
				// gears.
				_size = Math.Max(1, value);
				if(ContextManager.Singleton.EditorMode) { ComputeVisibilityZone(); }
			}
		}

		protected int _size = 1;

		public override Vector3 Position {
			get { return base.Position; }
			set {
				// Recomputes the derived gear and hook coordinates so they follow the object when
				// it moves.
				base.Position = value;
				ComputeVisibilityZone();
			}
		}

		private AnimatedObject2d Animator {
			get { return _gearLeftAnimator; }
		}

		/// <summary>
		/// The host simulates and spawns, and every other peer mirrors the host's state.
		/// </summary>
		public override NetworkRole Role => NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;

		public override bool ShouldGameSync => true;

		/// <summary>
		/// Mousers currently hanging from or dropped by this factory. It is filled by Tick on the
		/// authority, and on other peers by ProcessMessage and ReadPacket.
		/// </summary>
		protected List<EnemySpawn>	_spawnedMousers			= new();
		protected int				_gearLeftRenderWidth	= 0;
		protected int				_gearRightRenderWidth	= 0;
		protected int				_conveyorRenderWidth	= 0;
		protected int				_hookAmount				= 0;
		/// <summary>
		/// Fraction of one Spacing the belt has moved since the last hook step, kept in the range 0
		/// to 1 by Tick.
		/// </summary>
		protected float				_progress				= 0;
		protected int				_totalSpawnedMousersCount = 0;
		protected float				_dropTimer				= 0;

		public override bool IsVisibleOnScreen {
			get {
				return base.IsVisibleOnScreen;
			}
			protected set {
				// Passed on to each sub-animator so they cull together with the factory.
				base.IsVisibleOnScreen = value;
				_gearLeftAnimator.IsVisibleOnScreen		= value;
				_gearRightAnimator.IsVisibleOnScreen	= value;
				_conveyorAnimator.IsVisibleOnScreen		= value;
				_hookAnimator.IsVisibleOnScreen			= value;
			}
		}

		[GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance), Category("Instance"),
		Description("Should the camera block / combat wave system wait for all mousers to spawn are spawned?")]
		public bool BlockWaveCompletion { get; set; } = false;

		private bool IsDoneSpawning => _totalSpawnedMousersCount >= SpawnAmountMax;

		/// <summary>
		/// Stays true only while the inspector flag is set and the lifetime budget still has room.
		/// </summary>
		public virtual bool CanBlockWaveCompletion => BlockWaveCompletion && !IsDoneSpawning;
		public bool CanBlockCameraWhenInactive => false;
		public bool IsBlockingWaveCompletion => CanBlockWaveCompletion;

		protected Vector2 _rightGearPos;
		protected float _hookPositionStartX;
		/// <summary>
		/// Right end of the hook track. Hooks at or beyond it are not drawn, and the return run is
		/// mirrored around it.
		/// </summary>
		protected float _hookPositionBoundX;

		public override void Init() {
			base.Init();

			_gearLeftAnimator.AnimationSetPath = AnimationSet;
			_gearRightAnimator.AnimationSetPath = AnimationSet;
			_conveyorAnimator.AnimationSetPath = AnimationSet;
			_hookAnimator.AnimationSetPath = AnimationSet;

			_gearLeftAnimator.Init();
			_gearRightAnimator.Init();
			_conveyorAnimator.Init();
			_hookAnimator.Init();

			// Points every animation ID at the same animator, so their IDs resolve inside the left
			// gear's animation set.
			_gearLeftAnimation.Source		= Animator;
			_gearRightAnimation.Source		= Animator;
			_conveyorAnimation.Source		= Animator;
			_hookAnimation.Source			= Animator;

			ComputeVisibilityZone();

			if(!string.IsNullOrEmpty(MouserSpawnPath)) {
				// Pre-allocates pooled Mousers equal to the active cap, so spawning in Tick takes
				// objects from this pool.
				GameObjectPoolManager.Singleton.AddPool(MouserSpawnPath, ActiveSpawnAmountMax, true);
			}
		}

		public override void Uninit() {
			_gearLeftAnimator.Uninit();
			_gearRightAnimator.Uninit();
			_conveyorAnimator.Uninit();
			_hookAnimator.Uninit();

			base.Uninit();
		}

		public override void Reset() {
			base.Reset();

			_gearLeftAnimator.Reset();
			_gearRightAnimator.Reset();
			_conveyorAnimator.Reset();
			_hookAnimator.Reset();

			_gearLeftAnimator.CurrentAnimationID	= _gearLeftAnimation.GetAnimID();
			_gearRightAnimator.CurrentAnimationID	= _gearRightAnimation.GetAnimID();
			_conveyorAnimator.CurrentAnimationID	= _conveyorAnimation.GetAnimID();
			_hookAnimator.CurrentAnimationID		= _hookAnimation.GetAnimID();

			// Here the cached widths come from the frame rectangles' right edges. The editor
			// setters use the rectangle widths instead.
			_gearLeftRenderWidth	= _gearLeftAnimator.GetFrameRect(_gearLeftAnimator.CurrentAnimationID).Right;
			_gearRightRenderWidth	= _gearRightAnimator.GetFrameRect(_gearRightAnimator.CurrentAnimationID).Right;
			_conveyorRenderWidth	= _conveyorAnimator.GetFrameRect(_conveyorAnimator.CurrentAnimationID).Right;
			// Must run after the widths are cached and before the hook count, because the hook
			// bounds depend on these widths.
			ComputeVisibilityZone();

			// Enough hooks to fill the belt plus both gear overlaps. For example, conveyor width
			// 64, Size 2, HookDistanceIntoGearSprite 26 and Spacing 32 give (128+52)/32 = 5.625,
			// truncated to 5, plus 1 makes 6 hooks.
			_hookAmount = (int)((_conveyorRenderWidth * Size + HookDistanceIntoGearSprite * 2) / Spacing) + 1;
			_totalSpawnedMousersCount = 0;
			_progress = 0;
			_dropTimer = DropDelay.GetRandomFloat();
		}

		public override void LoseFocus() {
			base.LoseFocus();
			// Losing focus restarts the belt, spawn count and drop timer from scratch.
			Reset();
		}

		/// <summary>
		/// Returns true when this factory is in the active camera block's wave and no other counted
		/// wave object listed after it remains. Objects that are its own Mousers are ignored. It
		/// stays false while the factory cannot block, and when there is no beat-em-up camera or
		/// camera block.
		/// </summary>
		private bool ShouldForceSpawn() {
			if (!CanBlockWaveCompletion) {
				return false;
			}

			bool? waveCompletion = null;
			if (Scene is { CurrentCamera: Camera.BeatEmUpCamera bCamera }) {
				if(bCamera.CameraBlock != null)
					foreach(GameObject2d obj in bCamera.CameraBlock.WaveContent) {
						// Objects listed before this factory are skipped. Only entries after it
						// can turn the result false.
						if (!waveCompletion.HasValue && ReferenceEquals(obj, this))
							waveCompletion = true;
						else if(waveCompletion.HasValue && !ReferenceEquals(obj, this) && bCamera.CameraBlock.ShouldCountWaveObject(obj) && !_spawnedMousers.Contains(obj as EnemySpawn)) {
							waveCompletion = false;
							break;
						}
					}
			}
			// Null means the factory was not found in the wave, which counts as false.
			return waveCompletion.HasValue && waveCompletion.Value;
		}

		public override void Tick(float deltaTime) {
			base.Tick(deltaTime);

			_gearLeftAnimator.Tick(deltaTime);
			_gearRightAnimator.Tick(deltaTime);
			_conveyorAnimator.Tick(deltaTime);
			_hookAnimator.Tick(deltaTime);

			// Belt progress in units of hooks. Only one step is taken per tick, so a very large
			// deltaTime still spawns at most one Mouser per tick.
			_progress += deltaTime * (Speed / Spacing);
			if(_progress >= 1) {
				// Subtracting keeps the remainder, so the hook positions in Render stay continuous
				// across the step.
				_progress--;

				if(HasAuthority && IsVisibleOnScreen && !string.IsNullOrEmpty(MouserSpawnPath) && !IsDoneSpawning && _spawnedMousers.Count < ActiveSpawnAmountMax ) {
					// A random roll against SpawnChance, or a guaranteed spawn when
					// ShouldForceSpawn reports the factory is the last thing holding the wave.
					if(ParisMath.GetRandom() < SpawnChance || ShouldForceSpawn()) {
						// X of the first hook on the belt. With MoveRight false it is mirrored
						// across the track: with start 100, bound 300, progress 0.25 and Spacing
						// 32, hookPos is 108 and the spawn X is 300 - 8 = 292 before the offset.
						float hookPos = _hookPositionStartX + _progress * Spacing;
						Vector3 pos = Vector3.Zero;
						if (MoveRight)
							pos = new(hookPos + MouserSpawnOffset.X, Position.Y, Position.Z + MouserSpawnOffset.Y);
						else
							pos = new(_hookPositionBoundX - (hookPos - _hookPositionStartX) + MouserSpawnOffset.X, Position.Y, Position.Z + MouserSpawnOffset.Y);

						EnemySpawn? newMouser = (EnemySpawn?)GameObjectPoolManager.Singleton.SpawnObject(MouserSpawnPath, pos, true, true, true);
						Assert.Throw(newMouser != null, "Wrong mouser type.");
						if(newMouser != null) {
							if (AddMousersToCurrentWave)
								(Scene2d.Active.CurrentCamera as Camera.BeatEmUpCamera)?.CameraBlock?.AddToWave(newMouser);
							// Tells peers about the new actor. On peers without authority,
							// ProcessMessage adds it to their list and their wave.
							SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(newMouser.Id, newMouser.Position, Vector3.UnitX * HorizontalValue, 0), true, true);
							newMouser.Trigger = EnemySpawn.SpawnTrigger.Custom;
							newMouser.Strategy = EnemySpawn.SpawnStrategy.MouserHooked;
							newMouser.PlayAnimation("JumpPeak", false, 1f);
							newMouser.HasShadow = false;
							newMouser.HorizontalFlipped = !MoveRight;
							// Makes the hooked Mouser travel at belt speed. The sign comes from
							// the Mouser's HorizontalValue, read after it has been flipped to
							// match the direction.
							newMouser.BodyComponent.Displacement.MaxSpeed = new Vector3(Speed * newMouser.HorizontalValue, 0, 0);
							newMouser.InstanceRenderPriority = MouserSpawnRenderPriority;
							_spawnedMousers.Add(newMouser);
							_totalSpawnedMousersCount++;
							if (IsDoneSpawning) {
								// Requests a network sync when the last allowed Mouser spawns, so
								// the count that ends wave blocking reaches the peers.
								ForceNetworkSync = true;
							}
						}
					}
				}
			}

			if (HasAuthority && _spawnedMousers.Count > 0) {
				_dropTimer -= deltaTime;
				// Releases every active hooked Mouser at once by switching it to gravity along Z
				// and triggering its spawn behaviour.
				if(_dropTimer <= 0) {
					foreach(EnemySpawn? m in _spawnedMousers) {
						if(m != null && m.Active) {
							m.BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GameSettings.Singleton.GravityAcceleration);
							m.BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GameSettings.Singleton.GravityMaxSpeed);
							m.ForceSpawn();
						}
					}
					_dropTimer = DropDelay.GetRandomFloat();
					if(ShouldForceSpawn()) {
						_dropTimer *= 0.5f;
					}
				}

				// Clean Spawned mousers
				foreach(EnemySpawn? m in _spawnedMousers) {
					if(m == null || !m.Active) {
						_spawnedMousers.Remove(m);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Field order must match ReadPacket exactly: total count, progress, list count, then one
		/// reference per Mouser.
		/// </summary>
		public override void WritePacket(BinaryWriter packetWriter, bool forGameSync) {
			base.WritePacket(packetWriter, forGameSync);
			packetWriter.Write(_totalSpawnedMousersCount);
			packetWriter.Write(_progress);
			packetWriter.Write(_spawnedMousers.Count);
			foreach(EnemySpawn? m in _spawnedMousers)
				NetworkHelper.WriteGORef(packetWriter, m);
		}

		public override bool ReadPacket(BinaryReader packetReader, bool forGameSync) {
			bool res = base.ReadPacket(packetReader, forGameSync);
			_totalSpawnedMousersCount = packetReader.ReadInt32();
			_progress = packetReader.ReadSingle();
			int count = packetReader.ReadInt32();
			// The list is rebuilt from the packet. References that do not resolve to an EnemySpawn
			// are skipped, so the list can end up shorter than the count that was sent.
			_spawnedMousers.Clear();
			for(int i = 0; i < count; ++i) {
				GameObject2d? go = NetworkHelper.ReadGORef(packetReader);
				if(go != null && go is EnemySpawn m)
					_spawnedMousers.Add(m);
			}
			return res;
		}

		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param) {
			base.ProcessMessage(sender, messageType, param);
			// Only peers without authority react. The authority already added the Mouser in Tick.
			if(messageType == (int)GameNetworkMessageType.ActorSpawned && Role != NetworkRole.Authority) {
				ActorSpawnedExtraInfo spawnParam = (ActorSpawnedExtraInfo)param;
				GameObjectData? go = Scene2d.Active.GetGameObjectDataByID(spawnParam.ID);
				if(go != null) {
					if (AddMousersToCurrentWave)
						(Scene2d.Active.CurrentCamera as Camera.BeatEmUpCamera)?.CameraBlock?.AddToWave(go.GameObject);
					// Expects the spawned actor to be an EnemySpawn, because the cast has no type
					// check.
					_spawnedMousers.Add((EnemySpawn)go.GameObject);
				}
			}
		}

		public override Rectangle GetSelectionZone() {
			return _visibilityZone;
		}

		#region Rendering

		public override void Render() {
			base.Render();

			Vector2 pos = ParisMath.To2D(Position);
			// Draws Size + 2 conveyor segments: the one at i = -1 sits under the left gear and the
			// one at i = Size sits under the right gear.
			for(int i = -1; i < Size + 1; ++i)
				_conveyorAnimator.Render(pos + Vector2.UnitX * (_gearLeftRenderWidth + i * _conveyorRenderWidth), GetRenderPriority(),
				                         _conveyorAnimator.CurrentAnimationID, _conveyorAnimator.CurrentFrameID,
				                         _conveyorAnimator.CurrentAnimationTextureID,
				                         false,
										 false,
				                         _conveyorAnimator.AnimColor);
			// Same first-hook X that Tick uses for spawning, so spawned Mousers line up with a
			// drawn hook.
			float hookPos = _hookPositionStartX + _progress * Spacing;
			for(int i = 0; i < _hookAmount; ++i) {
				Vector2 hookPosition = Vector2.UnitX * (hookPos + i * Spacing);
				if (hookPosition.X < _hookPositionBoundX) {
					// Each hook is drawn twice: once on the carrying run, which is the bottom run
					// when moving right, and once mirrored across the track on the other run,
					// forming a loop.
					_hookAnimator.Render(hookPosition.WithY(pos.Y + (MoveRight ? HookPositionBottomY : HookPositionTopY)), GetRenderPriority(),
										 _hookAnimator.CurrentAnimationID,
										 _hookAnimator.CurrentFrameID,
										 _hookAnimator.CurrentAnimationTextureID,
										 false,
										 false,
										 _hookAnimator.AnimColor);
					_hookAnimator.Render(new Vector2(_hookPositionBoundX - (hookPosition.X - _hookPositionStartX), pos.Y + (MoveRight ? HookPositionTopY : HookPositionBottomY)), GetRenderPriority(),
										 _hookAnimator.CurrentAnimationID,
										 _hookAnimator.CurrentFrameID,
										 _hookAnimator.CurrentAnimationTextureID,
										 false,
										 false,
										 _hookAnimator.AnimColor);
				}
			}

			// The gears are drawn last at the same render priority.
			_gearLeftAnimator.Render(pos, GetRenderPriority(),
				                     _gearLeftAnimator.CurrentAnimationID, _gearLeftAnimator.CurrentFrameID,
				                     _gearLeftAnimator.CurrentAnimationTextureID,
				                     false,
									 false,
				                     _gearLeftAnimator.AnimColor);

			_gearRightAnimator.Render(_rightGearPos, GetRenderPriority(),
				                      _gearRightAnimator.CurrentAnimationID, _gearRightAnimator.CurrentFrameID,
				                      _gearRightAnimator.CurrentAnimationTextureID,
				                      false,
									  false,
				                      _gearRightAnimator.AnimColor);
		}

		#endregion
		#region Visibility

		protected void ComputeVisibilityZone() {
			// Right gear X is the left gear width plus Size conveyor widths from Position. For
			// example, Position.X 0, left width 40, conveyor 64 and Size 2 put it at 168, the hook
			// start at 40 - 26 = 14 and the bound at 168 + 26 = 194.
			_rightGearPos = ParisMath.To2D(Position) + Vector2.UnitX * (_gearLeftRenderWidth + Size * _conveyorRenderWidth);
			_hookPositionStartX = Position.X + _gearLeftRenderWidth - HookDistanceIntoGearSprite;
			_hookPositionBoundX = _rightGearPos.X + HookDistanceIntoGearSprite;

			_visibilityZone = Rectangle.Empty;
			// Without an animator the derived positions are still updated, but the zone stays
			// empty.
			if(Animator == null)
				return;
			// Starts from the left gear frame and widens it by the conveyor and right gear widths.
			// The zone also serves as the editor selection area.
			_visibilityZone = Animator.GetFrameRect(_gearLeftAnimation.GetAnimID());
			_visibilityZone.Width += Size * _conveyorRenderWidth;
			_visibilityZone.Width += _gearRightRenderWidth;
			_visibilityZone.Offset(ParisMath.To2D(Position).ToPoint());
		}

		public override Rectangle GetVisibilityZone() {
			return _visibilityZone;
		}

		#endregion
	}
}
