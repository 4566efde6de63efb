/*
 * Serializes an AnimatedTrigger by letting the Trigger reader-writer handle all inherited fields
 * and then adding a single string, the animation set name. That string belongs to the Class block,
 * so it is read and written only when the static ParisObject.SerializingScope is All or Class.
 */
namespace ParisSerializer
{
    public class AnimatedTriggerReadWriter : TriggerReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Gameplay.AnimatedTrigger";
        }

        public override int VERSION { get { return -392950430; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Gameplay.AnimatedTrigger();
            }

            // Inherited trigger fields precede the animation set in the stream, matching the
            // base-first call in Write.
            base.Read(reader, ref obj);
            CalteRia.Gameplay.AnimatedTrigger target = (CalteRia.Gameplay.AnimatedTrigger)obj;
            // Under Instance scope this record contributes nothing beyond the base fields.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                target.AnimationSet = reader.ReadString();
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Gameplay.AnimatedTrigger target = (CalteRia.Gameplay.AnimatedTrigger)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                // A null set name is written as an empty string and comes back as "".
                writer.Write(target.AnimationSet == null ? "" : target.AnimationSet);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.Gameplay.AnimatedTrigger target = (CalteRia.Gameplay.AnimatedTrigger)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            ret.Add(typeof(AnimatedTriggerReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
