/*
 * Binary reader and writer for ParticleEmitterInstance. Write emits the base data, then six fields
 * as fixed-size primitives, and Read consumes them in the identical order. Inserting or reordering
 * a field therefore means changing both methods together.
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
	public class ParticleEmitterInstanceReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticleEmitterInstance";
		}
		
		public override int VERSION
		{
			get { return 1618403279; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// With obj null a new instance is created; a supplied object is overwritten field by
			// field.
			if (obj == null) obj = new ParticleEmitterInstance ();
			base.Read (reader, ref obj);
			var tobj = (ParticleEmitterInstance)obj;
			tobj.AttachToSystem = reader.ReadBoolean();
			tobj.ClusterID = reader.ReadInt32();
			tobj.EmitterInstanceDelay = reader.ReadSingle();
			{
				// Offset is stored as three consecutive floats, X then Y then Z, matching the
				// three writes in Write.
				float X = reader.ReadSingle();
				float Y = reader.ReadSingle();
				float Z = reader.ReadSingle();
				 tobj.Offset = new Vector3(X, Y, Z);
			}
			tobj.PatternID = reader.ReadInt32();
			tobj.Stopped = reader.ReadBoolean();
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticleEmitterInstance)obj;
			// After the base data the payload is fixed at 26 bytes: 1 (bool) + 4 (int) + 4 (float)
			// + 12 (three floats) + 4 (int) + 1 (bool).
			writer.Write(tobj.AttachToSystem);
			writer.Write(tobj.ClusterID);
			writer.Write(tobj.EmitterInstanceDelay);
			writer.Write(tobj.Offset.X);
			writer.Write(tobj.Offset.Y);
			writer.Write(tobj.Offset.Z);
			writer.Write(tobj.PatternID);
			writer.Write(tobj.Stopped);
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticleEmitterInstance)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticleEmitterInstanceReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}
