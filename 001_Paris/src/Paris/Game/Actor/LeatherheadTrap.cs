/*
 * Animates a trap that moves through closed, opening, open and closing. The authority drives it
 * with Open and Close, and Tick turns a finished opening into open and a finished closing into
 * closed. IsOpen is true only in the settled open animation, not while it is opening. The coaster
 * averages these traps' positions for its throw target.
 */
using System.ComponentModel;
using CalteRia;
using CalteRia.Graphics.Animations;

namespace Paris.Game.Actor
{
	public class LeatherheadTrap : CalteRia.GameObject.AnimatedGameObject
	{
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("")]
        public AnimationID OpenAnimation {
			get;
			set;
		} = new AnimationID("Open");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("")]
        public AnimationID OpeningAnimation {
			get;
			set;
		} = new AnimationID("Opening");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("")]
        public AnimationID ClosingAnimation {
			get;
			set;
		} = new AnimationID("Closing");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("")]
        public AnimationID ClosedAnimation {
			get;
			set;
		} = new AnimationID("Closed");

		/// <summary>
		/// Chooses the open or closed animation applied at each Reset.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("")]
        public bool StartOpen {
			get;
			set;
		}

		/// <summary>
		/// Compares only against the open animation, so an opening or closing trap reports false.
		/// </summary>
		public bool IsOpen
        {
			get
			{
				return Animator.CurrentAnimationID == OpenAnimation.GetAnimID();
			}
        }

        public override void Init()
        {
            base.Init();

			OpenAnimation.Source = Animator;
			OpeningAnimation.Source = Animator;
			ClosingAnimation.Source = Animator;
			ClosedAnimation.Source = Animator;
        }

        public override void Reset()
        {
            base.Reset();

			Animator.CurrentAnimationID = StartOpen ? OpenAnimation.GetAnimID() : ClosedAnimation.GetAnimID();
        }

        /// <summary>
        /// Ignored on non-authority peers and while already opening or open; speed applies to the
        /// opening animation only, since Tick then plays the open animation at 1.0.
        /// </summary>
        public void Open(float speed)
        {
			if (!HasAuthority)
            {
				return;
            }

			if ((OpeningAnimation.IsValid && Animator.CurrentAnimationID == OpeningAnimation.GetAnimID()) ||
				(OpenAnimation.IsValid && Animator.CurrentAnimationID == OpenAnimation.GetAnimID()))
            {
				return;
            }

			Animator.CurrentAnimationID = OpeningAnimation.GetAnimID();
			Animator.PlaySpeed = speed;
        }

		/// <summary>
		/// Always closes at speed 1, replacing any speed set by Open; ignored when already closing
		/// or closed.
		/// </summary>
		public void Close()
        {
			if (!HasAuthority)
            {
				return;
			}

			if ((ClosingAnimation.IsValid && Animator.CurrentAnimationID == ClosingAnimation.GetAnimID()) ||
				(ClosedAnimation.IsValid && Animator.CurrentAnimationID == ClosedAnimation.GetAnimID()))
			{
				return;
			}

			Animator.CurrentAnimationID = ClosingAnimation.GetAnimID();
			Animator.PlaySpeed = 1.0f;
		}

        /// <summary>
        /// Acts only when the current animation has finished, moving opening on to open and closing
        /// on to closed.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

			if (Animator.Finished)
            {
				if (OpeningAnimation.IsValid && Animator.CurrentAnimationID == OpeningAnimation.GetAnimID())
				{
					if (OpenAnimation.IsValid && Animator.CurrentAnimationID != OpenAnimation.GetAnimID())
					{
						PlayAnimation(OpenAnimation.ID, false, 1.0f);
					}
					return;
				}

				if (ClosingAnimation.IsValid && Animator.CurrentAnimationID == ClosingAnimation.GetAnimID())
				{
					if (ClosedAnimation.IsValid && Animator.CurrentAnimationID != ClosedAnimation.GetAnimID())
					{
						PlayAnimation(ClosedAnimation.ID, false, 1.0f);
					}

					return;
				}
            }
        }
    }
}
