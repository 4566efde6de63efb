/*
 * Serializes a wheel selection control after the MenuObject fields: an AnimationID passed through
 * BinaryContentManager.Singleton, an options animation string and an Int32 radius. These three
 * values are read and written, in that order, only when ParisObject.SerializingScope is Instance
 * or All; otherwise only base data is in the stream.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class WheelSelectionControlReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Menu.Control.WheelSelectionControl"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1597054821); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Menu.Control.WheelSelectionControl();
			}
			base.Read(reader, ref obj);

			Paris.Game.Menu.Control.WheelSelectionControl t = (Paris.Game.Menu.Control.WheelSelectionControl)obj;
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		// The content manager reads this nested value with its own routine; the result is cast to
		// AnimationID, and that cast fails if the stream yields another type.
		t.InvalidSelection = (CalteRia.Graphics.Animations.AnimationID)(BinaryContentManager.Singleton.Read(reader));
		t.OptionsAnim = reader.ReadString();
		// Radius is the last value, read as four bytes.
		t.Radius = reader.ReadInt32();
		}
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Menu.Control.WheelSelectionControl t = (Paris.Game.Menu.Control.WheelSelectionControl)obj;
		if(ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All)
		{
		// Saved first so that the nested entry's bytes precede OptionsAnim, as Read expects.
		BinaryContentManager.Singleton.Save(writer, t.InvalidSelection, null);
		// A null OptionsAnim is stored as "" and reads back as an empty string.
		writer.Write(t.OptionsAnim ?? "");
		writer.Write(t.Radius);
		}
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Menu.Control.WheelSelectionControl t = (Paris.Game.Menu.Control.WheelSelectionControl)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(WheelSelectionControlReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
