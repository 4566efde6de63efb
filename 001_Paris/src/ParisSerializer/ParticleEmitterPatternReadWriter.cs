/*
 * Serializes a ParticleEmitterPattern as three scalar fields, a count-prefixed list of
 * ParticleInstance records handed to the content manager, and a trailing flag. Read mirrors Write
 * field for field, so the count must be read before the items, and Stopped only after the last
 * item.
 */
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParisSerializer
{

	public class ParticleEmitterPatternReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticleEmitterPattern";
		}
		
		public override int VERSION
		{
			get { return 349029210; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new ParticleEmitterPattern ();
			base.Read (reader, ref obj);
			var tobj = (ParticleEmitterPattern)obj;
			tobj.EmitterClassDelay = reader.ReadSingle();
			tobj.Looping = reader.ReadBoolean();
			tobj.Name = reader.ReadString();
			{
				// The list is prefixed with an Int32 count; a count of 2 reads two nested records
				// before Stopped. Items are added to the existing list, so anything already in it
				// stays.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					ParticleInstance item = (ParticleInstance)BinaryContentManager.Singleton.Read(reader) ;
					tobj.ParticleInstances.Add(item);
				}
			}
			tobj.Stopped = reader.ReadBoolean();
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticleEmitterPattern)obj;
			writer.Write(tobj.EmitterClassDelay);
			writer.Write(tobj.Looping);
			// A null Name is stored as "", which takes one byte as an empty length-prefixed string
			// and comes back as "".
			writer.Write(tobj.Name == null ? "" : tobj.Name);
			writer.Write(tobj.ParticleInstances .Count );
			for(int i = 0; i < tobj.ParticleInstances .Count; i++)
			{
				BinaryContentManager.Singleton.Save(writer, tobj.ParticleInstances [i]);
			}
			writer.Write(tobj.Stopped);
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticleEmitterPattern)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticleEmitterPatternReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}
