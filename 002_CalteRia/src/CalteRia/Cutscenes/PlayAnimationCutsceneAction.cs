/*
 * Cutscene action that plays one animation on a cast's animator and can replay it a set number of
 * times. Start chooses the animation by AnimationName when that is set, else by the Animation ID,
 * and then replays it or switches to it. Tick counts each finish and replays until Loop is
 * reached, and IsDone combines the cast's state, the animator's Finished flag and that count. When
 * a CutscenePlayer is supplied, SetAnimationSource points the Animation ID at the cast's animator.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays an animation on the cutscene cast's animator
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    /// <seealso cref="CalteRia.Cutscenes.INeedCutscenePlayer" />
    [DisplayName("Play Animation")]
    public class PlayAnimationCutsceneAction : CutsceneAction, INeedCutscenePlayer
    {
        /// <summary>
        /// Number of replays Tick has triggered since the last Start; it is compared with _loop to
        /// decide when looping is over.
        /// </summary>
        private int _loopCounter;
        /// <summary>
        /// Any value of zero or less, including this default, means the animation plays once with
        /// no replays.
        /// </summary>
        private int _loop = -1;

        private AnimationID _animationID = new AnimationID();

        /// <summary>
        /// When non-empty, this name is used instead of the Animation ID to select the animation
        /// and in the display text.
        /// </summary>
        private string _animationName;

        /// <inheritdoc />
        [Browsable(false)]
        [XmlIgnore]
        public CutscenePlayer CutscenePlayer { get; set; }

        /// <summary>
        /// Gets or sets the animation.
        /// </summary>
        /// <value>The animation.</value>
        [Category("Specific")]
        public AnimationID Animation
        {
            get => _animationID;
            set
            {
                _animationID = value;

                SetAnimationSource();

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets the animation name.
        /// </summary>
        /// <value>The animation name.</value>
        [Category("Specific")]
        public string AnimationName
        {
            get => _animationName;
            set
            {
                _animationName = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets how many times to loop the animation.
        /// If the animation is not finished then this is ignored.
        /// </summary>
        /// <value>The loop.</value>
        [Category("Specific")]
        public int Loop
        {
            get => _loop;
            set
            {
                _loop = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Resolves this action's cast through the cutscene player and, if that cast has an
        /// animator, makes it the Animation ID's source; with no player or no animator the source
        /// is left as it was.
        /// </summary>
        void SetAnimationSource()
        {
            AnimatedObject2d animator = null;

            if (animator == null && CutscenePlayer != null)
            {
                animator = GetAnimator(CutscenePlayer.Cutscene.GetCastInstance(Cast));
            }

            if (animator != null)
            {
                Animation.Source = animator;
            }
        }

        /// <inheritdoc />
        public override bool IsDone
        {
            get
            {
                // A game-object cast whose object is gone or inactive counts as done, so the
                // cutscene does not wait on it.
                if (CastInstance is BasicGameObjectCutsceneCast goCast)
                {
                    if (goCast.GameObject == null || !goCast.GameObject.Active)
                        return true;
                }

                if (CastInstance != null && !CastInstance.CanDoCutsceneActions)
                    return true;

                var animator = GetAnimator(CastInstance);

                // With Loop 2, the first play finishes and Tick replays (counter 1), the second
                // finishes and Tick replays (counter 2), and once the third finishes 2 >= 2 makes
                // this true, so the animation plays Loop + 1 times in total.
                var doneLooping = Loop > 0 ? _loopCounter >= _loop : true;

                return animator != null ? animator.Finished && doneLooping : true;
            }
        }

        /// <inheritdoc />
        public override string UIDisplay
        {
            get
            {
                SetAnimationSource();

                var name =
                    $"Play Animation '{(!string.IsNullOrEmpty(_animationName) ? _animationName : Animation.ID)}' on '{CastName}'{(Loop > 0 ? $" {_loop} times" : "")}";

                return name;
            }
        }

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (cast != null && !cast.CanDoCutsceneActions)
            {
                return;
            }

            var animator = GetAnimator(cast);

            if (animator != null)
            {
                // The source is set before GetAnimID is called below, so the ID is resolved
                // against this cast's animator.
                Animation.Source = animator;

                if (animator != null)
                {
                    var animID = !string.IsNullOrEmpty(_animationName) ? animator.GetAnimationByName(_animationName) : Animation.GetAnimID();

                    // Replay is used when the wanted animation is already current, so it restarts
                    // from the beginning.
                    if (animator.CurrentAnimationID == animID)
                    {
                        animator.Replay();
                    }
                    else
                    {
                        animator.CurrentAnimationID = animID;
                    }
                }
            }

            _loopCounter = 0;
        }

        private static AnimatedObject2d GetAnimator(CutsceneCast cast)
        {
            // Returns null for a null cast, for a cast without ICutsceneCastWithAnimator, or when
            // its Animator is null; callers treat null as nothing to play or wait on.
            if (cast is ICutsceneCastWithAnimator animCast)
            {
                if (animCast.Animator != null)
                {
                    return animCast.Animator;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public override void Tick(float deltaTime)
        {
            var ao = GetAnimator(CastInstance);

            if(ao != null && ao.Finished && Loop > 0 && _loopCounter < Loop)
            {
                _loopCounter++;

                ao.Replay();
            }

            base.Tick(deltaTime);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Fields are read in the order Write emits them: ID, name, loop count. The ID is
            // assigned on the existing AnimationID, so the Animation setter and SetAnimationSource
            // do not run here.
            Animation.ID = reader.ReadString();
            AnimationName = reader.ReadString();
            Loop = reader.ReadInt32();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Animation.ID);
            // A null AnimationName is written as empty, because BinaryWriter.Write(string) throws
            // ArgumentNullException on null.
            writer.Write(AnimationName ?? string.Empty);
            writer.Write(Loop);
        }
    }
}
