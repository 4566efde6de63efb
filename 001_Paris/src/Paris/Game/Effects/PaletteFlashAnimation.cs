using System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// Represents an animation played using a <see cref="PaletteFlashFX"/>.
/// </summary>
public class PaletteFlashAnimation
{
    /// <summary>
    /// The delay (in seconds) between each set of palettes rendered.
    /// </summary>
    public float Delay { get; }

    /// <summary>
    /// The sets of palettes to render.
    /// </summary>
    public Color[][] Palettes { get; }

    /// <summary>
    /// Each palette set is shown for Delay seconds, and an empty set shows no flash for that step.
    /// HURT has 9 steps of 0.0167 s, about 0.15 s in total, alternating flash and no flash.
    /// </summary>
    public PaletteFlashAnimation(float delay, Color[][] palettes)
    {
        Delay = delay;
        // The array is stored as given, so later changes to it affect playback.
        Palettes = palettes;
    }

    /// <summary>
    /// The hurt animation.
    /// </summary>
    public static readonly PaletteFlashAnimation HURT =
        new(0.0167f, new Color[][] {
            new Color[] { new Color(143, 007, 000), new Color(223, 023, 000), new Color(255, 111, 079), new Color(255, 199, 207) },
            Array.Empty<Color>(),
            new Color[] { new Color(143, 007, 000), new Color(223, 023, 000), new Color(255, 111, 079), new Color(255, 199, 207) },
            Array.Empty<Color>(),
            new Color[] { new Color(143, 007, 000), new Color(223, 023, 000), new Color(255, 111, 079), new Color(255, 199, 207) },
            Array.Empty<Color>(),
            new Color[] { new Color(143, 007, 000), new Color(223, 023, 000), new Color(255, 111, 079), new Color(255, 199, 207) },
            Array.Empty<Color>(),
            new Color[] { new Color(143, 007, 000), new Color(223, 023, 000), new Color(255, 111, 079), new Color(255, 199, 207) },
        });
}
