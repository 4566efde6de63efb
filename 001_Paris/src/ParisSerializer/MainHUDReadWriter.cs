/*
 * Serializes the MainHUD purely through GameHUDReadWriter, adding no fields. Read creates the
 * object when obj is null, otherwise fills the one supplied, and the base reads every byte. Write
 * defers to the base. GetDependencies appends this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class MainHUDReadWriter : GameHUDReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.HUD.MainHUD"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1921887200); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.HUD.MainHUD();
			}
			base.Read(reader, ref obj);

			Paris.Game.HUD.MainHUD t = (Paris.Game.HUD.MainHUD)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.HUD.MainHUD t = (Paris.Game.HUD.MainHUD)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.HUD.MainHUD t = (Paris.Game.HUD.MainHUD)obj;
			List<string> dependencies = base.GetDependencies(obj);
			// Each writer in the chain adds its own name, so the list grows by one per level.
			dependencies.Add(typeof(MainHUDReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
