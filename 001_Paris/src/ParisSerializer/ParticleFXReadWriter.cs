/*
 * Extends the GameObject2d serialization with ParticleFX data. After the base fields, the
 * definition list and two settings are read or written only when ParisObject.SerializingScope is
 * All or Class. Read and Write test the scope the same way, so a stream must be read under the
 * scope it was written with. Otherwise these bytes are skipped on one side and consumed on the
 * other, shifting every later field.
 */
using CalteRia;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParisSerializer
{

	public class ParticleFXReadWriter : GameObject2dReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.ParticleFX";
		}
		
		public override int VERSION
		{
			get { return 689882374; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new ParticleFX ();
			base.Read (reader, ref obj);
			var tobj = (ParticleFX)obj;
			// For any other scope nothing is consumed here and Definitions is left as it is.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				// An Int32 count, then that many nested ParticleFXSystemDefinition records, each
				// appended to Definitions.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					ParticleFXSystemDefinition item = (ParticleFXSystemDefinition)BinaryContentManager.Singleton.Read(reader) ;
					tobj.Definitions.Add(item);
				}
			}
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				tobj.StartWithAutoScroll = reader.ReadBoolean();
				tobj.TimeLimit = reader.ReadSingle();
			}
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (ParticleFX)obj;
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				writer.Write(tobj.Definitions .Count );
				for(int i = 0; i < tobj.Definitions .Count; i++)
				{
					BinaryContentManager.Singleton.Save(writer, tobj.Definitions [i]);
				}
			}
			// This is the same scope test as above, kept as a separate block; both blocks must
			// stay in step with Read.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				writer.Write(tobj.StartWithAutoScroll);
				writer.Write(tobj.TimeLimit);
			}
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (ParticleFX)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(ParticleFXReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}
