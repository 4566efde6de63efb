using System.ComponentModel;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Sets the pause flag on the cast's animator. Casts without an animator are left untouched.
    /// </summary>
    [DisplayName("Pause Animation")]
    public class PauseAnimationCutsceneAction : CutsceneAction
    {
        public override string UIDisplay => "Pause animation on '" + this.CastName + "'";

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            if (this.CastInstance is ICutsceneCastWithAnimator ca)
                if (ca.Animator != null)
                    ca.Animator.Paused = true;
        }
    }
}
