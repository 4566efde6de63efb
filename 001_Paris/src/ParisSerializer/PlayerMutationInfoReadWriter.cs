/*
 * Serializes a player mutation's character data after the CharacterCommonInfo fields: animation
 * and attack names, movement speeds and timings, hover and effect offsets, height and MaxHP. Read
 * and Write walk the properties in the same alphabetical order, and that order alone defines the
 * binary layout, so a new property must go into the same position on both sides. These fields are
 * read and written whatever ParisObject.SerializingScope holds. GetDependencies adds only this
 * writer's name to the base list.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class PlayerMutationInfoReadWriter : CharacterCommonInfoReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Data.PlayerMutationInfo"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1012642050); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				// A caller may pass an existing instance to fill in place; only null gets a fresh
				// object.
				obj = new Paris.Game.Data.PlayerMutationInfo();
			}
			// Base fields come first in the stream, so this call must precede the reads below.
			base.Read(reader, ref obj);

			Paris.Game.Data.PlayerMutationInfo t = (Paris.Game.Data.PlayerMutationInfo)obj;
		// Strings are length-prefixed by BinaryWriter; because Write stores null as an empty
		// string, these properties read back as "" where they were null.
		t.AnimationSetPath = reader.ReadString();
		t.CelebrationAnimation = reader.ReadString();
		// A Boolean takes one byte and each ReadSingle four, so every value's type must match its
		// Write counterpart exactly.
		t.CelebrationReturnToIdle = reader.ReadBoolean();
		t.DiveAttack = reader.ReadString();
		t.DiveBounceAnimation = reader.ReadString();
		t.DiveKickBounceAccel = reader.ReadSingle();
		t.DiveKickBounceImpulse = reader.ReadSingle();
		t.DiveKickMinDuration = reader.ReadSingle();
		t.DiveKickNoBounce = reader.ReadBoolean();
		t.DiveKickNoDive = reader.ReadBoolean();
		t.DownAnimation = reader.ReadString();
		t.FallAnimation = reader.ReadString();
		t.GetUpAnimation = reader.ReadString();
		t.HeavySwingAttackChargedName = reader.ReadString();
		t.HeavySwingAttackName = reader.ReadString();
		t.HeavySwingAttackTimeoutAnimation = reader.ReadString();
		// A Vector3 is three consecutive floats, X then Y then Z, 12 bytes in all.
		float HeavySwingChargeFXOffset_X = reader.ReadSingle();
		float HeavySwingChargeFXOffset_Y = reader.ReadSingle();
		float HeavySwingChargeFXOffset_Z = reader.ReadSingle();
		t.HeavySwingChargeFXOffset = new Vector3(HeavySwingChargeFXOffset_X, HeavySwingChargeFXOffset_Y, HeavySwingChargeFXOffset_Z);
		float HeavySwingChargeSparkFXOffset_X = reader.ReadSingle();
		float HeavySwingChargeSparkFXOffset_Y = reader.ReadSingle();
		float HeavySwingChargeSparkFXOffset_Z = reader.ReadSingle();
		t.HeavySwingChargeSparkFXOffset = new Vector3(HeavySwingChargeSparkFXOffset_X, HeavySwingChargeSparkFXOffset_Y, HeavySwingChargeSparkFXOffset_Z);
		t.HeavySwingChargingAnimation = reader.ReadString();
		t.HeavySwingChargingDuration = reader.ReadSingle();
		t.HeavySwingLungeDeceleration = reader.ReadSingle();
		t.HeavySwingLungeEnabled = reader.ReadBoolean();
		t.HeavySwingLungeSpeed = reader.ReadSingle();
		t.HeavySwingTimeoutTimeLimit = reader.ReadSingle();
		t.Height = reader.ReadSingle();
		t.HitWallAnimation = reader.ReadString();
		t.HitWallRecoveryAnimation = reader.ReadString();
		t.HurtAnimation = reader.ReadString();
		t.IdleAnimation = reader.ReadString();
		t.InternalName = reader.ReadString();
		t.JumpAnimation = reader.ReadString();
		t.KnockdownAscendingAnimation = reader.ReadString();
		t.KnockdownDescendingAnimation = reader.ReadString();
		t.LandAnimation = reader.ReadString();
		// MaxHP is the only Int32 here; reading it with any other width would shift every value
		// after it.
		t.MaxHP = reader.ReadInt32();
		// A Vector2 is two floats, X then Y, 8 bytes.
		float PlayerSpawnIDOffset_X = reader.ReadSingle();
		float PlayerSpawnIDOffset_Y = reader.ReadSingle();
		t.PlayerSpawnIDOffset = new Vector2(PlayerSpawnIDOffset_X, PlayerSpawnIDOffset_Y);
		t.RunAcceleration = reader.ReadSingle();
		t.RunSpeed = reader.ReadSingle();
		t.RunStartSpeed = reader.ReadSingle();
		t.RunStartSpeedUsed = reader.ReadBoolean();
		t.SpecialAttackDurationOverride = reader.ReadSingle();
		t.SpecialAttackName = reader.ReadString();
		t.SpecialAttackRechargeSpeed = reader.ReadSingle();
		t.SpecialCounterChargeTimeoutAnimation = reader.ReadString();
		t.SpecialCounterChargingAnimation = reader.ReadString();
		t.SpecialCounterTimeoutTimeLimit = reader.ReadSingle();
		t.SpecialIsCounter = reader.ReadBoolean();
		t.SprintAnimation = reader.ReadString();
		t.SprintAttackName = reader.ReadString();
		t.SprintCanHover = reader.ReadBoolean();
		t.SprintHoverIntensity = reader.ReadSingle();
		float SprintHoverOffset_X = reader.ReadSingle();
		float SprintHoverOffset_Y = reader.ReadSingle();
		float SprintHoverOffset_Z = reader.ReadSingle();
		// Rebuilt from its three components read just above.
		t.SprintHoverOffset = new Vector3(SprintHoverOffset_X, SprintHoverOffset_Y, SprintHoverOffset_Z);
		t.SprintHoverSpeed = reader.ReadSingle();
		t.SprintMaximumDuration = reader.ReadSingle();
		t.SprintMinimumDuration = reader.ReadSingle();
		t.StandardAirAttackName = reader.ReadString();
		t.StandardAttackFinisherName = reader.ReadString();
		t.StandardAttackFinisherVOChance = reader.ReadSingle();
		t.StandardAttackName = reader.ReadString();
		t.StandardMovingAttackFinisherName = reader.ReadString();
		t.StandardMovingAttackName = reader.ReadString();
		t.WalkAcceleration = reader.ReadSingle();
		t.WalkAnimation = reader.ReadString();
		// WalkSpeed is the last value, so the next object's data begins right after it.
		t.WalkSpeed = reader.ReadSingle();
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			// Write mirrors Read value for value; a change here needs the same change, in the same
			// position, in Read.
			base.Write(writer, obj, writeType);
			Paris.Game.Data.PlayerMutationInfo t = (Paris.Game.Data.PlayerMutationInfo)obj;
		// The ?? "" guard keeps null from reaching BinaryWriter.Write(string), which throws
		// ArgumentNullException for it.
		writer.Write(t.AnimationSetPath ?? "");
		writer.Write(t.CelebrationAnimation ?? "");
		writer.Write(t.CelebrationReturnToIdle);
		writer.Write(t.DiveAttack ?? "");
		writer.Write(t.DiveBounceAnimation ?? "");
		writer.Write(t.DiveKickBounceAccel);
		writer.Write(t.DiveKickBounceImpulse);
		writer.Write(t.DiveKickMinDuration);
		writer.Write(t.DiveKickNoBounce);
		writer.Write(t.DiveKickNoDive);
		writer.Write(t.DownAnimation ?? "");
		writer.Write(t.FallAnimation ?? "");
		writer.Write(t.GetUpAnimation ?? "");
		writer.Write(t.HeavySwingAttackChargedName ?? "");
		writer.Write(t.HeavySwingAttackName ?? "");
		writer.Write(t.HeavySwingAttackTimeoutAnimation ?? "");
		// Vector components are written one by one because BinaryWriter has no vector overloads;
		// Read reassembles them in the same X, Y, Z order.
		writer.Write(t.HeavySwingChargeFXOffset.X);
		writer.Write(t.HeavySwingChargeFXOffset.Y);
		writer.Write(t.HeavySwingChargeFXOffset.Z);
		writer.Write(t.HeavySwingChargeSparkFXOffset.X);
		writer.Write(t.HeavySwingChargeSparkFXOffset.Y);
		writer.Write(t.HeavySwingChargeSparkFXOffset.Z);
		writer.Write(t.HeavySwingChargingAnimation ?? "");
		writer.Write(t.HeavySwingChargingDuration);
		writer.Write(t.HeavySwingLungeDeceleration);
		writer.Write(t.HeavySwingLungeEnabled);
		writer.Write(t.HeavySwingLungeSpeed);
		writer.Write(t.HeavySwingTimeoutTimeLimit);
		writer.Write(t.Height);
		writer.Write(t.HitWallAnimation ?? "");
		writer.Write(t.HitWallRecoveryAnimation ?? "");
		writer.Write(t.HurtAnimation ?? "");
		writer.Write(t.IdleAnimation ?? "");
		writer.Write(t.InternalName ?? "");
		writer.Write(t.JumpAnimation ?? "");
		writer.Write(t.KnockdownAscendingAnimation ?? "");
		writer.Write(t.KnockdownDescendingAnimation ?? "");
		writer.Write(t.LandAnimation ?? "");
		writer.Write(t.MaxHP);
		writer.Write(t.PlayerSpawnIDOffset.X);
		writer.Write(t.PlayerSpawnIDOffset.Y);
		writer.Write(t.RunAcceleration);
		writer.Write(t.RunSpeed);
		writer.Write(t.RunStartSpeed);
		writer.Write(t.RunStartSpeedUsed);
		writer.Write(t.SpecialAttackDurationOverride);
		writer.Write(t.SpecialAttackName ?? "");
		writer.Write(t.SpecialAttackRechargeSpeed);
		writer.Write(t.SpecialCounterChargeTimeoutAnimation ?? "");
		writer.Write(t.SpecialCounterChargingAnimation ?? "");
		writer.Write(t.SpecialCounterTimeoutTimeLimit);
		writer.Write(t.SpecialIsCounter);
		writer.Write(t.SprintAnimation ?? "");
		writer.Write(t.SprintAttackName ?? "");
		writer.Write(t.SprintCanHover);
		writer.Write(t.SprintHoverIntensity);
		writer.Write(t.SprintHoverOffset.X);
		writer.Write(t.SprintHoverOffset.Y);
		writer.Write(t.SprintHoverOffset.Z);
		writer.Write(t.SprintHoverSpeed);
		writer.Write(t.SprintMaximumDuration);
		writer.Write(t.SprintMinimumDuration);
		writer.Write(t.StandardAirAttackName ?? "");
		writer.Write(t.StandardAttackFinisherName ?? "");
		// StandardAttackFinisherVOChance sits between two strings, so a type mismatch here would
		// corrupt the string prefixes that follow.
		writer.Write(t.StandardAttackFinisherVOChance);
		writer.Write(t.StandardAttackName ?? "");
		writer.Write(t.StandardMovingAttackFinisherName ?? "");
		writer.Write(t.StandardMovingAttackName ?? "");
		writer.Write(t.WalkAcceleration);
		writer.Write(t.WalkAnimation ?? "");
		writer.Write(t.WalkSpeed);
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Data.PlayerMutationInfo t = (Paris.Game.Data.PlayerMutationInfo)obj;
			List<string> dependencies = base.GetDependencies(obj);
			// Only this writer's name is added; the nested vectors and strings need no entry of
			// their own.
			dependencies.Add(typeof(PlayerMutationInfoReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
