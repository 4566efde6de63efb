/*
 * Serializes a puddle renderer object as its GameObject2d fields plus one string, PuddleMap. The
 * string is read or written only when ParisObject.SerializingScope is Instance or All, so outside
 * those scopes the stream holds only base data. GetDependencies appends this writer's
 * assembly-qualified name to the base list.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class PuddleRendererObjectReadWriter : GameObject2dReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Effects.PuddleRendererObject"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)453906575); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Effects.PuddleRendererObject();
			}
			base.Read(reader, ref obj);

			Paris.Game.Effects.PuddleRendererObject t = (Paris.Game.Effects.PuddleRendererObject)obj;
		// Both sides must see the same scope for a given stream, or the string's length prefix is
		// skipped or misread.
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		t.PuddleMap = reader.ReadString();
		}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Effects.PuddleRendererObject t = (Paris.Game.Effects.PuddleRendererObject)obj;
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		// A null PuddleMap is stored as "" and so reads back as an empty string.
		writer.Write(t.PuddleMap ?? "");
		}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Effects.PuddleRendererObject t = (Paris.Game.Effects.PuddleRendererObject)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(PuddleRendererObjectReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
