/*
 * Serializes every setting of a ParticleInstance as a flat run of primitives after the base data.
 * Angle pairs take two floats, vectors three floats, flags one byte, and counts and the spawn
 * shape an Int32; the render priority is a nested record handled by the content manager. No field
 * carries a tag or length, so Read depends entirely on matching Write's order. GetDependencies
 * also lists the SpawnShapes enum alongside this reader/writer.
 */
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParisSerializer
{
	public class ParticleInstanceReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticleInstance";
		}
		
		public override int VERSION
		{
			get { return -1034135849; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A null target is replaced with a new ParticleInstance before the base fields are
			// read into it.
			if (obj == null) obj = new ParticleInstance ();
			base.Read (reader, ref obj);
			var tobj = (ParticleInstance)obj;
			{
				// Each AnglePair takes its two floats in the order Write stored them, Direction
				// first and Tilt second, so the constructor arguments must follow that order.
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.Angle = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.AngleScatter = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.AngleSpreadMax = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.AngleSpreadMin = new AnglePair(typed_x, typed_y);
			}
			{
				float typed_x = reader.ReadSingle();
				float typed_y = reader.ReadSingle();
				 tobj.AngleSpreadPerExtraParticle = new AnglePair(typed_x, typed_y);
			}
			// The flags follow the five angle pairs, which occupy 40 bytes (5 × 2 × 4) after the
			// base data.
			tobj.AttachSpawnPointToSystem = reader.ReadBoolean();
			tobj.AttachToSystem = reader.ReadBoolean();
			tobj.BounceEnabled = reader.ReadBoolean();
			tobj.BounceLimitMax = reader.ReadInt32();
			tobj.BounceLimitMin = reader.ReadInt32();
			tobj.BouncePerpendicularSpeedRatioMax = reader.ReadSingle();
			tobj.BouncePerpendicularSpeedRatioMin = reader.ReadSingle();
			tobj.BounceSurfaceSpeedRatioMax = reader.ReadSingle();
			tobj.BounceSurfaceSpeedRatioMin = reader.ReadSingle();
			tobj.Disabled = reader.ReadBoolean();
			tobj.Hidden = reader.ReadBoolean();
			tobj.HorizontalFlipped = reader.ReadBoolean();
			{
				// Offset and OffsetStep are 12 bytes each: X, Y and Z as consecutive floats.
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.Offset = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.OffsetStep = new Vector3(X, Y, Z);
			}
			tobj.ParticleInstanceDelay = reader.ReadSingle();
			tobj.PatternID = reader.ReadInt32();
			// Priority is not a primitive; it is read as a nested record by the content manager
			// and cast back, matching the Save call in Write.
			tobj.Priority = (CalteRia.Data.RenderPriorityID) BinaryContentManager.Singleton.Read(reader);
			tobj.RotationAngle = reader.ReadSingle();
			tobj.RotationClockwise = reader.ReadBoolean();
			tobj.RotationDelayMax = reader.ReadSingle();
			tobj.RotationDelayMin = reader.ReadSingle();
			tobj.SpawnChance = reader.ReadSingle();
			// SpawnExtraParticlesPerEmit and SpawnMaxLoops are raw Int32 values, four bytes each,
			// the same width as the floats around them.
			tobj.SpawnExtraParticlesPerEmit = reader.ReadInt32();
			tobj.SpawnIntervalMax = reader.ReadSingle();
			tobj.SpawnIntervalMin = reader.ReadSingle();
			tobj.SpawnMaxLoops = reader.ReadInt32();
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.SpawnRangeMax = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.SpawnRangeMin = new Vector3(X, Y, Z);
			}
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.SpawnScatter = new Vector3(X, Y, Z);
			}
			// SpawnShape travels as its underlying Int32; a value with no matching enum member
			// still casts without error.
			tobj.SpawnShape = (ParticleInstance.SpawnShapes) reader.ReadInt32();
			tobj.SpeedRatioMax = reader.ReadSingle();
			tobj.SpeedRatioMin = reader.ReadSingle();
			tobj.TargetEnabled = reader.ReadBoolean();
			{
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.TargetOffset = new Vector3(X, Y, Z);
			}
			tobj.TimeLimitOverrideEnabled = reader.ReadBoolean();
			tobj.TimeLimitOverrideMax = reader.ReadSingle();
			tobj.TimeLimitOverrideMin = reader.ReadSingle();
			// VerticalFlipped ends the record in both methods, so Read leaves the stream just past
			// the last byte Write produced.
			tobj.VerticalFlipped = reader.ReadBoolean();
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticleInstance)obj;
			// Each angle pair is split into Direction then Tilt, two floats that Read rebuilds
			// through the AnglePair constructor.
			writer.Write(tobj.Angle.Direction );
			writer.Write(tobj.Angle.Tilt );
			writer.Write(tobj.AngleScatter.Direction );
			writer.Write(tobj.AngleScatter.Tilt );
			writer.Write(tobj.AngleSpreadMax.Direction );
			writer.Write(tobj.AngleSpreadMax.Tilt );
			writer.Write(tobj.AngleSpreadMin.Direction );
			writer.Write(tobj.AngleSpreadMin.Tilt );
			writer.Write(tobj.AngleSpreadPerExtraParticle.Direction );
			writer.Write(tobj.AngleSpreadPerExtraParticle.Tilt );
			writer.Write(tobj.AttachSpawnPointToSystem);
			writer.Write(tobj.AttachToSystem);
			writer.Write(tobj.BounceEnabled);
			writer.Write(tobj.BounceLimitMax);
			writer.Write(tobj.BounceLimitMin);
			writer.Write(tobj.BouncePerpendicularSpeedRatioMax);
			writer.Write(tobj.BouncePerpendicularSpeedRatioMin);
			writer.Write(tobj.BounceSurfaceSpeedRatioMax);
			writer.Write(tobj.BounceSurfaceSpeedRatioMin);
			writer.Write(tobj.Disabled);
			writer.Write(tobj.Hidden);
			writer.Write(tobj.HorizontalFlipped);
			writer.Write(tobj.Offset.X);
			writer.Write(tobj.Offset.Y);
			writer.Write(tobj.Offset.Z);
			writer.Write(tobj.OffsetStep.X);
			writer.Write(tobj.OffsetStep.Y);
			writer.Write(tobj.OffsetStep.Z);
			writer.Write(tobj.ParticleInstanceDelay);
			writer.Write(tobj.PatternID);
			// Priority is saved through the content manager rather than as a raw int, so Read must
			// call the manager's Read at this same position.
			BinaryContentManager.Singleton.Save(writer, tobj.Priority);
			writer.Write(tobj.RotationAngle);
			writer.Write(tobj.RotationClockwise);
			writer.Write(tobj.RotationDelayMax);
			writer.Write(tobj.RotationDelayMin);
			writer.Write(tobj.SpawnChance);
			writer.Write(tobj.SpawnExtraParticlesPerEmit);
			writer.Write(tobj.SpawnIntervalMax);
			writer.Write(tobj.SpawnIntervalMin);
			writer.Write(tobj.SpawnMaxLoops);
			writer.Write(tobj.SpawnRangeMax.X);
			writer.Write(tobj.SpawnRangeMax.Y);
			writer.Write(tobj.SpawnRangeMax.Z);
			writer.Write(tobj.SpawnRangeMin.X);
			writer.Write(tobj.SpawnRangeMin.Y);
			writer.Write(tobj.SpawnRangeMin.Z);
			writer.Write(tobj.SpawnScatter.X);
			writer.Write(tobj.SpawnScatter.Y);
			writer.Write(tobj.SpawnScatter.Z);
			// The explicit cast stores the enum as four bytes, the width Read expects from
			// ReadInt32.
			writer.Write((int)tobj.SpawnShape);
			writer.Write(tobj.SpeedRatioMax);
			writer.Write(tobj.SpeedRatioMin);
			writer.Write(tobj.TargetEnabled);
			writer.Write(tobj.TargetOffset.X);
			writer.Write(tobj.TargetOffset.Y);
			writer.Write(tobj.TargetOffset.Z);
			writer.Write(tobj.TimeLimitOverrideEnabled);
			writer.Write(tobj.TimeLimitOverrideMax);
			writer.Write(tobj.TimeLimitOverrideMin);
			writer.Write(tobj.VerticalFlipped);
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticleInstance)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticleInstanceReadWriter).AssemblyQualifiedName);
			// Besides this reader/writer's own name, the SpawnShapes enum's assembly-qualified
			// name is appended to the list the base returned.
			r.Add(typeof(ParticleInstance.SpawnShapes).AssemblyQualifiedName);
			return r;
		}
	}

}
