/*
 * Serializes the linked debug level select menu using only DebugLevelSelectReadWriter's layout,
 * with no extra fields. Read makes a new instance when obj is null, then lets the base read into
 * it. Write hands everything to the base. GetDependencies appends this writer's assembly-qualified
 * name to whatever the base reports.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class GameDebugLevelSelectReadWriter : DebugLevelSelectReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Menu.GameDebugLevelSelect"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1308974798); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Menu.GameDebugLevelSelect();
			}
			base.Read(reader, ref obj);

			Paris.Game.Menu.GameDebugLevelSelect t = (Paris.Game.Menu.GameDebugLevelSelect)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Menu.GameDebugLevelSelect t = (Paris.Game.Menu.GameDebugLevelSelect)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			// A null obj passes this cast; an object of another type throws InvalidCastException
			// before the base list is built.
			Paris.Game.Menu.GameDebugLevelSelect t = (Paris.Game.Menu.GameDebugLevelSelect)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(GameDebugLevelSelectReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
