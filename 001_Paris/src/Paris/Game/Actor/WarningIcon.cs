/*
 * Drives a HUD warning arrow with a single animator, loaded from the warning animation set, and
 * two animation IDs that pick the left or right clip. Init binds both IDs to the animator, so
 * SetEnemyWarningAnimations must be called before Init; IDs created after Init would have no
 * source. PlayLeft and PlayRight restart the chosen clip, and RenderHUD pins the icon to the
 * nearer screen edge.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Data;
using CalteRia.Graphics.Animations;

namespace Paris.Game.Actor;

public class WarningIcon
{
    private AnimatedObject2d _animator = new AnimatedObject2d();

    private AnimationID _animLeft = new AnimationID("Left");

    private AnimationID _animRight = new AnimationID("Right");

    public bool Visible
    {
        get
        {
            return _animator.Visible;
        }
        set
        {
            _animator.Visible = value;
        }
    }

    public bool IsVisibleOnScreen
    {
        set
        {
            _animator.IsVisibleOnScreen = value;
        }
    }

    public bool Finished => _animator.Finished;

    public void SetPosition(Vector2 pos)
    {
        _animator.SetPosition(pos);
    }

    public void SetEnemyWarningAnimations()
    {
        _animLeft = new AnimationID("LeftEnemies");
        _animRight = new AnimationID("RightEnemies");
    }

    public void Init()
    {
        _animator.AnimationSetPath = "2d\\Animations\\HUD\\Warning\\Warning";
        _animator.Init();
        _animLeft.Source = _animator;
        _animRight.Source = _animator;
    }

    /// <summary>
    /// Stopping after the reset keeps the icon still until PlayLeft or PlayRight is called.
    /// </summary>
    public void Reset()
    {
        _animator.Reset();
        _animator.Stop();
    }

    public void Tick(float deltaTime)
    {
        _animator.Tick(deltaTime);
    }

    /// <summary>
    /// The X position snaps to an edge: for a game width of 384, X 100 becomes 0 and X 200 becomes
    /// 384, while Y is kept.
    /// </summary>
    public void RenderHUD(Vector2 screenPosition)
    {
        if (_animator.Visible)
        {
            Vector2 pos = screenPosition;
            float x = EngineSettings.Singleton.GameResolution.X;
            if (pos.X < x / 2f)
            {
                pos.X = 0f;
            }
            else
            {
                pos.X = x;
            }
            _animator.SetPosition(pos);
            _animator.Render();
        }
    }

    /// <summary>
    /// Replay restarts the clip from its beginning, and only then is the play speed applied.
    /// </summary>
    public void PlayLeft(float speed = 1f)
    {
        _animator.CurrentAnimationID = _animLeft.GetAnimID();
        _animator.Replay();
        _animator.PlaySpeed = speed;
    }

    public void PlayRight(float speed = 1f)
    {
        _animator.CurrentAnimationID = _animRight.GetAnimID();
        _animator.Replay();
        _animator.PlaySpeed = speed;
    }
}
