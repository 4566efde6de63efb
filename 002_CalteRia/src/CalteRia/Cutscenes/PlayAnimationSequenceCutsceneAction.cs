/*
 * Cutscene action that plays a list of animations one after another on a cast's animator, given by
 * index as a comma-separated string. Start parses the string into _animations and switches to the
 * first entry. Each Tick that finds the animator finished advances _animIndex and switches to the
 * next entry, and IsDone is true once the last animation has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CalteRia.Graphics;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays a sequence of animations on the cutscene cast's animator.
    /// Animations are referred to by their index on the animator
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Play Animation Sequence")]
    public class PlayAnimationSequenceCutsceneAction : CutsceneAction
    {
        private string _animationsString;

        /// <summary>
        /// Position in _animations of the animation now playing; it reaches _animations.Count after
        /// the last one finishes.
        /// </summary>
        private int _animIndex;
        private readonly List<int> _animations = new List<int>();

        /// <summary>
        /// Gets or sets the animations.
        /// </summary>
        /// <value>The animations.</value>
        [Category("Specific")]
        [Description("List of Animation indices seperated by comma(,)")]
        public string Animations
        {
            get => _animationsString;
            set
            {
                _animationsString = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override bool IsDone
        {
            get
            {
                if (CastInstance is ICutsceneCastWithAnimator withAnimCast)
                {
                    if (withAnimCast.Animator != null)
                    {
                        // With "2,0,3" the action is done only when _animIndex has moved past the
                        // last entry and animation 3 has finished; a cast without an animator is
                        // done straight away.
                        return withAnimCast.Animator.Finished && !(_animIndex < _animations.Count);
                    }
                }

                return true;
            }
        }

        /// <inheritdoc />
        public override string UIDisplay => $"Play Animation Sequence ({Animations}) on '{CastName}'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            _animations.Clear();

            // Every entry must parse as an integer, otherwise Convert.ToInt32 throws and Start
            // does not complete; for example "2,0,3" gives the list 2, 0, 3.
            _animations.AddRange(Animations.Split(',').Select(x => Convert.ToInt32(x)));

            if (cast is ICutsceneCastWithAnimator withAnimCast)
            {
                if (withAnimCast.Animator != null)
                {
                    if (_animations.Count > 0)
                    {
                        _animIndex = 0;

                        withAnimCast.Animator.CurrentAnimationID = _animations[0];
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void Tick(float deltaTime)
        {
            if (CastInstance is ICutsceneCastWithAnimator withAnimCast)
            {
                if (withAnimCast.Animator != null && withAnimCast.Animator.Finished && _animIndex < _animations.Count)
                {
                    _animIndex++;

                    // The index can step one past the end; no animation is set then, and the Count
                    // check above stops any further step.
                    if (_animIndex < _animations.Count)
                    {
                        withAnimCast.Animator.CurrentAnimationID = _animations[_animIndex];
                    }
                }
            }

            base.Tick(deltaTime);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Only the source string is stored; the index list is rebuilt from it at each Start.
            Animations = reader.ReadString();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Animations);
        }
    }
}
