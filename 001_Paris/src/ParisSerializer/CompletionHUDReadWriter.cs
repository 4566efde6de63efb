/*
 * Adds no fields of its own to the binary form of the linked CompletionHUD type. Read creates an
 * instance when given null and lets ParisObjectReadWriter consume the stream, Write defers wholly
 * to the base, and GetDependencies extends the base list with this writer's assembly-qualified
 * name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class CompletionHUDReadWriter : ParisObjectReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Menu.CompletionHUD"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)1613071904); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Menu.CompletionHUD();
			}
			// Nothing is read after the base fields, so the stream for this type is exactly the
			// base layout.
			base.Read(reader, ref obj);

			Paris.Game.Menu.CompletionHUD t = (Paris.Game.Menu.CompletionHUD)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Menu.CompletionHUD t = (Paris.Game.Menu.CompletionHUD)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Menu.CompletionHUD t = (Paris.Game.Menu.CompletionHUD)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(CompletionHUDReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
