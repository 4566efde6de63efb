/*
 * Player-count bands as bit flags; All (7) sets all three bits, and None (0) sets none.
 */
using System;
using System.ComponentModel;

namespace Paris.Game.Triggers;

[Flags]
public enum WaveDifficulty
{
    One = 1,
    TwoOrThree = 2,
    FourOrMore = 4,
    [Browsable(false)]
    All = 7,
    [Browsable(false)]
    None = 0,
}
