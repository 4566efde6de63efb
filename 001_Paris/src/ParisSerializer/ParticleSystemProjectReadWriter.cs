/*
 * Serializes a ParticleSystemProject as three count-prefixed lists in fixed order: emitter
 * instances, emitter patterns, then particle patterns. Each item goes through the content
 * manager's Save and Read, so this class handles only the counts and their order. Read appends
 * each decoded item to the project's existing lists.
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

	public class ParticleSystemProjectReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticleSystemProject";
		}
		
		public override int VERSION
		{
			get { return -1243752411; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A null target is replaced with a new project before the base fields are read.
			if (obj == null) obj = new ParticleSystemProject ();
			base.Read (reader, ref obj);
			var tobj = (ParticleSystemProject)obj;
			{
				// Each list is an Int32 count followed by that many records; a zero or negative
				// count skips the loop and adds nothing.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					ParticleEmitterInstance item = (ParticleEmitterInstance)BinaryContentManager.Singleton.Read(reader) ;
					tobj.EmitterInstances.Add(item);
				}
			}
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					ParticleEmitterPattern item = (ParticleEmitterPattern)BinaryContentManager.Singleton.Read(reader) ;
					tobj.EmitterPatterns.Add(item);
				}
			}
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					ParticlePattern item = (ParticlePattern)BinaryContentManager.Singleton.Read(reader) ;
					tobj.ParticlePatterns.Add(item);
				}
			}
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticleSystemProject)obj;
			// For an empty project, the payload after the base data is three zero Int32 counts, 12
			// bytes.
			writer.Write(tobj.EmitterInstances .Count );
			for(int i = 0; i < tobj.EmitterInstances .Count; i++)
			{
				BinaryContentManager.Singleton.Save(writer, tobj.EmitterInstances [i]);
			}
			writer.Write(tobj.EmitterPatterns .Count );
			for(int i = 0; i < tobj.EmitterPatterns .Count; i++)
			{
				BinaryContentManager.Singleton.Save(writer, tobj.EmitterPatterns [i]);
			}
			writer.Write(tobj.ParticlePatterns .Count );
			for(int i = 0; i < tobj.ParticlePatterns .Count; i++)
			{
				BinaryContentManager.Singleton.Save(writer, tobj.ParticlePatterns [i]);
			}
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticleSystemProject)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticleSystemProjectReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}
