/*
 * Playfield tile properties as bit flags, so one tile can carry several of them.
 */
using System;

namespace CalteRia.Physic;

[Flags]
public enum PlayfieldFlag
{
	PLAYER        = 0b00000000000001,
	AI            = 0b00000000000010,
	BULLET_KILL   = 0b00000000000100,
	FALLTHRU      = 0b00000000001000,
	MODIFY_SPEED  = 0b00000000010000,
	HALF_TILE     = 0b00000000100000,
	QUICKSAND     = 0b00000001000000,
	WALL          = 0b00000010000000,
	FLOOR         = 0b00000100000000,
	PIT           = 0b00001000000000,
	DIAGONAL_TL_BR = 0b01000000000000, // Diagonal from top-left to bottom-right
	DIAGONAL_TR_BL = 0b10000000000000, // Diagonal from top-right to bottom-left
	// Masks
	PHYSICALS     = 0b00000010000011,
	ALL           = 0xFFFF,
	NONE          = 0,
}
