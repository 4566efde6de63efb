/*
 * Turns a breakable object into a balloon-pump target drawn as two layers: the body, which plays a
 * pump-hit animation, and a separate balloon animator loaded from the same animation set. The
 * balloon sits at the body's anchor point 0 and grows as HP falls. It switches to its death
 * animation when the breakable enters Death. Damage is refused until MiniGameStarted is set, and
 * Reset clears that flag.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.System;
using CalteRia.System.Attributes;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class BalloonMiniGame : Breakable
{
	/// <summary>
	/// The index is appended to the balloon animation names. With 1, the idle name becomes
	/// "Balloonidle01".
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)] [Category("Instance")] [Description("")] public byte BalloonIndex { get; set; } = 1;

	protected AnimationID PUMP_HIT = new AnimationID("Pumphit");
	protected string BALLOON_IDLE = "Balloonidle0";
	protected string BALLOON_DEATH = "Balloondeath0";

	private AnimatedObject2d _balloon = new AnimatedObject2d();

	public bool MiniGameStarted { get; set; }

	public override void Init()
	{
		base.Init();
		// The balloon shares the body's animation set, so Init must run after base.Init has loaded
		// the body animator.
		_balloon.AnimationSetPath = Animator.AnimationSetPath;
		_balloon.Init();
		PUMP_HIT.Source = Animator;
	}

	public override bool Hurt(int damage)
	{
		// Damage given as an integer is ignored until the mini game starts, and the method then
		// reports no hit.
		if (!MiniGameStarted)
		{
			return false;
		}

		return base.Hurt(damage);
	}

	public override void Reset()
	{
		base.Reset();

		_balloon.Reset();
		_balloon.CurrentAnimationName = BALLOON_IDLE + BalloonIndex.ToString();
		// Each reset starts the idle balloon at a random frame between 0 and the last frame index.
		_balloon.CurrentFrameID = ParisMath.GetRandom(0, _balloon.CurrentAnimationFrameCount - 1);

		MiniGameStarted = false;
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		_balloon.Tick(deltaTime);
		Vector2 anchor = Animator.GetAnchorPoint(0);
		// The anchor's Y becomes a negative Z offset with zero Y, which puts the balloon above the
		// anchor in 3D.
		_balloon.SetPosition(Position + new Vector3(anchor.X, 0, -anchor.Y));
	}

	public override void Render()
	{
		base.Render();
		// Scale grows linearly with damage taken. At 25 of 100 HP, the ratio is 0.75 and the scale
		// is 1.75. At 0 HP the scale doubles to 2.
		float ratio = 1 - ((float)_damageTaker.HP / (float)_damageTaker.MaxHP);
		_balloon.Scale = 1 + ((1f * ratio));
		_balloon.Render(this.GetRenderPriority());
	}

	public override void RenderEditor()
	{
		base.RenderEditor();

		Vector2 anchor = Animator.GetAnchorPoint(0);
		_balloon.SetPosition(Position + new Vector3(anchor.X, 0, -anchor.Y));
		string balloonIdle = BALLOON_IDLE + BalloonIndex.ToString();
		if (_balloon.CurrentAnimationName != balloonIdle)
		{
			_balloon.CurrentAnimationName = balloonIdle;
		}
	}

	public override bool Hurt(DamageInfo dmg)
	{
		if (base.Hurt(dmg))
		{
			// The pump-hit animation plays only when the base accepted the hit. StateIdle later
			// returns to idle once it finishes.
			Animator.CurrentAnimationID = PUMP_HIT.GetAnimID();
			return true;
		}
		return false;
	}

	public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
	{
		bool result = base.ReadPacket(packetReader, forGameSync);

		// After a sync into Death, the balloon is hidden and the body jumps to the last frame of
		// the death animation instead of playing it through.
		if (_fsm.IsInState((byte)BreakableState.Death))
		{
			_balloon.Visible = false;
			PlayAnimation(DeathAnimation.ID, false, 1);
			Animator.CurrentFrameID = Animator.CurrentAnimationFrameCount - 1;
		}

		return result;
	}

	protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateIdle(stateStep, deltaTime);
		switch (stateStep)
		{
			case FSM.StateStep.Tick:
				if (Animator.CurrentAnimationID != IdleAnim.GetAnimID() && Animator.Finished)
				{
					Animator.CurrentAnimationID = IdleAnim.GetAnimID();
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

	protected override void StateDeath(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateDeath(stateStep, deltaTime);
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				// The death animation name uses the same index suffix as the idle one.
				_balloon.CurrentAnimationName = BALLOON_DEATH + BalloonIndex.ToString();
				break;
			case FSM.StateStep.Tick:
			case FSM.StateStep.Destructor:
			case FSM.StateStep.Render:
			case FSM.StateStep.PostTick:
				{
					break;
				}
		}
	}
}
