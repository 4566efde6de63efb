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


    public class MetalheadGroundDudReadWriter : BreakableReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Actor.MetalheadGroundDud";
        }

        public override int VERSION => 877402749;

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new MetalheadGroundDud();
            }

            base.Read(reader, ref obj);
            MetalheadGroundDud real = (MetalheadGroundDud)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {




                real.DeflectFXPath = reader.ReadString();




                real.DeflectProjectileAttack = reader.ReadString();





                {
                    // The object decoded by the content manager is cast to AnimationID, and the
                    // cast throws if the stream at this point decodes to another type.
                    real.SpawnAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                }




                // Last value of the block, read with ReadSingle to match the 4-byte float Write
                // emits.
                real.TimeToDetonate = reader.ReadSingle();




            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            MetalheadGroundDud real = (MetalheadGroundDud)obj;

            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {



                // Null paths go out as "", so a read gives back an empty string, never null.
                writer.Write(real.DeflectFXPath == null ? "" : real.DeflectFXPath);



                writer.Write(real.DeflectProjectileAttack == null ? "" : real.DeflectProjectileAttack);




                BinaryContentManager.Singleton.Save(writer, real.SpawnAnim, null);



                writer.Write(real.TimeToDetonate);



            }
        }

        public override List<string> GetDependencies(object obj)
        {
            MetalheadGroundDud real = (MetalheadGroundDud)obj;

            List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MetalheadGroundDudReadWriter).AssemblyQualifiedName);

            return result;
        }
    }
}
