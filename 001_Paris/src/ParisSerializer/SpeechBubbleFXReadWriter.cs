/*
 * Serializes SpeechBubbleFX using only GameObject2dReadWriter's layout, with no fields added. Read
 * creates an instance when obj is null and fills it through the base, Write delegates to the base,
 * and GetDependencies returns the base list plus this writer's assembly-qualified name.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;

namespace ParisSerializer
{
	public class SpeechBubbleFXReadWriter : GameObject2dReadWriter
	{
		public override string LinkedClass()
		{
			return "Paris.Game.Effects.SpeechBubbleFX"; 
		}
		
		public override int VERSION
		{
			get { return unchecked((int)-1533718574); }
		}
		
		public override void Read(BinaryReader reader, ref object obj)
		{
			if(obj == null)
			{
				obj = new Paris.Game.Effects.SpeechBubbleFX();
			}
			// All bytes for this type are the base's, so nothing is read after this call.
			base.Read(reader, ref obj);

			Paris.Game.Effects.SpeechBubbleFX t = (Paris.Game.Effects.SpeechBubbleFX)obj;
		}
		
		public override void Write(BinaryWriter writer, object obj, bool writeType)
		{
			base.Write(writer, obj, writeType);
			Paris.Game.Effects.SpeechBubbleFX t = (Paris.Game.Effects.SpeechBubbleFX)obj;
		}
		
		public override List<string> GetDependencies(object obj)
		{
			Paris.Game.Effects.SpeechBubbleFX t = (Paris.Game.Effects.SpeechBubbleFX)obj;
			List<string> dependencies = base.GetDependencies(obj);
			dependencies.Add(typeof(SpeechBubbleFXReadWriter).AssemblyQualifiedName);
			return dependencies;
		}
	}
}
