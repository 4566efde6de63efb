/*
 * Drives a scene object that plays a spawn animation and then takes one actor from the object pool
 * when that animation emits its "Spawn" message. An FSM with Idle and Started states controls it.
 * Idle moves to Started when the object comes on screen, unless a camera block has deactivated it,
 * in which case only an Activate message starts it. An optional second animator draws equipment
 * over the body, and its animation sources must be rebound whenever either animation set changes.
 * Over the network the host spawns and broadcasts ActorSpawned. Other peers pause at the "Spawn"
 * frame until that message arrives and then spawn the same actor with the host's ID.
 */
using Engine = CalteRia;
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Attributes;
using CalteRia.System.Networking;
using Paris.Game.Actor.Camera;
using Paris.Game.Effects;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.Actor;

[DirectInstance()]
public class AnimatedSpawner : BasicShadowAnimatedGameObject, ICameraBlockWaveObject
{
	/// <summary>
	/// The byte values of these states are sent over the network and given to the FSM, so their
	/// order has to match the order of the AddState calls in AddStates.
	/// </summary>
	private enum States
	{
		Idle,
		Started
	}

	/// <summary>
	/// Pool key and prefab path of the spawned actor. When it is empty, Init creates no pool.
	/// </summary>
	[ActorPath("", typeof(Actor2d))] [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)] [Category("Instance")] [Description("")] public string SpawneePath { get; set; } = "";

	/// <summary>
	/// When set, the authority adds the spawned actor to the current camera block's wave.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)] [Category("Instance")] [Description("")] public bool AddSpawneeToWave { get; set; } = true;

	private CalteRia.Graphics.Animations.AnimatedObject2d _equipmentAnimator;
	private string _equipmentAnimationSet = "";
	private AnimationID _spawnAnimation = new AnimationID();
	private AnimationID _equipmentAnimation = new AnimationID();
	private AnimationID _spawnEquipmentAnimation = new AnimationID();
	/// <summary>
	/// Set once per reset by Spawn, or by a packet. It keeps a second "Spawn" message from spawning
	/// again and holds back wave completion until it is set.
	/// </summary>
	private bool _hasSpawned;
	/// <summary>
	/// Set by a Deactivate message. It stops StateIdle from starting the spawner just because it is
	/// visible.
	/// </summary>
	private bool _isPartOfCamBlock;
	private FSM _fsm = new FSM();

	/// <summary>
	/// A spawner starts visible, always begins its animation at the first frame, and casts no
	/// shadow unless a designer turns the shadow on.
	/// </summary>
	public AnimatedSpawner()
	{
		base.StartVisible = true;
		base.UseRandomFrame = false;
		ShadowEnabled = false;
	}

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("")]
	public bool SpawnHorizontalFlipped { get; set; } = false;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance - Spawn")]
	[Description("")]
	public EnemySpawn.SpawnStrategy SpawnStrategy { get; set; }

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance - Spawn")]
	[Description("")]
	public float JumpToPositionAngleHorizontal { get; set; } = 0f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance - Spawn")]
	[Description("")]
	public float JumpToPositionAngleVertical { get; set; }

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("")]
	public AnimationID SpawnAnim
	{
		get => _spawnAnimation;
		set
		{
			_spawnAnimation = value;
		}
	}

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Animation to play")]
	public AnimationID CurrentEquipmentAnimation
	{
		get => _equipmentAnimation;
		set
		{
			_equipmentAnimation = value;
			if (_equipmentAnimator is not null)
			{
				if (_equipmentAnimation.TryGetAnimID(out var outValue))
				{
					_equipmentAnimator.CurrentAnimationID = outValue;
				}
				else
				{
					_equipmentAnimator.Stop();
				}
			}
		}
	}

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("")]
	public AnimationID SpawnEquipmentAnimation
	{
		get => _spawnEquipmentAnimation;
		set
		{
			_spawnEquipmentAnimation = value;
		}
	}

	public override string AnimationSet
	{
		get => base.AnimationSet;
		set
		{
			base.AnimationSet = value;
			// The base animator may now hold a different set, so the spawn animation is rebound to
			// resolve against it.
			_spawnAnimation.Source = base.Animator;
		}
	}

	[AnimationPath()]
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Equipment Animation Set")]
	public virtual string EquipmentAnimationSet
	{
		get => _equipmentAnimationSet;
		set
		{
			_equipmentAnimationSet = value;

			// A non-empty path reuses or creates the equipment animator and reinitialises it with
			// the new set. An empty path drops the animator entirely.
			if (!string.IsNullOrEmpty(_equipmentAnimationSet))
			{
				if (_equipmentAnimator == null)
				{
					_equipmentAnimator = new CalteRia.Graphics.Animations.AnimatedObject2d();
				}
				_equipmentAnimator.AnimationSetPath = _equipmentAnimationSet;
				_equipmentAnimator.Init();
			}
			else
			{
				_equipmentAnimator = null;
			}

			// In the editor, equipment IDs that are still empty are seeded from the body's current
			// and spawn animation IDs. The equipment set then starts with matching names.
			if (ContextManager.Singleton.EditorMode && _equipmentAnimator is not null)
			{
				if (_equipmentAnimation.IsEmpty && !base.CurrentAnimation.IsEmpty)
				{
					_equipmentAnimation = new AnimationID(base.CurrentAnimation.ID);
				}

				if (_spawnEquipmentAnimation.IsEmpty && !_spawnAnimation.IsEmpty)
				{
					_spawnEquipmentAnimation = new AnimationID(_spawnAnimation.ID);
				}
			}

			// Both equipment IDs are rebound on every set change, to null when the animator was
			// dropped.
			_equipmentAnimation.Source = _equipmentAnimator;
			_spawnEquipmentAnimation.Source = _equipmentAnimator;

			if (ContextManager.Singleton.EditorMode && _equipmentAnimator is not null)
			{
				if (_equipmentAnimation.TryGetAnimID(out var outValue))
				{
					_equipmentAnimator.CurrentAnimationID = outValue;
				}
				else
				{
					_equipmentAnimator.Stop();
				}
			}
		}
	}

	/// <summary>
	/// While connected, the host always has authority and every other peer is a simulated proxy.
	/// Both values of LocalPlayersAuthoritative give the same result. Offline, the base role
	/// applies.
	/// </summary>
	public override NetworkRole Role
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (!NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.SimulatedProxy;
					}
					return NetworkRole.Authority;
				}
				else
				{
					if (!NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.SimulatedProxy;
					}
					return NetworkRole.Authority;
				}
			}
			return base.Role;
		}
	}

	/// <summary>
	/// This mirrors Role: a non-host sees the remote side as Authority. ProcessMessage depends on
	/// that to accept ActorSpawned only on non-hosts.
	/// </summary>
	public override NetworkRole RemoteRole
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (!NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.Authority;
					}
					return NetworkRole.SimulatedProxy;
				}
				else
				{
					if (!NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.Authority;
					}
					return NetworkRole.SimulatedProxy;
				}
			}
			return base.RemoteRole;
		}
	}

	public override bool ShouldGameSync => true;
	/// <summary>
	/// A state change made by the authority also forces a network update, so proxies learn about
	/// Idle to Started promptly.
	/// </summary>
	public override bool ShouldUpdateNetwork => base.ShouldUpdateNetwork || (_fsm.HasChanged && HasAuthority);
	public bool CanBlockCameraWhenInactive => false;
	/// <summary>
	/// The spawner holds up completion of its camera wave until it has produced its actor.
	/// </summary>
	public bool IsBlockingWaveCompletion => !_hasSpawned;

	public override void Init()
	{
		base.Init();
		SpawnAnim.Source = base.Animator;

		if (_equipmentAnimator != null)
		{
			_equipmentAnimator.Init();
			CurrentEquipmentAnimation.Source = _equipmentAnimator;
			SpawnEquipmentAnimation.Source = _equipmentAnimator;
		}

		// Counts every spawner in the active scene that shares this SpawneePath and sizes the pool
		// to that count. For example, three spawners of the same actor each ask for a pool of 3.
		// This is skipped in the editor.
		if (!ContextManager.Singleton.EditorMode && !string.IsNullOrEmpty(SpawneePath))
		{
			int count = 0;
			foreach (AnimatedSpawner item in Scene2d.Active.GetGameObjectsOfType<AnimatedSpawner>())
			{
				if (item.SpawneePath == SpawneePath)
				{
					count++;
				}
			}
			GameObjectPoolManager.Singleton.AddPool(SpawneePath, count, true);
		}
		// States are registered after the FSM's Init. Reset later enters Idle by its byte value.
		_fsm.Init();
		AddStates();
	}

	public override void Uninit()
	{
		_fsm.Uninit();

		if (_equipmentAnimator != null)
		{
			_equipmentAnimator.Uninit();
		}

		base.Uninit();
	}

	public override void Reset()
	{
		// Reactivation happens before base.Reset, so a spawner that deactivated itself after
		// spawning can run again.
		Active = StartActive;
		_hasSpawned = false;

		base.Reset();

		if (_equipmentAnimator != null)
		{
			_equipmentAnimator.Reset();
			if (_equipmentAnimation.TryGetAnimID(out var id))
			{
				_equipmentAnimator.CurrentAnimationID = id;
			}
			else
			{
				_equipmentAnimator.Stop();
			}
			// The equipment layer follows the body's flip so both sprites face the same way.
			_equipmentAnimator.HorizontalFlipped = HorizontalFlip;
		}

		_fsm.SetState((byte)States.Idle);
	}

	private void AddStates()
	{
		_fsm.AddState(new FSM.State(StateIdle));
		_fsm.AddState(new FSM.State(StateStarted));
	}

	public override void LoseFocus()
	{
		base.LoseFocus();
		// Losing focus fully rewinds the spawner to Idle with no spawn done.
		Reset();
	}

	public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
	{
		// The field order here is state byte, then spawned flag, then base data. It must match
		// WritePacket exactly.
		var currentState = packetReader.ReadByte();
		if (currentState != _fsm.CurrentState)
		{
			// The FSM changes state only when the value differs, so the current state's
			// constructor is not run again on every packet.
			_fsm.ChangeState(currentState);
		}
		_hasSpawned = packetReader.ReadBoolean();

		return base.ReadPacket(packetReader, forGameSync);
	}

	public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
	{
		packetWriter.Write(_fsm.CurrentState);
		packetWriter.Write(_hasSpawned);

		base.WritePacket(packetWriter, forGameSync);
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		// The FSM ticks after the base object, so StateStarted sees this frame's
		// Animator.Finished.
		_fsm.Tick(deltaTime);

		if (_equipmentAnimator != null && _equipmentAnimator.Visible)
		{
			_equipmentAnimator.Tick(deltaTime);
		}

		// Once the actor is out and the spawn animation has ended, the spawner deactivates itself.
		if (_hasSpawned && Animator.Finished)
		{
			Active = false;
		}
	}

	public override void Render()
	{
		base.Render();
		_fsm.Render();

		// The equipment layer is drawn only while the body is visible too. It takes the body's
		// position and render priority each frame.
		if (_equipmentAnimator != null && Animator.Visible && _equipmentAnimator.Visible)
		{
			_equipmentAnimator.SetPosition(Position);
			_equipmentAnimator.Render(this.GetRenderPriority());
		}
	}

	public override void RenderEditor()
	{
		base.RenderEditor();

		// The editor preview always shows the spawn animation, reassigning it only when it
		// differs.
		if (_spawnAnimation.TryGetAnimID(out var id) && Animator.CurrentAnimationID != id)
		{
			Animator.CurrentAnimationID = id;
		}
	}

	protected override void AddMessageLinks()
	{
		base.AddMessageLinks();
		base.LinkMessage((int)GameNetworkMessageType.ActorSpawned);
	}

	public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
	{
		base.ProcessMessage(sender, messageType, param);

		switch (messageType)
		{
			// Deactivate from a camera block marks the spawner as a wave member. From then on it
			// waits for Activate instead of starting on visibility.
			case (int)CalteRia.Messaging.MessageType.Deactivate:
				_isPartOfCamBlock = true;
				break;
			case (int)CalteRia.Messaging.MessageType.Activate:
				_fsm.ChangeState((byte)States.Started);
				break;

			default:
				// Only non-hosts handle ActorSpawned. They spawn at the host's position with the
				// host's ID so both peers refer to the same actor, then resume the animators
				// paused at the "Spawn" frame.
				if (messageType == (int)GameNetworkMessageType.ActorSpawned && RemoteRole == Engine.NetworkRole.Authority)
				{
					ActorSpawnedExtraInfo activeSpawnInfo = (ActorSpawnedExtraInfo)param;
					Spawn(activeSpawnInfo.Position, activeSpawnInfo.ID);

					Animator.Paused = false;
					if (_equipmentAnimator != null)
					{
						_equipmentAnimator.Paused = false;
					}
				}
				break;
		}
	}

	private void Spawn(Microsoft.Xna.Framework.Vector3 pos, Guid? forceGuid = null)
	{
		// Spawning requires the Started state. On proxies that state must already have arrived by
		// packet before ActorSpawned comes.
		Assert.Throw(_fsm.IsInState((byte)States.Started), Name + " not in right state to spawn.");

		Actor2d? spawnee = (Actor2d?)GameObjectPoolManager.Singleton.SpawnObject(SpawneePath, pos, false, false, true);
		Assert.Throw(spawnee != null, "Wrong spawnee type.");
		if (spawnee != null)
		{
			if (forceGuid != null)
			{
				// Forcing the pooled object's unique ID is what links a proxy's spawned actor to
				// the host's.
				GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(SpawneePath, spawnee, forceGuid.Value);
			}

			spawnee.HorizontalFlipped = SpawnHorizontalFlipped;

			if (spawnee is EnemySpawn)
			{
				EnemySpawn? enemySpawnee = spawnee as EnemySpawn;
				enemySpawnee.Strategy = SpawnStrategy;
				enemySpawnee.JumpToPositionAngleVertical = JumpToPositionAngleVertical;
				enemySpawnee.JumpToPositionAngleHorizontal = JumpToPositionAngleHorizontal;
				// The strategy and jump angles are copied before InitState, so the enemy's initial
				// state is built from them.
				enemySpawnee.InitState();
			}

			if (HasAuthority)
			{
				// Only the authority broadcasts the spawn and adds the actor to the wave. Proxies
				// reach this method from that broadcast.
				SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(spawnee.Id, spawnee.Position, Vector3.Zero, 0), true, true);

				if (AddSpawneeToWave)
				{
					(Scene2d.Active.CurrentCamera as BeatEmUpCamera)?.CameraBlock?.AddToWave(spawnee);
				}
			}
		}

		_hasSpawned = true;
	}

	public override void AnimationMessageReceived(CalteRia.Graphics.Animations.AnimatedObject2d animator, string messageName)
	{
		if (messageName == "Spawn")
		{
			if (HasAuthority)
			{
				if (!_hasSpawned)
				{
					// The spawn point is the object's position plus anchor point 0 of the current
					// animation frame.
					Vector2 anchorPoint = Animator.GetAnchorPoint(0);

					Vector3 spawneePos = Position + ParisMath.To3D(anchorPoint);

					Spawn(spawneePos);
					return;
				}
			}
			else
			{
				// A proxy doesn't spawn by itself. It freezes both animators on this frame until
				// the host's ActorSpawned message resumes them.
				if (!_hasSpawned)
				{
					Animator.Paused = true;
					if (_equipmentAnimator != null)
					{
						_equipmentAnimator.Paused = true;
					}
					return;
				}
			}
		}
		else
		{
			// Only messages other than "Spawn" reach the base handler.
			base.AnimationMessageReceived(animator, messageName);
		}
	}

	public void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Tick:
				// Before a camera block deactivates it (as a wave member), being on screen starts the spawner. After it, only an
				// Activate message does.
				if (!_isPartOfCamBlock && IsVisibleOnScreen)
				{
					_fsm.ChangeState((byte)States.Started);
				}
				break;
			case FSM.StateStep.Constructor:
			case FSM.StateStep.Destructor:
			case FSM.StateStep.Render:
			case FSM.StateStep.PostTick:
				{
					break;
				}
		}
	}

	public void StateStarted(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				if (SpawnAnim.TryGetAnimID(out var outSpawnAnim))
				{
					Animator.CurrentAnimationID = outSpawnAnim;
				}
				if (_equipmentAnimator != null)
				{
					if (_spawnEquipmentAnimation.TryGetAnimID(out var outValue))
					{
						// Equipment already visible and playing this ID is left alone. Otherwise
						// the spawn equipment animation is assigned, or the animator is stopped
						// when the ID doesn't resolve.
						if (!_equipmentAnimator.Visible || _equipmentAnimator.CurrentAnimationID != outValue)
						{
							_equipmentAnimator.CurrentAnimationID = outValue;
						}
					}
					else
					{
						_equipmentAnimator.Stop();
					}
				}
				break;
			case FSM.StateStep.Tick:
				if (Animator.Finished && _hasSpawned)
				{
					Active = false;
				}
				break;
			case FSM.StateStep.Destructor:
			case FSM.StateStep.Render:
			case FSM.StateStep.PostTick:
				{
					break;
				}
		}
	}
}
