/*
 * Binds the linked CustomGameSummary type to a read/write routine with no data of its own, so its
 * bytes are just the MenuObjectReadWriter layout. Read builds a fresh instance only when handed
 * null, so a caller can fill an existing one. GetDependencies extends the base list with this
 * writer's name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class CustomGameSummaryReadWriter : MenuObjectReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Menu.Control.CustomGameSummary"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1500670086); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Menu.Control.CustomGameSummary();
			}
			// The base consumes its own fields; nothing follows for this type.
			base.Read(reader, ref obj);

			Paris.Game.Menu.Control.CustomGameSummary t = (Paris.Game.Menu.Control.CustomGameSummary)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Menu.Control.CustomGameSummary t = (Paris.Game.Menu.Control.CustomGameSummary)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Menu.Control.CustomGameSummary t = (Paris.Game.Menu.Control.CustomGameSummary)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(CustomGameSummaryReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
