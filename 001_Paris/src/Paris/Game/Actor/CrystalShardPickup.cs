/*
 * Drives a crystal shard in survival play. On entering idle it is launched upward under normal or
 * low gravity, bounces with shrinking speed up to BounceCountMax times, then settles under weak
 * gravity. It is deactivated once it leaves the screen after having been seen. Reset picks the
 * palette and the shard reward from survival data, and collecting it adds the reward to the
 * survival crystal count when this instance has authority. A pooled pickup effect is spawned on
 * collection either way.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class CrystalShardPickup : Pickup 
{
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("")]
	public float InitialUpwardSpeed { get; set; } = 250.0f;
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	public float BounceCountMax { get; set; } = 2.0f;
    
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	public SoundID SpawnSound { get; set; } = new SoundID("");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	[ActorPath("FX", typeof(FX))]
	public string PickupFXPath { get; set; } = @"FX\CrystalShardPickupFX";

	private bool _hasShadow = true;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	public bool HasShadow
	{
		get => _hasShadow;
		set
		{
			 _hasShadow = value;
			 _shadow.Visible = value;
		} 
	}

	private int Reward { get; set; } = 1;

	private ShadowRenderer _shadow = new ShadowRenderer();
	
	private bool _wasVisibleOnScreen = false;

	private int _bounceCount = 0;

	public CrystalShardPickup()
	{
		// Gravity is enabled so the body displacement set up in the idle state moves the shard
		// vertically; flashing during idle is turned off.
		UseGravity = true;
		CanFlashDuringIdle = false;
		FlashPalette = 7;
	}

	public override Vector3 Position 
	{
		get => base.Position;
		set {
			base.Position = value;
			_shadow.ObjectPosition = value;
			if (BodyComponent == null)
			{
				_shadow.FloorHeight = 0.0f;
			}
			else
			{
				_shadow.FloorHeight = BodyComponent.Enabled ? BodyComponent.FloorHeight : Scene2d.Active.Playfield.GetHeightAtPos(value.ToVector2(), true).Height;
			}
		} 
	}

    public override void Init()
	{
		base.Init();

		_shadow.ShadowSource = Animator;
		_shadow.Init();

		if (!ContextManager.Singleton.EditorMode)
		{
			// Outside the editor a pool of 20 pickup effects is registered, since the effect is
			// spawned both on launch and on collection.
			GameObjectPoolManager.Singleton.AddPool(PickupFXPath, 20, true);
		}
	}

	public override void Uninit()
	{
		_shadow.Uninit();
		base.Uninit();
	}

	public override void Reset()
	{
		base.Reset();

		if (BodyComponent != null)
		{
			// Adds the PICKUP flag to the body's existing collision mask instead of replacing it.
			BodyComponent.CollisionMask |= CollisionFlag.PICKUP;
		}
		
		_shadow.Reset();
		_shadow.Visible = HasShadow;
		
		if (!GameContextManager.Singleton.EditorMode)
		{
			if (GameInfo.Singleton.SurvivalInfo != null)
			{
				Animator.CurrentAnimationTextureID = GameInfo.Singleton.SurvivalInfo.GetCurrentDimensionCrystalPalette();
			}
			
			if (GameInfo.Singleton.SurvivalInfo != null && GameSettings.Singleton.SurvivalCrystalShardDropAmount.Count > 0)
			{
				// Survival level 1 maps to the first entry of the drop table. The index is
				// clamped, so level 0 or below uses the first entry and levels past the table's
				// end use the last. Without survival info, or with an empty table, the reward
				// keeps its current value (1 by default).
				int crystalDropLevelId = GameInfo.Singleton.SurvivalInfo.Level - 1;
				crystalDropLevelId = ParisMath.Clamp(crystalDropLevelId, 0, GameSettings.Singleton.SurvivalCrystalShardDropAmount.Count - 1);
				Reward = GameSettings.Singleton.SurvivalCrystalShardDropAmount[crystalDropLevelId];
			}
		}
		
		PlayAnimation("ShardPickup", false, 1.0f);
		
		// Cleared so the off-screen check and the bounce count start fresh after every reset.
		_wasVisibleOnScreen = false;
		_bounceCount = 0;
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		_shadow.Tick(deltaTime);
	}

	public override void RenderShadow()
	{
		if (IsVisibleOnScreen == true && ShouldRenderAnimator == true)
		{
			float renderFlatPriority = GetRenderFlatPriority();
			_shadow.Render(renderFlatPriority);
		}
		
		base.RenderShadow();
	}

	/// <summary>
	/// Leaving the scene despawns the shard instead of only deactivating it.
	/// </summary>
	public override void OnMovedOutsideScene()
	{
		Despawn();
	}

	public override bool CanPickup(Player player)
	{
		return player != null && !player.IsDead;
	}

	protected override void ApplyPickupEffect()
	{
		// The crystal count changes only in survival mode, on the instance with authority, for a
		// living target player or an anonymous pickup. The effect below is spawned in every case.
		if (GameInfo.Singleton.GameMode == GameMode.Survival && HasAuthority)
		{
			if (CanPickup(_targetPlayer) || IsAnynymousPickup)
			{
				GameInfo.Singleton.SurvivalInfo.AddCrystalShards(Reward);
			}
		}
		GameObjectPoolManager.Singleton.SpawnObject(PickupFXPath, Position + AnimationOffset, false, false);
	}

	protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateIdle(stateStep, deltaTime);

		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				// Both launch gravity values switch to the survival low-gravity settings when low
				// gravity is on.
				float gravityAcceleration = GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityAcceleration: GameSettings.Singleton.GravityAcceleration;
				float maxGravitySpeed = GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityMaxSpeed : GameSettings.Singleton.GravityMaxSpeed;

				// Speed, max speed and acceleration act along Z only, with InitialUpwardSpeed as
				// the upward launch speed.
				BodyComponent.Displacement.Speed = Vector3.UnitZ * InitialUpwardSpeed;
				BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * maxGravitySpeed;
				BodyComponent.Displacement.Acceleration = Vector3.UnitZ * gravityAcceleration;

				GameObjectPoolManager.Singleton.SpawnObject(PickupFXPath, Position, false, false);

				AudioManager.Singleton.PlaySound(SpawnSound);
				
				// Draws the sprite 8 units up in Y. The offset is set again on every idle and
				// collected tick.
				AnimationOffset = Vector3.UnitY * -8.0f;
				break;
			case FSM.StateStep.Tick:
				// Deactivates only after the shard has been on screen at least once and then
				// leaves it, so a shard spawned off screen is not removed at once.
				if (_wasVisibleOnScreen == true && IsVisibleOnScreen == false)
				{
					Active = false;
					return;
				}
				
				if (BodyComponent.HasCollidedWithPlayfieldOnZ == true)
				{
					// With the defaults (speed 250, max 2), the first floor hit relaunches at 125
					// and the second at about 83.3. The third uses 5% acceleration and 1% max
					// speed of normal gravity, not the low-gravity values, with an upward speed of
					// 250 / 3 * 0.2, about 16.7.
					if (_bounceCount < BounceCountMax)
					{
						++_bounceCount;
						BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(InitialUpwardSpeed * (1.0f / (_bounceCount + 1)));
					}
					else
					{
						BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration * 0.05f;
						BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed * 0.01f;
						BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(InitialUpwardSpeed * (1.0f / (_bounceCount + 1)) * 0.2f);
					}
				}

				_wasVisibleOnScreen = IsVisibleOnScreen;
				AnimationOffset = Vector3.UnitY * -8.0f;
				break;
		}
	}


	protected override void StateCollected(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateCollected(stateStep, deltaTime);

		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				AnimationOffset = Vector3.UnitY * -8.0f;
				break;
			case FSM.StateStep.Tick:
				AnimationOffset = Vector3.UnitY * -8.0f;
				break;
		}
	}
}
