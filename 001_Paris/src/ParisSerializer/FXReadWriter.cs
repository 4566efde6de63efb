/*
 * Saves and loads the FX-specific fields on top of what AnimatedGameObjectReadWriter handles, but
 * only while the shared static ParisObject.SerializingScope is All or Class. Under any other
 * scope, both Read and Write skip these fields entirely. A stream must therefore be read under the
 * same scope it was written with.
 */
using CalteRia.Effects;
using CalteRia;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
	public class FXReadWriter : AnimatedGameObjectReadWriter
	{
		public override string LinkedClass() { return typeof(FX).FullName; }
		public override int VERSION { get { return -1439737009; } }

		public override void Read(System.IO.BinaryReader reader, ref object obj)
		{
			if (obj == null) obj = new FX();
			base.Read(reader, ref obj);
			FX fx = obj as FX;
			// The same scope test guards Write, which keeps the two sides in step. Outside All or
			// Class, the fields keep whatever values the object already had.
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				fx.DieOnAnimationFinish = reader.ReadBoolean();
				fx.DieOnTimeLimit = reader.ReadBoolean();
				float v_99 = reader.ReadSingle();
				float v_100 = reader.ReadSingle();
				fx.ParallaxFactor = new Vector2(v_99, v_100);
				fx.Persistent = reader.ReadBoolean();
				// The animation is a nested object handled by BinaryContentManager. If the stream
				// holds some other type there, the as cast leaves StartAnimation null.
				fx.StartAnimation = CalteRia.BinaryContentManager.Singleton.Read(reader) as CalteRia.Graphics.Animations.AnimationID;
				fx.TimeLimitMax = reader.ReadSingle();
				fx.TimeLimitMin = reader.ReadSingle();
			}
		}

		public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType = true)
		{
			base.Write(writer, obj, writeType);
			FX fx = obj as FX;
			if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
			{
				writer.Write(fx.DieOnAnimationFinish);
				writer.Write(fx.DieOnTimeLimit);
				writer.Write(fx.ParallaxFactor.X);
				writer.Write(fx.ParallaxFactor.Y);
				writer.Write(fx.Persistent);
				CalteRia.BinaryContentManager.Singleton.Save(writer, fx.StartAnimation);
				writer.Write(fx.TimeLimitMax);
				writer.Write(fx.TimeLimitMin);
			}
		}

		public override System.Collections.Generic.List<string> GetDependencies(object obj)
		{
			FX fx = obj as FX;
			System.Collections.Generic.List<string> dependencyList = base.GetDependencies(obj);
			dependencyList.Add(typeof(FXReadWriter).AssemblyQualifiedName);
			return dependencyList;
		}
	}
}
