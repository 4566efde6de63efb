/*
 * Attack result kinds, numbered from 2 so 0 and 1 have no name, and combat ring slot bit flags
 * that may combine, with None as 0.
 */
using System;

namespace Paris.Game.Combat;

public enum AttackResultTypeEx
{
    Knockdown = 2,
    Juggle = 3,
    Armored = 4,
    Blocked = 5,
    FallInHole = 6,
    Dizzy = 7,
    Slipped = 8,
    PokeTriggered = 9,
    PokeHurt = 10,
    Frozen = 11,
    Burnt = 12,
    Electrocuted = 13,
    Squished = 14,
    ParadoxCrystalFrozen = 15,
    Custom = 16,
}

[Flags]
public enum CombatRingSlotType
{
    None = 0,
    Attack = 1,
    Grab = 2,
    Wait = 4,
    Crowd = 8,
}
