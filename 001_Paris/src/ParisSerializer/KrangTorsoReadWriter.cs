/*
 * Copies a Paris.Game.Actor.KrangTorso to and from a binary stream, on top of
 * EnemySpawnReadWriter. Read and Write each let the base class handle the inherited fields first,
 * then handle this type's own fields. The shared static CalteRia.ParisObject.SerializingScope
 * decides which blocks take part: All covers both, Instance covers only OwnerObjectName, and Class
 * covers only the tuning block. The stream carries no field names or markers. Read and Write must
 * therefore check the same scope and keep the same field order, or every later value is read from
 * the wrong bytes.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;

public class KrangTorsoReadWriter : EnemySpawnReadWriter
{
	public override string LinkedClass() { return "Paris.Game.Actor.KrangTorso"; }
	public override int VERSION => -259200713;

	/// <summary>
	/// Creates a new KrangTorso when the caller passes null, so the base Read and the cast below
	/// always have an object to fill. A non-null obj is filled in place, and obj is handed back
	/// through the ref parameter.
	/// </summary>
	public override void Read(BinaryReader reader, ref object obj)
	{
		if (obj == null)
		{
			obj = new Paris.Game.Actor.KrangTorso();
		}
		// Base fields sit in the stream ahead of this type's fields, because Write also calls
		// base.Write before writing its own.
		base.Read(reader, ref obj);
		Paris.Game.Actor.KrangTorso target = (Paris.Game.Actor.KrangTorso)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			target.OwnerObjectName = reader.ReadString();
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			target.ArmoredWhenGrudgeAvailable = reader.ReadBoolean();
			target.BeamAttackDuration = reader.ReadInt32();
			target.BeamAttackFlyHeight = reader.ReadInt32();
			target.BeamAttackMovementSpeed = reader.ReadSingle();
			target.BeamHazardPath = reader.ReadString();
			target.BeamHazardSpawnDelay = reader.ReadSingle();
			target.FlyHeight = reader.ReadInt32();
			target.GrudgeHitCountEnraged = reader.ReadInt32();
			target.GrudgeHitCountNormal = reader.ReadInt32();
			target.RoamDuration = reader.ReadSingle();
			target.RoamRetargetPlayerDelay = reader.ReadSingle();
			target.RoamRetargetPositionDelay = reader.ReadSingle();
			target.RoamRetargetSlotDelay = reader.ReadSingle();
			// SeekMovementAngleSpread is stored as two floats, Min then Max, and rebuilt as a
			// Range. For example, stored values 10 and 30 give Range(10, 30).
			float __SeekMovementAngleSpreadMin = reader.ReadSingle();
			float __SeekMovementAngleSpreadMax = reader.ReadSingle();
			target.SeekMovementAngleSpread = new CalteRia.Types.Range(__SeekMovementAngleSpreadMin, __SeekMovementAngleSpreadMax);
			target.ShouldFacePlayerWhileRoaming = reader.ReadBoolean();
			target.SplitUpInitialOffsetZ = reader.ReadSingle();
			target.TornadoAttackFlyHeight = reader.ReadInt32();
			float __TornadoDurationMin = reader.ReadSingle();
			float __TornadoDurationMax = reader.ReadSingle();
			target.TornadoDuration = new CalteRia.Types.Range(__TornadoDurationMin, __TornadoDurationMax);
			target.TornadoOrbitAngularSpeed = reader.ReadSingle();
			target.TornadoOrbitMaxRadius = reader.ReadSingle();
			target.TornadoOrbitRadiusGrowthSpeed = reader.ReadSingle();
			target.TornadoStartDelay = reader.ReadSingle();
		}
	}

	/// <summary>
	/// Mirrors Read one field at a time in the same order and under the same scope checks.
	/// writeType is only passed on to the base.
	/// </summary>
	public override void Write(BinaryWriter writer, object obj, bool writeType)
	{
		base.Write(writer, obj, writeType);
		Paris.Game.Actor.KrangTorso target = (Paris.Game.Actor.KrangTorso)obj;
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
		{
			// BinaryWriter.Write(string) throws on null, so a null name is written as an empty
			// string. Read then gives back "" instead of null.
			writer.Write((target.OwnerObjectName == null) ? "" : target.OwnerObjectName);
		}
		if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
		{
			writer.Write(target.ArmoredWhenGrudgeAvailable);
			writer.Write(target.BeamAttackDuration);
			writer.Write(target.BeamAttackFlyHeight);
			writer.Write(target.BeamAttackMovementSpeed);
			writer.Write((target.BeamHazardPath == null) ? "" : target.BeamHazardPath);
			writer.Write(target.BeamHazardSpawnDelay);
			writer.Write(target.FlyHeight);
			writer.Write(target.GrudgeHitCountEnraged);
			writer.Write(target.GrudgeHitCountNormal);
			writer.Write(target.RoamDuration);
			writer.Write(target.RoamRetargetPlayerDelay);
			writer.Write(target.RoamRetargetPositionDelay);
			writer.Write(target.RoamRetargetSlotDelay);
			writer.Write(target.SeekMovementAngleSpread.Min);
			writer.Write(target.SeekMovementAngleSpread.Max);
			writer.Write(target.ShouldFacePlayerWhileRoaming);
			writer.Write(target.SplitUpInitialOffsetZ);
			writer.Write(target.TornadoAttackFlyHeight);
			// TornadoDuration goes out as Min then Max, matching the two ReadSingle calls that
			// rebuild the Range in Read.
			writer.Write(target.TornadoDuration.Min);
			writer.Write(target.TornadoDuration.Max);
			writer.Write(target.TornadoOrbitAngularSpeed);
			writer.Write(target.TornadoOrbitMaxRadius);
			writer.Write(target.TornadoOrbitRadiusGrowthSpeed);
			writer.Write(target.TornadoStartDelay);
		}
	}

	/// <summary>
	/// Returns the base class's dependency list with this writer's assembly-qualified type name
	/// added at the end.
	/// </summary>
	public override List<string> GetDependencies(object obj)
	{
		Paris.Game.Actor.KrangTorso target = (Paris.Game.Actor.KrangTorso)obj;
		List<string> dependencies = base.GetDependencies(obj);
		dependencies.Add(typeof(KrangTorsoReadWriter).AssemblyQualifiedName);
		return dependencies;
	}
}
