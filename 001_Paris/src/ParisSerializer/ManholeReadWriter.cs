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
    using System.Collections.Generic;
    using System.IO;


    public class ManholeReadWriter : HazardReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.Manhole";
        }

        public override int VERSION => 1217276957;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Manhole();
            }

            // Base fields come first in the stream, so base.Read must finish before this class's
            // fields are read.
            base.Read(reader, ref obj);
            Manhole real = (Manhole)obj;

            // Under Class or All scope the block takes 8 bytes per vector, 1 for the bool and at
            // least 1 for the string's length prefix: 18 bytes or more.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {


                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.Reach = new Vector2(temp_X, temp_Y);
                }




                {
                    float temp_X = reader.ReadSingle();
                    float temp_Y = reader.ReadSingle();
                    real.ReachOffset = new Vector2(temp_X, temp_Y);
                }




                real.ShowBubble = reader.ReadBoolean();




                real.SpeechBubbleLocPrefix = reader.ReadString();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Manhole real = (Manhole)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                writer.Write(real.Reach.X);
                writer.Write(real.Reach.Y);



                writer.Write(real.ReachOffset.X);
                writer.Write(real.ReachOffset.Y);



                writer.Write(real.ShowBubble);



                // Null is stored as an empty string, so after a round trip the property holds ""
                // rather than null.
                writer.Write(real.SpeechBubbleLocPrefix == null ? "" : real.SpeechBubbleLocPrefix);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Manhole real = (Manhole)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(ManholeReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
