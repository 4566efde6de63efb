namespace ParisSerializer
{
    using Microsoft.Xna.Framework;
    using Paris;
    using CalteRia;
    using CalteRia.Game;
    using CalteRia.Game.Data;
    using CalteRia.Graphics;
    using CalteRia.Graphics.Animations;
    using Paris.Game.Actor;
    using Paris.Game.Actor.Misc;
    using System.Collections.Generic;
    using System.IO;


    public class TriggerableWarningMarkerReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Misc.TriggerableWarningMarker";
        }

        public override int VERSION => 1536781182;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new TriggerableWarningMarker();
            }

            base.Read(reader, ref obj);
            TriggerableWarningMarker real = (TriggerableWarningMarker)obj;

            // With SerializingScope set to Class, nothing beyond the base data is read here, and
            // Write likewise stores nothing, so both sides must use the same scope.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {



                {
                    // The decoded object is cast to AnimationID; the cast throws if the stream
                    // holds another type at this point.
                    real.CurrentAnimation = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                }




                real.Duration = reader.ReadSingle();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            TriggerableWarningMarker real = (TriggerableWarningMarker)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {




                BinaryContentManager.Singleton.Save(writer, real.CurrentAnimation, null);



                // Duration is the last 4 bytes of this block, after however many bytes the content
                // manager used for the animation.
                writer.Write(real.Duration);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            TriggerableWarningMarker real = (TriggerableWarningMarker)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(TriggerableWarningMarkerReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
