/*
 * Gives the HowToPlay HUD a binary form identical to GameHUDReadWriter's, with no fields of its
 * own. Read allocates an instance only when obj is null and then reads base data into it. Write
 * calls the base alone. GetDependencies adds this writer's name to the base list.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class HowToPlayReadWriter : GameHUDReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.HUD.HowToPlay"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1233843822); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.HUD.HowToPlay();
			}
			// Nothing follows the base fields in the stream.
			base.Read(reader, ref obj);

			Paris.Game.HUD.HowToPlay t = (Paris.Game.HUD.HowToPlay)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.HUD.HowToPlay t = (Paris.Game.HUD.HowToPlay)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.HUD.HowToPlay t = (Paris.Game.HUD.HowToPlay)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(HowToPlayReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
