/*
 * Serializes the linked cutscene action purely through PlayAnimationCutsceneActionReadWriter,
 * adding no fields. Read fills the object it is given, or a new one when that is null. Write
 * passes writer, object and writeType straight to the base. GetDependencies returns the base list
 * plus this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class DoLevelCompleteActionCutsceneActionReadWriter : PlayAnimationCutsceneActionReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.DoLevelCompleteActionCutsceneAction"; 
		}
		
		public override int VERSION
		{
			// The same constant is returned on every call.
			get { return unchecked((int)-403807823); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.DoLevelCompleteActionCutsceneAction();
			}
			// All bytes for this type come from the base class, so changing the base layout
			// changes this type's layout too.
			base.Read(reader, ref obj);

			Paris.Game.DoLevelCompleteActionCutsceneAction t = (Paris.Game.DoLevelCompleteActionCutsceneAction)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.DoLevelCompleteActionCutsceneAction t = (Paris.Game.DoLevelCompleteActionCutsceneAction)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.DoLevelCompleteActionCutsceneAction t = (Paris.Game.DoLevelCompleteActionCutsceneAction)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(DoLevelCompleteActionCutsceneActionReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
