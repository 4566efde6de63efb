/*
 * Places enemies around a player in seven slots (two attack, one grab, four wait) and limits how
 * many can attack at once with a pool of tokens. Every slot computes its world position from the
 * owner's ground position, and IsBlockedFor rejects positions outside CombatBounds, over
 * unwalkable floor or at the wrong height. TryAcquireBestSlot scans the slots in array order and
 * takes the one with the best priority, then the shortest distance, and may displace an occupant
 * that has no token. RequestToken and ReleaseToken share the holder list and the cooldown timers
 * that Tick counts down. Tick also refreshes CombatBounds from the camera, which the slot checks
 * and GetBuzzPosition both read.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;

using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.System;
using CalteRia.Graphics;
using Paris.System.Utilities;

using Range = CalteRia.Types.Range;

namespace Paris.Game.Combat;

/// <summary>
/// One position around the ring's owner. A null Occupant means the slot is free. A lower Priority
/// number is preferred by TryAcquireBestSlot, and ID tells apart slots of the same type for
/// GetSlot.
/// </summary>
public abstract class CombatRingSlot
{
	public CombatRing Ring { get; private set; }
	public Enemy Occupant { get; set; }
	public int Priority { get; private set; }
	public byte ID { get; private set; }
	public bool IsFree => Occupant == null;
	public abstract CombatRingSlotType Type { get; }

	public CombatRingSlot(CombatRing ring, int priority, byte id)
	{
		Ring = ring;
		Priority = priority;
		ID = id;
	}

	public void Reset()
	{
		Occupant = null;
	}

	public abstract Vector3 GetPosition(Enemy observer, float reach);
	public abstract Vector3 GetPosition(Enemy observer, Range reach);
	/// <summary>
	/// Uses the range overload when the observer has a minimum reach, so the band runs from
	/// AttackReachXMin to CurrentAttackReachX. Otherwise it uses the single current reach.
	/// </summary>
	public Vector3 GetPosition(Enemy observer)
	{
		if (observer.AttackReachXMin != null)
		{
			return GetPosition(observer, new Range(observer.AttackReachXMin.Value, observer.CurrentAttackReachX));
		}

		return GetPosition(observer, observer.CurrentAttackReachX);
	}

	public abstract Vector3 GetDebugPosition();

	/// <summary>
	/// Returns true when the slot position is unusable for the observer. A null observer (from
	/// RenderDebug on free slots) uses the debug position, the active scene and the plain playfield
	/// height. The checks run in order and stop at the first that decides.
	/// </summary>
	public bool IsBlockedFor(Enemy observer)
	{
		Vector3 pos = observer == null ? GetDebugPosition() : GetPosition(observer);
		Player owner = Ring.Owner;

		// Ignore positions that are not inside camera bounds
		if (!Ring.IsPositionInsideCameraBounds(observer, pos.To2D()))
		{
			return true;
		}

		// Do not allow the enemy to go where the player is not reachable to
		Scene2d scene = observer == null ? Scene2d.Active : observer.Scene;

		if (scene == null)
		{
			return true;
		}

		// Check if position is in allowed zone
		if (observer != null && observer.IgnorePathFindingHeight)
		{
			// Returning here skips the floor, height, counter-threat and how-to-play checks below,
			// not only the height check.
			return false;
		}

		HeightmapInfo floorInfo = HeightmapInfo.Empty;

		if (observer == null)
		{
			floorInfo = scene.Playfield.GetHeightAtPos(pos.ToVector2());
		}
		else
		{
			// With an observer, the floor is looked up with its collision box rather than a single
			// point.
			floorInfo = RigidBody.FindFloorHeight3D(observer.CollisionBox, pos.ToVector2());
		}

		// When the scene allows spawning over pits, pit cells count as walkable too.
		PlayfieldFlag targetFlags = scene.AllowSpawningOverPits ? PlayfieldFlag.PIT | PlayfieldFlag.FLOOR : PlayfieldFlag.FLOOR;

		// Make sure that the target position is walkable at all
		if ((floorInfo.Flag & targetFlags) == 0)
		{
			return true;
		}

		HeightmapInfo playerFloorInfo = scene.Playfield.GetHeightAtPos(owner.Position2D);

		// Make sure the floor height is in reachable range (! Ignored for enemies that use 2D height check)
		if (Math.Abs(floorInfo.Height - playerFloorInfo.Height) > GameSettings.Singleton.EnemyReachableHeight)
		{
			return true;
		}

		// Counter threat
		if (observer != null)
		{
			// Always tested with CurrentAttackReachX, even when GetPosition used a reach range.
			if (owner.CounterThreatActive && observer.ShouldAvoidCounter(owner, observer.CurrentAttackReachX))
			{
				return true;
			}
		}

		// How to play
		if (owner.HowToPlayActive)
		{
			// During how-to-play without back attacks, only the right attack slot stays usable and
			// the grab slot is blocked entirely.
			if (Type == CombatRingSlotType.Attack && !Ring.Owner.HowToPlayAllowBackAttacks && this != Ring.AttackSlotRight)
			{
				return true;
			}

			if (Type == CombatRingSlotType.Grab && !Ring.Owner.HowToPlayAllowBackAttacks)
			{
				return true;
			}
		}

		// Done
		return false;
	}

	public override string ToString()
	{
		return $"{Type}-{ID} Owner={Ring?.Owner?.Name ?? "INVALID"} Occupant={Occupant?.Name ?? "NONE"}";
	}
}

/// <summary>
/// Attack position beside the owner on the side given by DirectionX.
/// </summary>
public class AttackSlot : CombatRingSlot
{
	public float DirectionX { get; private set; } // -1 or 1
	public override CombatRingSlotType Type => CombatRingSlotType.Attack;

	public AttackSlot(CombatRing ring, int priority, float dirX, byte id) : base(ring, priority, id)
	{
		if (GameInfo.DebugEnemyCombat)
		{
			Assert.Throw(dirX != 0.0, "Bad value for direction.");
		}

		DirectionX = dirX;
	}

	public override Vector3 GetPosition(Enemy observer, float reach)
	{
		// Example: VulnerabilityReachX 10, reach 30 and DirectionX -1 place the slot 40 units left
		// of the owner.
		return Ring.Owner.GroundPosition + Vector3.UnitX * (Ring.Owner.VulnerabilityReachX + reach) * DirectionX;
	}

	public override Vector3 GetPosition(Enemy observer, Range reach)
	{
		Vector3 ownerGroundPos = Ring.Owner.GroundPosition;

		// Builds the band of X values that puts the owner within reach. Example: owner X 100,
		// VulnerabilityReachX 10, reach 20..40 and DirectionX -1 give minX 70 and maxX 50.
		float minX = ownerGroundPos.X + (Ring.Owner.VulnerabilityReachX + reach.Min) * DirectionX;
		float maxX = ownerGroundPos.X + (Ring.Owner.VulnerabilityReachX + reach.Max) * DirectionX;

		// On the left side the ends come out reversed, so they are swapped to keep minX <= maxX
		// for Clamp; the example becomes 50..70.
		if (DirectionX < 0)
		{
			float tempX = minX;
			minX = maxX;
			maxX = tempX;
		}

		// Clamping the observer's own X means an enemy already inside the band keeps its X. Y and
		// Z come from the owner.
		Vector3 result = ownerGroundPos.WithX(MathHelper.Clamp(observer.Position.X, minX, maxX));
		
		// Instead picks the band point nearest the far CombatBounds edge, 0.1 inside it, still
		// clamped to the band.
		if (observer.UseAttackReachFurthestInsideCombatBounds)
		{
			if (DirectionX > 0)
			{
				result = result.WithX(MathHelper.Clamp(Ring.CombatBounds.Right - 0.1f, minX, maxX));
			}
			else
			{
				result = result.WithX(MathHelper.Clamp(Ring.CombatBounds.Left + 0.1f, minX, maxX));
			}
		}

		return result;
	}

	public override Vector3 GetDebugPosition()
	{
		return Ring.Owner.GroundPosition + Vector3.UnitX * 32 * DirectionX;
	}
}

/// <summary>
/// Grab position on whichever side of the owner the observer stands. Both reach arguments are
/// ignored.
/// </summary>
public class GrabSlot : CombatRingSlot
{
	public override CombatRingSlotType Type => CombatRingSlotType.Grab;

	public GrabSlot(CombatRing ring, int priority, byte id) : base(ring, priority, id) { }

	Vector3 GetPositionInternal(Enemy observer)
	{
		Vector3 ownerGroundPos = Ring.Owner.GroundPosition;
		// An observer exactly at the owner's X is treated as being on the right.
		float direction = observer.Position.X < ownerGroundPos.X ? -1 : 1;
		Vector2 offset = observer.GrabSlotReachOffset + Ring.Owner.GrabSlotZoneOffset;
		offset.X *= direction;
		// Y is negated, so a positive Y offset moves the slot towards smaller Y.
		offset.Y = -offset.Y;
		return ownerGroundPos + new Vector3(offset, ownerGroundPos.Z);
	}

	public override Vector3 GetPosition(Enemy observer, float reach)
	{
		return GetPositionInternal(observer);
	}

	public override Vector3 GetPosition(Enemy observer, Range reach)
	{
		return GetPositionInternal(observer);
	}

	public override Vector3 GetDebugPosition()
	{
		return Ring.Owner.GroundPosition - Vector3.UnitY * 16;
	}
}

/// <summary>
/// Fixed offset from the owner's ground position. The observer and the reach are ignored.
/// </summary>
public class WaitSlot : CombatRingSlot
{
	public Vector3 Offset { get; private set; }
	public override CombatRingSlotType Type => CombatRingSlotType.Wait;

	public WaitSlot(CombatRing ring, int priority, Vector2 offset, byte id) : base(ring, priority, id)
	{
		Offset = offset.ToVector3();
	}

	Vector3 GetPositionInternal(Enemy observer)
	{
		return Ring.Owner.GroundPosition + Offset;
	}

	public override Vector3 GetPosition(Enemy observer, float reach)
	{
		return GetPositionInternal(observer);
	}

	public override Vector3 GetPosition(Enemy observer, Range reach)
	{
		return GetPositionInternal(observer);
	}

	public override Vector3 GetDebugPosition()
	{
		return Ring.Owner.GroundPosition + Offset;
	}
}

/// <summary>
/// Slot and token bookkeeping for one player. Tick should run each frame so that the cooldowns
/// expire and CombatBounds follows the camera.
/// </summary>
public class CombatRing
{
	private CombatRingSlot[] _slots;
	/// <summary>
	/// Total token count. A holder or a running cooldown timer each takes one token away from
	/// non-priority requests.
	/// </summary>
	private int _tokens;
	private List<Enemy> _tokenHolders;
	private List<float> _tokenCooldownTimers;
	/// <summary>
	/// A slot held by a tokenless enemy is taken only if the requester's slot distance beats the
	/// occupant's by more than this.
	/// </summary>
	private const float COMBAT_SLOT_CHECK_DIST_HYSTERESIS = 20f;
	/// <summary>
	/// π/8, about 22.5 degrees, is the smallest angle ValidateSeekDestinationAngle accepts for a
	/// long move.
	/// </summary>
	public const float BUZZ_ANGLE_ABS_MIN = MathHelper.PiOver4 / 2;
	public Player Owner { get; private set; }
	public Rectangle CombatBounds { get; private set; }

	public AttackSlot AttackSlotLeft { get; private set; }
	public AttackSlot AttackSlotRight { get; private set; }
	public GrabSlot GrabSlot { get; private set; }
	public WaitSlot WaitSlotTL { get; private set; }
	public WaitSlot WaitSlotTR { get; private set; }
	public WaitSlot WaitSlotBL { get; private set; }
	public WaitSlot WaitSlotBR { get; private set; }
	public CombatRingSlot[] Slots => _slots;
	public int HeldTokenCount => _tokenHolders.Count;
	/// <summary>
	/// True only when every one of the seven slots has an occupant.
	/// </summary>
	public bool IsFull
	{
		get
		{
			foreach (CombatRingSlot ringSlot in _slots)
			{
				if (ringSlot.IsFree)
				{
					return false;
				}
			}

			return true;
		}
	}

	public CombatRing(Player owner)
	{
		Owner = owner;

		// Priority 0 for attack, 1 for grab and 2 for wait. IDs are unique only within each slot
		// type.
		AttackSlotLeft = new AttackSlot(this, 0, -1, 0);
		AttackSlotRight = new AttackSlot(this, 0, 1, 1);
		GrabSlot = new GrabSlot(this, 1, 0);
		// The configured offset is mirrored per corner, e.g. TL uses (-1, -1) times it.
		WaitSlotTL = new WaitSlot(this, 2, GameSettings.Singleton.CombatRingWaitSlotOffset * new Vector2(-1, -1), 0);
		WaitSlotTR = new WaitSlot(this, 2, GameSettings.Singleton.CombatRingWaitSlotOffset * new Vector2(1, -1), 1);
		WaitSlotBL = new WaitSlot(this, 2, GameSettings.Singleton.CombatRingWaitSlotOffset * new Vector2(-1, 1), 2);
		WaitSlotBR = new WaitSlot(this, 2, GameSettings.Singleton.CombatRingWaitSlotOffset * new Vector2(1, 1), 3);
		// This order is the scan order in TryAcquireBestSlot. On equal priority and distance the
		// earlier slot wins because the comparisons are strict.
		_slots = new CombatRingSlot[]
		{
			AttackSlotLeft, AttackSlotRight, GrabSlot,
			WaitSlotTL, WaitSlotTR, WaitSlotBL, WaitSlotBR
		};

		// Here the count comes from difficulty only. The aggressive-enemies extra is added only
		// once Reset calls ReallocateTokens.
		_tokens = GameSettings.Singleton.CombatRingTokens.Get(GameInfo.Singleton.DifficultySetting);
		_tokenHolders = new List<Enemy>(_tokens);
		_tokenCooldownTimers = new List<float>(_tokens);
	}

	public void Tick(float deltaTime)
	{
		// Update cooldown timers
		for (int i = _tokenCooldownTimers.Count - 1; i >= 0; i--)
		{
			_tokenCooldownTimers[i] -= deltaTime;

			if (_tokenCooldownTimers[i] <= 0)
			{
				_tokenCooldownTimers.RemoveAt(i);
			}
		}

		// Clamp combat bounds with camera bounds
		if (Owner.Scene.CurrentCamera != null)
		{
			// Only updated while a camera exists; otherwise the last bounds stay in use.
			CombatBounds = Owner.Scene.CurrentCamera.GetScreenZone().InflateExt(-24, 10);
		}
	}

	/// <summary>
	/// Drops every holder and cooldown, then recomputes the token count from difficulty plus the
	/// custom-game extra.
	/// </summary>
	private void ReallocateTokens()
	{
		_tokenHolders?.Clear();
		_tokenCooldownTimers?.Clear();
		_tokens = GameSettings.Singleton.CombatRingTokens.Get(GameInfo.Singleton.DifficultySetting);

		if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.AggressiveEnemies))
		{
			_tokens += GameSettings.Singleton.CustomGameAggressiveEnemiesExtraCombatRingTokens.Get(GameInfo.Singleton.DifficultySetting);
		}

		if (_tokenHolders == null)
		{
			_tokenHolders = new List<Enemy>();
		}

		// Capacity only grows, so a later smaller token count keeps the larger buffer.
		_tokenHolders.Capacity = Math.Max(_tokens, _tokenHolders.Capacity);

		if (_tokenCooldownTimers == null)
		{
			_tokenCooldownTimers = new List<float>();
		}

		_tokenCooldownTimers.Capacity = Math.Max(_tokens, _tokenCooldownTimers.Capacity);
	}

	/// <summary>
	/// Tokens are reallocated before the slot occupants are cleared. Only the slot side is reset
	/// here.
	/// </summary>
	public void Reset()
	{
		ReallocateTokens();
		foreach (CombatRingSlot ringSlot in _slots)
		{
			ringSlot.Reset();
		}
	}

	/// <summary>
	/// Bosses may also stand below the bottom edge of CombatBounds. Any other position outside it
	/// fails.
	/// </summary>
	public bool IsPositionInsideCameraBounds(Enemy observer, Vector2 pos)
	{
		if (!CombatBounds.Contains(pos))
		{
			if (observer is Boss && pos.Y > CombatBounds.Y + CombatBounds.Height)
			{
				return true;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// The grab slot is offered only while some other enemy occupies an attack slot.
	/// </summary>
	public bool IsGrabSlotAvailable(EnemySpawn observer)
	{
		return (!AttackSlotLeft.IsFree && AttackSlotLeft.Occupant != observer) ||
			(!AttackSlotRight.IsFree && AttackSlotRight.Occupant != observer);
	}

	/// <summary>
	/// Matches on any shared flag bit, so a combined mask returns slots of several types.
	/// </summary>
	public IEnumerable<CombatRingSlot> GetSlotsOfType(CombatRingSlotType slotType)
	{
		foreach (var slot in _slots)
		{
			if ((slot.Type & slotType) != 0)
			{
				yield return slot;
			}
		}
	}

	/// <summary>
	/// Needs an exact type and ID match, and returns null when none is found.
	/// </summary>
	public CombatRingSlot GetSlot(CombatRingSlotType slotType, int id)
	{
		foreach (var slot in _slots)
		{
			if (slot.Type == slotType && slot.ID == id)
			{
				return slot;
			}
		}

		return null;
	}

	// Returns 'true' if an empty slot was found
	public bool TryAcquireBestSlot(EnemySpawn observer, CombatRingSlotType requestedSlotType)
	{
		// Scans every slot, skipping blocked ones and those whose type is outside the requested
		// mask. A free slot or the observer's own slot wins on a lower priority number, then on a
		// shorter squared distance.
		float bestDistSq = float.MaxValue;
		int bestCombatSlotID = -1;
		CombatRingSlot bestCombatSlot = null;
		Enemy enemyToGetOutOfTheWay = null;

		// Find best destination, if any
		int count = _slots.Length;
		var cts = _slots;
		for (int i = 0; i < count; i++)
		{
			var ringSlot = cts[i];

			if (ringSlot.IsBlockedFor(observer))
			{
				continue;
			}

			if ((requestedSlotType & ringSlot.Type) != ringSlot.Type)
			{
				continue;
			}

			// The grab slot needs the observer's permission and another enemy in an attack slot.
			if (ringSlot == GrabSlot)
			{
				if (observer.CanAcquireGrabSlot == false)
				{
					continue;
				}

				if (IsGrabSlotAvailable(observer) == false)
				{
					continue;
				}
			}

			Enemy ringSlotOccupant = ringSlot.Occupant;
			Vector3 ringSlotPos = ringSlot.GetPosition(observer);
			float distSq = Vector2.DistanceSquared(observer.Position2D, ringSlotPos.ToVector2());

			if (ringSlotOccupant == null)
			{
				if (bestCombatSlot == null ||
					ringSlot.Priority < bestCombatSlot.Priority ||
					ringSlot.Priority == bestCombatSlot.Priority && distSq < bestDistSq)
				{
					bestDistSq = distSq;
					bestCombatSlot = ringSlot;
					bestCombatSlotID = i;
					enemyToGetOutOfTheWay = null;
				}
			}
			else if (ringSlotOccupant == observer)
			{
				if (bestCombatSlot == null ||
					ringSlot.Priority < bestCombatSlot.Priority ||
					ringSlot.Priority == bestCombatSlot.Priority && distSq < bestDistSq)
				{
					bestDistSq = distSq;
					bestCombatSlot = ringSlot;
					bestCombatSlotID = i;
					enemyToGetOutOfTheWay = observer;
				}
			}
			else
			{
				// An occupied slot is a candidate only when its occupant holds no token and the
				// priority is no worse. Example: the occupant is 60 away, the requester 35; since
				// 35 < 60 - 20 it can displace it, if it is also closer than the current best.
				float occupantDist = Vector2.Distance(ringSlotOccupant.Position2D, ringSlotPos.ToVector2());
				float distOfTargetPosition = (float)Math.Sqrt(distSq);

				if (!HasToken(ringSlot.Occupant))
				{
					if (bestCombatSlot == null || ringSlot.Priority <= bestCombatSlot.Priority)
					{
						if (distOfTargetPosition < occupantDist - COMBAT_SLOT_CHECK_DIST_HYSTERESIS && distSq < bestDistSq)
						{
							bestDistSq = distSq;
							bestCombatSlot = ringSlot;
							bestCombatSlotID = i;
							enemyToGetOutOfTheWay = ringSlot.Occupant;
						}
					}
				}
			}
		}

		// Try to go to the best destination
		if (bestCombatSlotID >= 0)
		{
			CombatRingSlot slotToMoveTo = _slots[bestCombatSlotID];

			// When the best slot is already the observer's own, nothing changes but true is still
			// returned.
			if (enemyToGetOutOfTheWay == null)
			{
				observer.AcquireSlot(slotToMoveTo);
			}
			else if (enemyToGetOutOfTheWay != observer)
			{
				// The displaced enemy releases the slot before the observer acquires it.
				enemyToGetOutOfTheWay.ReleaseSlot(slotToMoveTo);
				observer.AcquireSlot(slotToMoveTo);
			}

			return true;
		}

		// Else...
		observer.ReleaseCurrentSlot();
		return false;
	}

	public bool HasToken(Enemy requester)
	{
		return _tokenHolders.Contains(requester);
	}

	/// <summary>
	/// Frees all cooling-down tokens at once. Holders are kept.
	/// </summary>
	public void CancelTokenCooldowns()
	{
		_tokenCooldownTimers.Clear();
	}

	/// <summary>
	/// Fails while the owner cannot be attacked. A current holder gets true again without using a
	/// second token.
	/// </summary>
	public bool RequestToken(Enemy requester, bool priority = false)
	{
		if (!Owner.CanBeAttacked)
		{
			return false;
		}

		if (HasToken(requester))
		{
			return true;
		}

		// Example: 3 tokens, 1 holder and 2 cooldowns leave 0 for a normal request, which fails,
		// but 2 for a priority request, which succeeds. Priority skips cooldowns only, never the
		// total.
		int remainingTokens = _tokens - _tokenHolders.Count;
		if (!priority)
		{
			remainingTokens -= _tokenCooldownTimers.Count;
		}

		if (remainingTokens > 0)
		{
			_tokenHolders.Add(requester);
			return true;
		}

		return false;
	}

	public void ReleaseToken(Enemy requester, bool doCooldown = true)
	{
		// Remove has no effect if the requester held no token; the cooldown below is still added
		// when doCooldown is set.
		_tokenHolders.Remove(requester);

		// Start cooldown period on held token, preventing other enemies from claiming the (new) free token until the cooldown timer is done
		if (doCooldown)
		{
			float baseCooldown = GameSettings.Singleton.CombatRingTokenBaseCooldown.Get(GameInfo.Singleton.DifficultySetting);

			// HP bands are 16 and above, 10 to 15, 5 to 9, and below 5. Example: HP 12 adds the
			// high-HP cooldown.
			if (Owner.HP >= 16)
			{
				baseCooldown += GameSettings.Singleton.CombatRingTokenPlayerMaxHPCooldown;
			}
			else if (Owner.HP >= 10)
			{
				baseCooldown += GameSettings.Singleton.CombatRingTokenPlayerHighHPCooldown;
			}
			else if (Owner.HP >= 5)
			{
				baseCooldown += GameSettings.Singleton.CombatRingTokenPlayerMedHPCooldown;
			}
			else
			{
				baseCooldown += GameSettings.Singleton.CombatRingTokenPlayerLowHPCooldown;
			}

			_tokenCooldownTimers.Add(baseCooldown);

		}
	}

	/// <summary>
	/// Samples up to 16 random points in the buzz area around the owner and returns the first that
	/// passes every check, or null.
	/// </summary>
	public Vector2? GetBuzzPosition(Enemy requester, bool onlyFacingRequester = false)
	{
		var localBuzzArea = GameSettings.Singleton.CombatRingBuzzArea.OffsetExt(Owner.Position);

		// Clip buzz area by facing direction
		if (onlyFacingRequester)
		{
			// A flipped requester keeps only the part of the area at or left of its X; otherwise
			// the part at or right of it.
			if (requester.HorizontalFlipped)
			{
				if (localBuzzArea.Right > requester.Position.X)
				{
					localBuzzArea.Width = localBuzzArea.Width - (int)(localBuzzArea.Right - requester.Position.X);
				}
			}
			else
			{
				if (localBuzzArea.Left < requester.Position.X)
				{
					int difference = (int)(requester.Position.X - localBuzzArea.Left);
					localBuzzArea.X = localBuzzArea.X + difference;
					localBuzzArea.Width = localBuzzArea.Width - difference;
				}
			}
		}

		float slotMinDistSq = GameSettings.Singleton.CombatRingBuzzMinDistFromOtherSlots * GameSettings.Singleton.CombatRingBuzzMinDistFromOtherSlots;
		float ownerMinDistSq = GameSettings.Singleton.CombatRingBuzzMinDistFromOwner * GameSettings.Singleton.CombatRingBuzzMinDistFromOwner;

		// Try some random positions
		for (int i = 0; i < 16; i++)
		{
			Vector2 pos = localBuzzArea.GetRandom();

			// Make sure position is inside combat bounds (walls)
			if (!CombatBounds.Contains(pos))
			{
				continue;
			}

			// Check for minimum distance from player
			if (Vector2.DistanceSquared(Owner.Position.ToVector2(), pos) < ownerMinDistSq)
			{
				continue;
			}

			// Check for minimum distance from requester
			if (Vector2.DistanceSquared(requester.Position.ToVector2(), pos) < ownerMinDistSq)
			{
				continue;
			}

			// Check if position isn't too close to other slots
			if (!AttackSlotLeft.IsFree)
			{
				// Occupied attack and wait slots are measured at the positions computed for their
				// occupants.
				if (Vector2.DistanceSquared(AttackSlotLeft.GetPosition(AttackSlotLeft.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}

			// Check if position isn't too close to other slots
			if (!AttackSlotRight.IsFree)
			{
				if (Vector2.DistanceSquared(AttackSlotRight.GetPosition(AttackSlotRight.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}
			
			// The floor must be exactly plain FLOOR, with no other flags, and at exactly the
			// requester's Z.
			HeightmapInfo floorInfo = RigidBody.FindFloorHeight3D(requester.CollisionBox, pos);

			// Check for correct floor type
			if (floorInfo.Flag != PlayfieldFlag.FLOOR)
			{
				continue;
			}

			// Check for correct floor height
			if (floorInfo.Height != requester.Position.Z)
			{
				continue;
			}

			// Check if better angle, if needed
			if (!ValidateSeekDestinationAngle(requester, pos))
			{
				continue;
			}

			// Check if position isn't too close to other slots
			if (!WaitSlotBL.IsFree)
			{
				if (Vector2.DistanceSquared(WaitSlotBL.GetPosition(WaitSlotBL.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}

			// Check if position isn't too close to other slots
			if (!WaitSlotBR.IsFree)
			{
				if (Vector2.DistanceSquared(WaitSlotBR.GetPosition(WaitSlotBR.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}

			// Check if position isn't too close to other slots
			if (!WaitSlotTL.IsFree)
			{
				if (Vector2.DistanceSquared(WaitSlotTL.GetPosition(WaitSlotTL.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}

			// Check if position isn't too close to other slots
			if (!WaitSlotTR.IsFree)
			{
				if (Vector2.DistanceSquared(WaitSlotTR.GetPosition(WaitSlotTR.Occupant).ToVector2(), pos) < slotMinDistSq)
				{
					continue;
				}
			}

			// Requester can go to this position
			return pos;
		}

		// No random position was found
		return null;
	}

	/// <summary>
	/// ownerToRequester actually points from the requester to the owner. A move shorter than that
	/// distance always passes; a longer one passes only if it turns more than BUZZ_ANGLE_ABS_MIN
	/// away from it. Example: 50 from the owner, an 80-unit move at 10 degrees fails.
	/// </summary>
	public bool ValidateSeekDestinationAngle(Enemy requester, Vector2 position)
	{
		Vector2 ownerToRequester = (Owner.Position.ToVector2() - requester.Position.ToVector2());
		Vector2 requesterToMovePos = (position - requester.Position.ToVector2());

		if (requesterToMovePos.LengthSquared() < ownerToRequester.LengthSquared())
		{
			return true;
		}

		float angle = ParisMath.AngleBetween(ownerToRequester, requesterToMovePos);
		if (Math.Abs(angle) > BUZZ_ANGLE_ABS_MIN)
		{
			return true;
		}
		
		return false;

	}

	/// <summary>
	/// Draws the bounds in magenta, each slot as a red (blocked), green (occupied) or white circle,
	/// the buzz area in yellow, and token and cooldown lines below the owner. Y is raised by the
	/// owner's height.
	/// </summary>
	public void RenderDebug()
	{
		Renderer renderer = Renderer.Singleton;
		renderer.DrawRectangle(CombatBounds, Color.Magenta, 0, false);
		float ownerHeight = Owner.GroundPosition.Z;

		var ownerGroundPos = Owner.Position2D.WithY(Owner.Position2D.Y - ownerHeight);

		foreach (CombatRingSlot combatSlot in _slots)
		{
			var combatSlotPos = (combatSlot.Occupant == null ? combatSlot.GetDebugPosition() : combatSlot.GetPosition(combatSlot.Occupant)).ToVector2();
			combatSlotPos = combatSlotPos.WithY(combatSlotPos.Y - ownerHeight);

			Color debugColor = Color.White;

			// Free slots pass a null occupant, so the debug branch of IsBlockedFor decides their
			// color.
			if (combatSlot.IsBlockedFor(combatSlot.Occupant))
			{
				debugColor = Color.Red;
			}
			else if (!combatSlot.IsFree)
			{
				debugColor = Color.Green;
			}

			renderer.DrawFullCircle(combatSlotPos, 8, debugColor, 0);
			renderer.DrawLine(ownerGroundPos, combatSlotPos, 2, debugColor);

			if (combatSlot.Occupant != null)
			{
				renderer.DrawLine(combatSlot.Occupant.Position2D, combatSlotPos, 4, debugColor);
			}
		}

		renderer.DrawRectangle(GameSettings.Singleton.CombatRingBuzzArea.OffsetExt(Owner.Position), Color.Yellow, 0, false);

		// Text

		float textVerticalOffset = 16;
		renderer.DrawText(0, ownerGroundPos + Vector2.UnitY * textVerticalOffset, "Total tokens: " + _tokens + " - " + GameInfo.Singleton.DifficultySetting, Color.LightGreen, Color.Black);
		textVerticalOffset += 8;

		foreach (Enemy holder in _tokenHolders)
		{
			renderer.DrawText(0, ownerGroundPos + Vector2.UnitY * textVerticalOffset, "Token: " + holder.Name, Color.Yellow, Color.Black);
			textVerticalOffset += 8;
		}

		foreach (float cooldownTimer in _tokenCooldownTimers)
		{
			renderer.DrawText(0, ownerGroundPos + Vector2.UnitY * textVerticalOffset, "Cooldown: " + cooldownTimer.ToString("N1"), Color.Orange, Color.Black);
			textVerticalOffset += 8;
		}
	}

	public void LogDump()
	{
	}
}
