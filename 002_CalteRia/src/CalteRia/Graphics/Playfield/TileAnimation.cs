/*
 * Tracks playback state for one tile animation, stepping frames by accumulated time against the
 * delay and frame count in its TileAnimationInfo.
 */
namespace CalteRia.Graphics.Playfield;

public class TileAnimation
{
    public TileAnimation(TileAnimationInfo info)
    {
        Info = info;
        Reset();
    }

    public TileAnimationInfo Info { get; }

    public int CurrentFrame { get; private set; }

    public float CurrentDelay { get; private set; }

    public void Reset()
    {
        CurrentDelay = 0;
        CurrentFrame = 0;
    }

    /// <summary>
    /// Carries leftover time forward and wraps to frame 0. For example, with Delay 0.06 and
    /// deltaTime 0.13, it advances two frames and keeps 0.01.
    /// </summary>
    public void Tick(float deltaTime)
    {
        CurrentDelay += deltaTime;
        while (CurrentDelay >= Info.Delay)
        {
            CurrentDelay -= Info.Delay;
            CurrentFrame = (CurrentFrame + 1) % Info.FrameCount;
        }
    }
}
