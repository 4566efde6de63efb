/*
 * Moves a fire link particle in a straight line from its position to a target over three seconds,
 * playing one of several animation variants picked at random on Reset. Its animations run start,
 * then loop, then end. The end animation begins when half a second of movement remains or when
 * Deactivate is called, and once it finishes the particle sets itself inactive. Throw must follow
 * Reset, because Reset pins start and end to the current position and zeroes the timer.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;

namespace Paris.Game.Actor
{
    public class SuperShredderFireLinkParticle : AnimatedGameObject
    {
        const float MOVEMENT_DURATION = 3.0f;
        const string ANIM_PREFIX = "Firelinkparticle";

        private Vector3 _start;
        private Vector3 _end;
        private float _timer;
        private int _variantIndex;

        private string _startAnimName;
        private string _loopAnimName;
        private string _endAnimName;

        public int CloneIndex { get; set; } = -1;

        public override void Init()
        {
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();

            // With start and end both at the spawn position, the particle stays still until Throw
            // sets a target.
            _start = Position;
            _end = Position;
            _timer = 0;
            CloneIndex = -1;

            _variantIndex = ParisMath.GetRandom(1, 3);
            // All three names share one variant number, so the start, loop and end animations come
            // from the same set.
            _startAnimName = ANIM_PREFIX + _variantIndex.ToString() + "Start";
            _loopAnimName = ANIM_PREFIX + _variantIndex.ToString();
            _endAnimName = ANIM_PREFIX + _variantIndex.ToString() + "End";
            PlayAnimation(_startAnimName, false, 1.0f);
        }

        public void Throw(Vector3 target)
        {
            _start = Position;
            _end = target;
        }

        public void Deactivate()
        {
            // The check keeps a repeated call from restarting the end animation, and start and end
            // are pinned to the current position so the particle stops moving.
            if (Animator.CurrentAnimationName != _endAnimName)
            {
                _start = Position;
                _end = Position;
                Animator.CurrentAnimationName = _endAnimName;
            }
        }

        public override void Render()
        {
            base.Render();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (Animator.Finished)
            {
                if (Animator.CurrentAnimationName == _endAnimName)
                {
                    Active = false;
                }
                else if (Animator.CurrentAnimationName == _startAnimName)
                {
                    PlayAnimation(_loopAnimName, false, 1.0f);
                }
            }
            else
            {
                float endDuration = Animator.GetAnimationDuration(Animator.GetAnimationByName(_endAnimName));
                // Switches to the end animation once 0.5 seconds or less of the 3-second move
                // remain, for example from a timer of 2.5 onward.
                if (Animator.CurrentAnimationName != _endAnimName && (MOVEMENT_DURATION - _timer) <= 0.5)
                {
                    PlayAnimation(_endAnimName, false, 1.0f);
                }
            }

            _timer += deltaTime;
            // The interpolation factor is clamped to 0..1: at a timer of 1.5 the particle is
            // halfway, and after 3 seconds it stays at the end.
            Position = ParisMath.Lerp(_start, _end, ParisMath.Clamp(_timer / MOVEMENT_DURATION, 0, 1));
        }
    }
}
