/*
 * Copies a Paris.Game.Actor.Leatherhead to and from a binary stream after BossReadWriter has
 * handled the inherited fields. There is no instance-scope block. Every field here is read and
 * written only when SerializingScope is All or Class. Several values are composites flattened into
 * plain numbers. A difficulty value takes three floats. Each per-player-count value takes six
 * numbers. Each Range takes a Min and a Max. Impulse and sound references go through
 * BinaryContentManager. Read must rebuild each composite from exactly as many values, in the same
 * order, as Write emitted, or every following field shifts.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class LeatherheadReadWriter : BossReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.Leatherhead"; }
	public override int VERSION => -847834066;

	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			// A null obj gets a new Leatherhead, so the base Read and the cast have an object to
			// fill.
			obj = new Paris.Game.Actor.Leatherhead();
		}
		base.Read(reader, ref obj);
		Paris.Game.Actor.Leatherhead target = (Paris.Game.Actor.Leatherhead)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			// ActionInterruptCooldown is stored as three floats, Easy, Normal then Hard, and
			// rebuilt as a DifficultyFloat in that order.
			float ActionInterruptCooldownEasy = reader.ReadSingle();
			float ActionInterruptCooldownNormal = reader.ReadSingle();
			float ActionInterruptCooldownHard = reader.ReadSingle();
			target.ActionInterruptCooldown = new CalteRia.Game.Data.DifficultyFloat(ActionInterruptCooldownEasy, ActionInterruptCooldownNormal, ActionInterruptCooldownHard);
			target.BigBiteDuration = reader.ReadSingle();
			target.BigBiteGrabDamageDelay = reader.ReadSingle();
			target.BigBiteGrabDamageRepetitions = reader.ReadInt32();
			// The impulse is read as an object through BinaryContentManager and cast. It pairs
			// with the Save call in Write.
			target.BigBiteImpulse = (CalteRia.Game.Data.Impulse)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.CounterMeleeDistance = reader.ReadSingle();
			// Each MultiplayerInt takes six int32 values, 24 bytes. For example, if Write's Get(1)
			// through Get(6) return 3, 3, 4, 4, 5, 5, these six reads return the same values in
			// that order, and the array passed to the constructor is {3, 3, 4, 4, 5, 5}.
			int GrudgeHitCountEnraged1 = reader.ReadInt32();
			int GrudgeHitCountEnraged2 = reader.ReadInt32();
			int GrudgeHitCountEnraged3 = reader.ReadInt32();
			int GrudgeHitCountEnraged4 = reader.ReadInt32();
			int GrudgeHitCountEnraged5 = reader.ReadInt32();
			int GrudgeHitCountEnraged6 = reader.ReadInt32();
			target.GrudgeHitCountEnraged = new CalteRia.Game.Data.MultiplayerInt(new int[] { GrudgeHitCountEnraged1, GrudgeHitCountEnraged2, GrudgeHitCountEnraged3, GrudgeHitCountEnraged4, GrudgeHitCountEnraged5, GrudgeHitCountEnraged6 });
			int GrudgeHitCountNormal1 = reader.ReadInt32();
			int GrudgeHitCountNormal2 = reader.ReadInt32();
			int GrudgeHitCountNormal3 = reader.ReadInt32();
			int GrudgeHitCountNormal4 = reader.ReadInt32();
			int GrudgeHitCountNormal5 = reader.ReadInt32();
			int GrudgeHitCountNormal6 = reader.ReadInt32();
			target.GrudgeHitCountNormal = new CalteRia.Game.Data.MultiplayerInt(new int[] { GrudgeHitCountNormal1, GrudgeHitCountNormal2, GrudgeHitCountNormal3, GrudgeHitCountNormal4, GrudgeHitCountNormal5, GrudgeHitCountNormal6 });
			// The two MultiplayerFloat fields follow the same six-value layout with 4-byte floats,
			// enraged first and then normal.
			float GrudgeRememberDurationEnraged1 = reader.ReadSingle();
			float GrudgeRememberDurationEnraged2 = reader.ReadSingle();
			float GrudgeRememberDurationEnraged3 = reader.ReadSingle();
			float GrudgeRememberDurationEnraged4 = reader.ReadSingle();
			float GrudgeRememberDurationEnraged5 = reader.ReadSingle();
			float GrudgeRememberDurationEnraged6 = reader.ReadSingle();
			target.GrudgeRememberDurationEnraged = new CalteRia.Game.Data.MultiplayerFloat(new float[] { GrudgeRememberDurationEnraged1, GrudgeRememberDurationEnraged2, GrudgeRememberDurationEnraged3, GrudgeRememberDurationEnraged4, GrudgeRememberDurationEnraged5, GrudgeRememberDurationEnraged6 });
			float GrudgeRememberDurationNormal1 = reader.ReadSingle();
			float GrudgeRememberDurationNormal2 = reader.ReadSingle();
			float GrudgeRememberDurationNormal3 = reader.ReadSingle();
			float GrudgeRememberDurationNormal4 = reader.ReadSingle();
			float GrudgeRememberDurationNormal5 = reader.ReadSingle();
			float GrudgeRememberDurationNormal6 = reader.ReadSingle();
			target.GrudgeRememberDurationNormal = new CalteRia.Game.Data.MultiplayerFloat(new float[] { GrudgeRememberDurationNormal1, GrudgeRememberDurationNormal2, GrudgeRememberDurationNormal3, GrudgeRememberDurationNormal4, GrudgeRememberDurationNormal5, GrudgeRememberDurationNormal6 });
			target.ReactionCooldown = reader.ReadSingle();
			target.RetreatDistance = reader.ReadSingle();
			// The tail-slap and whack-a-mole counts are Ranges of floats stored as Min then Max,
			// enraged before normal.
			float __TailSlapCountEnragedMin = reader.ReadSingle();
			float __TailSlapCountEnragedMax = reader.ReadSingle();
			target.TailSlapCountEnraged = new CalteRia.Types.Range(__TailSlapCountEnragedMin, __TailSlapCountEnragedMax);
			float __TailSlapCountNormalMin = reader.ReadSingle();
			float __TailSlapCountNormalMax = reader.ReadSingle();
			target.TailSlapCountNormal = new CalteRia.Types.Range(__TailSlapCountNormalMin, __TailSlapCountNormalMax);
			float __WhackAMoleAttackCountEnragedMin = reader.ReadSingle();
			float __WhackAMoleAttackCountEnragedMax = reader.ReadSingle();
			target.WhackAMoleAttackCountEnraged = new CalteRia.Types.Range(__WhackAMoleAttackCountEnragedMin, __WhackAMoleAttackCountEnragedMax);
			float __WhackAMoleAttackCountNormalMin = reader.ReadSingle();
			float __WhackAMoleAttackCountNormalMax = reader.ReadSingle();
			target.WhackAMoleAttackCountNormal = new CalteRia.Types.Range(__WhackAMoleAttackCountNormalMin, __WhackAMoleAttackCountNormalMax);
			target.WhackAMoleBurrowInitialDuration = reader.ReadSingle();
			target.WhackAMoleBurrowRepeatDuration = reader.ReadSingle();
			target.WhackAMoleBurrowSpeedMultiplierEnraged = reader.ReadSingle();
			target.WhackAMoleDecisionChance = reader.ReadSingle();
			target.WhackAMoleDecisionRepeatMax = reader.ReadInt32();
			target.WhackAMoleJumpAcceleration = reader.ReadSingle();
			target.WhackAMoleJumpImpulseZ = reader.ReadSingle();
			// The jump-out sound is an object read through BinaryContentManager and cast to
			// SoundID.
			target.WhackAMoleJumpOutSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
			target.WhackAMoleJumpSpeed = reader.ReadSingle();
			target.WhackAMoleOpenTrapSpeedOnAttack = reader.ReadSingle();
			target.WhackAMoleOpenTrapSpeedOnBurrow = reader.ReadSingle();
			target.WhackAMoleRunToHoleAcceleration = reader.ReadSingle();
			target.WhackAMoleRunToHoleSpeed = reader.ReadSingle();
		}
	}

	/// <summary>
	/// Writes the same fields in the same order that Read consumes them. writeType is only passed
	/// on to the base.
	/// </summary>
	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.Leatherhead target = (Paris.Game.Actor.Leatherhead)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			writer.Write(target.ActionInterruptCooldown.Easy);
			writer.Write(target.ActionInterruptCooldown.Normal);
			writer.Write(target.ActionInterruptCooldown.Hard);
			writer.Write(target.BigBiteDuration);
			writer.Write(target.BigBiteGrabDamageDelay);
			writer.Write(target.BigBiteGrabDamageRepetitions);
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.BigBiteImpulse, null);
			writer.Write(target.CounterMeleeDistance);
			// Each loop writes Get(1) through Get(6), exactly six values. Read depends on that
			// count to rebuild each six-element array.
			for (int i = 1; i <= 6; i++)
			{
				writer.Write(target.GrudgeHitCountEnraged.Get(i));
			}
			for (int i = 1; i <= 6; i++)
			{
				writer.Write(target.GrudgeHitCountNormal.Get(i));
			}
			for (int i = 1; i <= 6; i++)
			{
				writer.Write(target.GrudgeRememberDurationEnraged.Get(i));
			}
			for (int i = 1; i <= 6; i++)
			{
				writer.Write(target.GrudgeRememberDurationNormal.Get(i));
			}
			writer.Write(target.ReactionCooldown);
			writer.Write(target.RetreatDistance);
			writer.Write(target.TailSlapCountEnraged.Min);
			writer.Write(target.TailSlapCountEnraged.Max);
			writer.Write(target.TailSlapCountNormal.Min);
			writer.Write(target.TailSlapCountNormal.Max);
			writer.Write(target.WhackAMoleAttackCountEnraged.Min);
			writer.Write(target.WhackAMoleAttackCountEnraged.Max);
			writer.Write(target.WhackAMoleAttackCountNormal.Min);
			writer.Write(target.WhackAMoleAttackCountNormal.Max);
			writer.Write(target.WhackAMoleBurrowInitialDuration);
			writer.Write(target.WhackAMoleBurrowRepeatDuration);
			writer.Write(target.WhackAMoleBurrowSpeedMultiplierEnraged);
			writer.Write(target.WhackAMoleDecisionChance);
			writer.Write(target.WhackAMoleDecisionRepeatMax);
			writer.Write(target.WhackAMoleJumpAcceleration);
			writer.Write(target.WhackAMoleJumpImpulseZ);
			// Saved through BinaryContentManager with a null third argument, like the other
			// object-valued fields in this file.
			CalteRia.BinaryContentManager.Singleton.Save(writer, target.WhackAMoleJumpOutSound, null);
			writer.Write(target.WhackAMoleJumpSpeed);
			writer.Write(target.WhackAMoleOpenTrapSpeedOnAttack);
			writer.Write(target.WhackAMoleOpenTrapSpeedOnBurrow);
			writer.Write(target.WhackAMoleRunToHoleAcceleration);
			writer.Write(target.WhackAMoleRunToHoleSpeed);
		}
	}

	/// <summary>
	/// Appends this writer's assembly-qualified name to the base dependency list.
	/// </summary>
	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.Leatherhead target = (Paris.Game.Actor.Leatherhead)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(LeatherheadReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
