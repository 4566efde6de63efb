/*
 * Adds a ground shadow to an animated object. The shadow is drawn from the object's animator and
 * kept at the object's position. Each post-tick finds the floor under it, either from a fixed
 * override or by querying collisions inside ShadowDetectionZone. Ticking, floor updates and
 * drawing all stop while ShadowEnabled is false.
 */
using System.ComponentModel;

namespace Paris.Game.Actor;

using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.System.Attributes;
using global::Paris.Game.Effects;

[DirectInstance()]
public class BasicShadowAnimatedGameObject : BasicAnimatedGameObject
{
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Shadow detection used to query the collisions.")]
	public Rectangle ShadowDetectionZone { get; set; } = new Rectangle(-8, -8, 16, 16);

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Shadow visible?")]
	public bool ShadowEnabled { get; set; } = true;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Shadow height override; if not set, uses ShadowDetectionZone + queries the collisions. -1 means no override.")]
	public float ShadowFloorHeightOverride { get; set; } = -1;

	protected ShadowRenderer _shadow = new ShadowRenderer();

	public BasicShadowAnimatedGameObject()
		: base()
	{
	}

	public ShadowRenderer Shadow => _shadow;

	public override Vector3 Position
	{
		get => base.Position;
		set
		{
			base.Position = value;
			// The shadow copies every position change, so it never trails the object.
			_shadow.ObjectPosition = value;
		}
	}

	public override void Init()
	{
		base.Init();
		// The shadow reads its shape from the animator, which exists only after base.Init.
		_shadow.ShadowSource = Animator;
		_shadow.Init();
	}

	public override void Uninit()
	{
		base.Uninit();
		_shadow.Uninit();
	}

	public override void Reset()
	{
		base.Reset();
		_shadow.Reset();
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		if (ShadowEnabled)
		{
			_shadow.Tick(deltaTime);
		}
	}

	public override void PostTick(float deltaTime)
	{
		base.PostTick(deltaTime);
		if (ShadowEnabled)
		{
			// This runs in PostTick, after movement, so the floor query uses the object's final
			// position for the frame.
			_shadow.FloorHeight = ShadowFloorHeightOverride > -1 ? ShadowFloorHeightOverride : RigidBody.FindFloorHeight3D(ShadowDetectionZone, Position2D).Height;
		}
	}

	public override void RenderShadow()
	{
		// A hidden animator casts no shadow even when shadows are enabled.
		if (ShadowEnabled && Animator.Visible)
		{
			_shadow.Render(this.GetRenderFlatPriority());
		}

		base.RenderShadow();
	}
}
