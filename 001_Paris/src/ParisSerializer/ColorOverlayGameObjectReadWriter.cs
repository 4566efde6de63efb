/*
 * Serializes a ColorOverlayGameObject as its GameObject2d record followed by one color. That
 * color, InitialAmbientColor, sits in the Instance block, so it is read and written only when the
 * static ParisObject.SerializingScope is All or Instance. Under Class scope the record holds just
 * the base fields.
 */
namespace ParisSerializer
{
    public class ColorOverlayGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.ColorOverlayGameObject";
        }

        public override int VERSION { get { return -1316315871; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject.ColorOverlayGameObject();
            }

            // Inherited fields are read first to match the base-first order in Write.
            base.Read(reader, ref obj);
            CalteRia.GameObject.ColorOverlayGameObject target = (CalteRia.GameObject.ColorOverlayGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Four single bytes in R, G, B, A order; a half-transparent black, Color(0, 0, 0,
                // 128), is stored as 0, 0, 0, 128.
                byte InitialAmbientColor_R = reader.ReadByte();
                byte InitialAmbientColor_G = reader.ReadByte();
                byte InitialAmbientColor_B = reader.ReadByte();
                byte InitialAmbientColor_A = reader.ReadByte();
                target.InitialAmbientColor = new Microsoft.Xna.Framework.Color(InitialAmbientColor_R, InitialAmbientColor_G, InitialAmbientColor_B, InitialAmbientColor_A);
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.ColorOverlayGameObject target = (CalteRia.GameObject.ColorOverlayGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Writes the same four components in the same order the Read above expects them.
                writer.Write(target.InitialAmbientColor.R); writer.Write(target.InitialAmbientColor.G); writer.Write(target.InitialAmbientColor.B); writer.Write(target.InitialAmbientColor.A);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.ColorOverlayGameObject target = (CalteRia.GameObject.ColorOverlayGameObject)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            // Adds only this reader-writer's type name to the list built by the base.
            ret.Add(typeof(ColorOverlayGameObjectReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
