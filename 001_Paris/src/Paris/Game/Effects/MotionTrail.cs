using System;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using Paris.System.Utilities;

namespace Paris.Game.Effects;

/// <summary>
/// Represents a list of copies of an animated object's animations that gradually fade as they fall
/// behind the target in an effect similar to a motion blur.
/// </summary>
public class MotionTrail
{
    /// <summary>
    /// Used by Render whenever Filter is null.
    /// </summary>
    private static AlphaMotionTrailFilter DEFAULT_FILTER = new AlphaMotionTrailFilter();

    /// <summary>
    /// The items in this motion trail.
    /// </summary>
    public CircularList<MotionTrailItem> Items { get; }

    /// <summary>
    /// The interval that duplicate animations will be put in the list.
    /// </summary>
    public float Interval { get; set; }

    /// <summary>
    /// The filter to use to control how the list is rendered.
    /// </summary>
    public IMotionTrailFilter Filter { get; set; }

    /// <summary>
    /// The target animator being copied.
    /// </summary>
    public AnimatedObject2d Target { get; set; }

    /// <summary>
    /// Whether this list is following the position of the target.
    /// </summary>
    public bool Following { get; set; }

    private float _intervalTimer;
    private int _interpolationLevel;
    private bool _renderAllInterpolated;

    /// <summary>
    /// Holds trailSize samples with interpolationLevel copies each. For example, 5 and 3 give room
    /// for 15 items.
    /// </summary>
    public MotionTrail(int trailSize, float interval, int interpolationLevel, bool renderAllInterpolation = false,
        IMotionTrailFilter filter = null)
    {
        // Values below 1 are raised to 1, so capacity is never zero and each sample adds at least
        // one item.
        interpolationLevel = Math.Max(1, interpolationLevel);
        Items = new CircularList<MotionTrailItem>(trailSize * interpolationLevel);
        Interval = interval;
        _interpolationLevel = interpolationLevel;
        _renderAllInterpolated = renderAllInterpolation;
        Filter = filter;
    }

    /// <summary>
    /// Resets this trail and its timers.
    /// </summary>
    public void Reset()
    {
        _intervalTimer = 0f;
        Following = false;
        Items.Clear();
    }

    /// <summary>
    /// Ticks the values of this motion trail.
    /// </summary>
    /// <param name="deltaTime">The elapsed time, in seconds.</param>
    public void Tick(float deltaTime)
    {
        // A sample is taken on the tick the timer reaches zero. Countdown happens only on the
        // other ticks, and any overshoot below zero is discarded.
        if (_intervalTimer <= 0f)
        {
            _intervalTimer = Interval;

            // When not following, a default item with Visible false is still added. Render skips
            // it, but it keeps the sample spacing in the list.
            MotionTrailItem curr = default;
            if (Following && Target is not null)
            {
                curr = new()
                {
                    Visible = Target.Visible,
                    Position2D = Target.Position2D,
                    AnimationID = Target.CurrentAnimationID,
                    FrameID = Target.CurrentFrameID,
                    HorizontalFlipped = Target.HorizontalFlipped,
                    Rotation = Target.Rotation
                };
            }
            // On an empty list the previous sample is the current one, so every copy lands on the
            // same position.
            MotionTrailItem prev = Items.Count > 0 ? Items.Back : curr;

            // Interpolation happens only between two visible samples. An invisible default item
            // would otherwise drag copies toward its zero position.
            if (prev.Visible && curr.Visible && _interpolationLevel > 1)
            {
                // Add one item per interpolation level, moving from the previous position to the current one
                for (var repeat = 0; repeat < _interpolationLevel; repeat++)
                {
                    // The coefficient runs from 1/L up to 1, so the last copy sits exactly on the
                    // current position. L = 4 gives 0.25, 0.5, 0.75 and 1.
                    var coeff = (repeat + 1) / (float)_interpolationLevel;
                    var item = curr;
                    item.Position2D = ParisMath.Lerp(prev.Position2D, curr.Position2D, coeff);
                    Items.Add(item);
                }
            }
            else
            {
                // Copy the current item multiple times, once per interpolation level
                for (var repeat = 0; repeat < _interpolationLevel; repeat++)
                {
                    Items.Add(curr);
                }
            }
        }
        else
        {
            _intervalTimer -= deltaTime;
        }
    }

    /// <summary>
    /// Renders the images associated with this motion trail.
    /// </summary>
    public void Render(float priority)
    {
        if (Target is not null)
        {
            var renderer = Renderer.Singleton;
            var filter = Filter ?? DEFAULT_FILTER;

            var index = 0;
            var interpOffset = 0;
            if (_interpolationLevel > 1 && !_renderAllInterpolated)
            {
                // This picks which copy within each sample is drawn as the timer runs down, so the
                // trail slides between samples. With Interval 0.1, timer 0.05 and L 4: (1 - 0.5) *
                // 4 = 2. The result is clamped to 1..L-1.
                interpOffset = (int)ParisMath.Clamp((1f - ParisMath.Clamp(_intervalTimer, 0f, Interval) / Interval)
                    * _interpolationLevel, 1f, _interpolationLevel - 1);
            }
            // A step of L draws one copy per sample, while a step of 1 draws every copy.
            var interpStep = _renderAllInterpolated ? 1 : _interpolationLevel;

            // Visible items are counted first so filters get the total for their gradients. This
            // loop must use the same offset and step as the drawing loop.
            var visibleCount = 0;
            for (var i = interpOffset; i < Items.Count; i += interpStep)
            {
                if (Items[i].Visible)
                {
                    visibleCount++;
                }
            }

            // PushCurrentState gives the first Pop something to remove. Each copy then replaces
            // the previous copy's shader state, and the last one is popped after the loop.
            var pushedState = false;
            for (var i = interpOffset; i < Items.Count; i += interpStep)
            {
                var image = Items[i];
                if (image.Visible)
                {
                    // Copies with negative IDs are not drawn but still advance index, matching
                    // visibleCount.
                    if (image.AnimationID >= 0 && image.FrameID >= 0)
                    {
                        // Target.Render is given no rotation, so the target's own rotation is
                        // swapped for the copy's and restored afterwards.
                        var ogRotation = Target.Rotation;
                        Target.Rotation = image.Rotation;

                        if (filter.Shader is not null)
                        {
                            if (!pushedState)
                            {
                                renderer.PushCurrentState(true);
                                pushedState = true;
                            }

                            renderer.Pop();
                            filter.UpdateShader(renderer, this, image, index, visibleCount);
                            renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, true,
                                filter.Shader, filter.ShaderData);
                        }

                        // The palette flag is turned off for each trail copy and back on after it.
                        Target.AnimationData.IsShaderPaletteEnabled = false;
                        Target.Render(image.Position2D, priority, image.AnimationID, image.FrameID,
                            Target.CurrentAnimationTextureID, image.HorizontalFlipped, false, filter.GetColor(this, index, visibleCount));
                        Target.Rotation = ogRotation;
                        Target.AnimationData.IsShaderPaletteEnabled = true;
                    }

                    index++;
                }
            }

            if (pushedState)
            {
                renderer.Pop();
            }
        }
    }
}
