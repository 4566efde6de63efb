/*
 * Shakes a menu object sideways around a rounded rest position. Setup must run first, because it
 * stores the owner that Tick and StopShake move and records the owner's starting position.
 * StartShake arms the timer. Each Tick then puts the owner at rest ± amplitude on X and flips the
 * sign every half cycle. When the time runs out, StopShake puts the owner back at rest.
 */
using Microsoft.Xna.Framework;
using Paris.Combat;
using Paris;
using Syriren.Combat;

namespace CalteRia.Menu;

public class ShakableMenuObject : IShakable
{
    public bool IsShaking { get => _timer > 0f; }
    public Vector2 Offset
    {
        get
        {
            return ParisMath.GetRound(OwnerInitialPosition2D + Microsoft.Xna.Framework.Vector2.UnitX * _amplitude * _dir);
        }
    }

    public Vector2 RelativeOffset
    {
        get
        {
            return Microsoft.Xna.Framework.Vector2.UnitX * _amplitude * _dir;
        }
    }

    public Vector2 AbsoluteOffset
    {
        get
        {
            return ParisMath.GetRound(OwnerInitialPosition2D + RelativeOffset);
        }
    }

    public Vector2 OwnerInitialPosition2D { get; set; }
    private float _timer = 0f;
    private float _amplitude = 0f;
    private float _halfCycleLength = 0f;
    private float _halfCycleTimer = 0f;
    private float _dir = 0f;

    private MenuObject _owner = null;

    public void Setup(MenuObject owner)
    {
        _owner = owner;
        OwnerInitialPosition2D = ParisMath.GetRound(_owner.Position2D);
    }

    public void Reset()
    {
        StopShake();
        // With _dir at zero, every offset stays at the rest position until the next StartShake.
        _dir = 0f;
    }

    public void StartShake(float duration, float frequency, float amplitude)
    {
        _timer = duration;
        _amplitude = amplitude;
        // For example, a frequency of 10 gives a half cycle of 0.05 s. A frequency of zero or less
        // gives 0, so the direction flips on every tick.
        _halfCycleLength = frequency > 0f ? 1f / frequency * 0.5f : 0f;
        _halfCycleTimer = 0f;
        _dir = 1f;
    }

    public void Tick(float deltaTime)
    {
        if (IsShaking)
        {
            _timer -= deltaTime;
            if (_timer > 0f)
            {
                // The position is set before any flip, so the first shaking tick always uses
                // +amplitude.
                _owner.Position2D = AbsoluteOffset;

                _halfCycleTimer += deltaTime;
                if (_halfCycleTimer >= _halfCycleLength)
                {
                    _dir = -_dir;
                    // Subtracting keeps the overshoot: with a 0.05 half cycle and 0.06
                    // accumulated, the next half cycle starts at 0.01.
                    _halfCycleTimer -= _halfCycleLength;
                }
            }
            else
            {
                StopShake();
            }
        }
    }

    public void StopShake()
    {
        _timer = 0f;
        _owner.Position2D = OwnerInitialPosition2D;
    }
}
