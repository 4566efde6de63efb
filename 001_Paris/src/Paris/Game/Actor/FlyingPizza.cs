/*
 * Runs a pizza pickup that floats without gravity and is raised by FlyHeight when placed in the
 * editor. It heals the collecting player only while that player is alive and below maximum HP. The
 * heal spawns a pooled effect linked to the player and starts a flash. The pickup deactivates once
 * it leaves the screen after having been visible, and its shadow follows the Position setter.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class FlyingPizza : Pickup
{
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Animation")]
	[Description("Opened loop animation.")]
	public AnimationID UnopenedIdleAnim { get; set; } = new AnimationID("Idle");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("Amount of HP to heal; -1 for full HP.")]
	public int HealAmount { get; set; } = -1;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	public float FlyHeight { get; set; } = 100.0f;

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

	private ShadowRenderer _shadow = new ShadowRenderer();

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

	private bool _wasVisibleOnScreen = false;

    public FlyingPizza()
    {
        UseGravity = false;
    }

	public override void Init()
	{
		base.Init();

		UnopenedIdleAnim.Source = Animator;

		_shadow.ShadowSource = Animator;
		_shadow.Init();
	}

	public override void Uninit()
	{
		_shadow.Uninit();
		base.Uninit();
	}

	public override void Reset()
	{
		base.Reset();

		Animator.CurrentAnimationID = UnopenedIdleAnim.GetAnimID();

		_shadow.Reset();
		_shadow.Visible = HasShadow;
			
		_wasVisibleOnScreen = false;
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

	public override void OnPlacedInEditor()
	{
		// Raises the placement on Z by FlyHeight, 100 by default.
		Position = Position.WithZ(Position.Z + FlyHeight);
	}

	public override bool CanPickup(Player player)
	{
		// Players at full HP cannot take it, so the pizza stays for a player who can be healed.
		return player != null && !player.IsDead && player.HP < player.MaxHP;
	}

	protected override void ApplyPickupEffect()
	{
		// CanPickup is checked again at the moment the effect is applied; if the target no longer
		// qualifies, nothing happens.
		if (CanPickup(_targetPlayer))
		{
			// The effect is placed at the player's position, moved 0.1 in Y and raised on Z by
			// half the current frame height. Linking it to the player makes it follow them.
			GameObject2d healEffect = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HealFXPath, _targetPlayer.Position + Vector3.UnitY * 0.1f + ((_targetPlayer.Animator.GetCurrentFrameRect(false).Height / 2) * Vector3.UnitZ), false, false);
			healEffect.Link = _targetPlayer;
			_targetPlayer.StartReviveFlashFX();
			// HealAmount is passed through unchanged; its property description gives -1 as full
			// HP.
			_targetPlayer.Heal(HealAmount);
		}
	}

	protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateIdle(stateStep, deltaTime);

		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				Animator.CurrentAnimationID = UnopenedIdleAnim.GetAnimID();
				break;
			case FSM.StateStep.Tick:
				// Deactivates only after the pizza has been on screen and then leaves it; one
				// placed off screen stays active until first seen.
				if (_wasVisibleOnScreen == true && IsVisibleOnScreen == false)
				{
					Active = false;
					return;
				}

				_wasVisibleOnScreen = IsVisibleOnScreen;
				break;
		}
	}
}
