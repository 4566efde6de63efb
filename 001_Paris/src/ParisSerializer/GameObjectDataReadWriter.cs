/*
 * Round-trips a GameObjectData through a binary stream. Read and Write each handle the base fields
 * first, then the nested GameObject through the shared content manager, then the template string,
 * so both methods must keep that order.
 */
using CalteRia;
using CalteRia.Graphics.Playfield;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ParisSerializer
{
	public class GameObjectDataReadWriter : BinaryReadWriter
	{
		public override string LinkedClass()
		{
			return "CalteRia.Graphics.Playfield.GameObjectData";
		}
		
		public override int VERSION
		{
			get { return -1665158451; }
		}

		public override void Read(BinaryReader reader, ref object obj)
		{
			// A null target is replaced with a fresh instance; otherwise the fields are filled
			// into the object the caller supplied.
			if (obj == null) obj = new GameObjectData ();
			base.Read (reader, ref obj);
			var tobj = (GameObjectData)obj;
			tobj.GameObject = (GameObject2d)BinaryContentManager.Singleton.Read(reader) ;
			tobj.GameObjectTemplate = reader.ReadString();
		}

		public override void BeginWrite(BinaryWriter writer, object obj)
		{
			base.BeginWrite(writer, obj);
			// The base step runs before the object's own BeginWrite hook.
			var tobj = (GameObjectData)obj;tobj.BeginWrite(writer);
		}

		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write (writer, obj, writeType);
			var tobj = (GameObjectData)obj;
			BinaryContentManager.Singleton.Save(writer, tobj.GameObject);
			// Null is written as "", so a null template reads back as an empty string.
			writer.Write(tobj.GameObjectTemplate == null ? "" : tobj.GameObjectTemplate);
		}

		public override List<string> GetDependencies(object obj)
		{
			var tobj = (GameObjectData)obj;
			List<string> r = base.GetDependencies(obj);
			r.Add(typeof(GameObjectDataReadWriter).AssemblyQualifiedName);
			return r;
		}
	}

}
