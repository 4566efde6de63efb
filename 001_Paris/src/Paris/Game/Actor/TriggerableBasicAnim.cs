/*
 * An animated object that plays a configured animation when CameraTriggerWaveStart arrives. When
 * that animation finishes, it switches back to its CurrentAnimation unless StayTriggered is set.
 */
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.System.Attributes;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	[DirectInstance]
	public class TriggerableBasicAnim : BasicAnimatedGameObject
	{
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Animation to trigger")]
		public AnimationID TriggerAnimation { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Do not go back to idle when animation is done")]
		public bool StayTriggered { get; set; }

		public override void Init()
		{
			base.Init();
			// Binds TriggerAnimation to this object's Animator, so GetAnimID resolves against it
			// in ProcessMessage and Tick.
			TriggerAnimation.Source = Animator;
		}

		public override void ProcessMessage(ParisObject sender, int messageType, CalteRia.Messaging.MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			switch ((GameMessageType)messageType)
			{
				case GameMessageType.CameraTriggerWaveStart:
					Animator.CurrentAnimationID = TriggerAnimation.GetAnimID();
					break;
			}
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			// Checked every tick: once the triggered animation has finished, the animator switches
			// back to CurrentAnimation's id; with StayTriggered the finished animation is left in
			// place.
			if (!StayTriggered && Animator.CurrentAnimationID == TriggerAnimation.GetAnimID() && Animator.Finished)
				Animator.CurrentAnimationID = CurrentAnimation.GetAnimID();
		}
	}
}
