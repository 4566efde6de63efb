/*
 * Serializes a TextureGameObject. The base writes its GameObject2d fields, then this type's crop
 * rectangle, flips, origin, parallax, rotation, two colors, texture path and translucency follow
 * as one Instance block. That block is read and written only when the static
 * ParisObject.SerializingScope is All or Instance; under Class scope the record holds only base
 * fields. The field order in Read is a fixed contract with Write, and a single swapped pair would
 * shift every later value.
 */
namespace ParisSerializer
{
    public class TextureGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.TextureGameObject";
        }

        public override int VERSION { get { return 877586955; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject.TextureGameObject();
            }

            base.Read(reader, ref obj);
            CalteRia.GameObject.TextureGameObject target = (CalteRia.GameObject.TextureGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Crop position, then crop size, each as two floats with X before Y.
                float CropPos_X = reader.ReadSingle();
                float CropPos_Y = reader.ReadSingle();
                target.CropPos = new Microsoft.Xna.Framework.Vector2(CropPos_X, CropPos_Y);
                float CropSize_X = reader.ReadSingle();
                float CropSize_Y = reader.ReadSingle();
                target.CropSize = new Microsoft.Xna.Framework.Vector2(CropSize_X, CropSize_Y);
                target.HorizontalFlip = reader.ReadBoolean();
                // Origin and ParallaxSpeed follow the same two-float X, Y layout.
                float Origin_X = reader.ReadSingle();
                float Origin_Y = reader.ReadSingle();
                target.Origin = new Microsoft.Xna.Framework.Vector2(Origin_X, Origin_Y);
                float ParallaxSpeed_X = reader.ReadSingle();
                float ParallaxSpeed_Y = reader.ReadSingle();
                target.ParallaxSpeed = new Microsoft.Xna.Framework.Vector2(ParallaxSpeed_X, ParallaxSpeed_Y);
                target.Rotation = reader.ReadSingle();
                // Texture tint as four bytes; Color(255, 255, 255, 255) is stored as 255, 255,
                // 255, 255.
                byte TextureColor_R = reader.ReadByte();
                byte TextureColor_G = reader.ReadByte();
                byte TextureColor_B = reader.ReadByte();
                byte TextureColor_A = reader.ReadByte();
                target.TextureColor = new Microsoft.Xna.Framework.Color(TextureColor_R, TextureColor_G, TextureColor_B, TextureColor_A);
                // BinaryReader.ReadString expects the length-prefixed UTF-8 form that
                // BinaryWriter.Write(string) produces; a null path was written as empty and
                // returns as "".
                target.TexturePath = reader.ReadString();
                target.Translucent = reader.ReadBoolean();
                // Second color in the same R, G, B, A byte order as TextureColor.
                byte TriggeredColor_R = reader.ReadByte();
                byte TriggeredColor_G = reader.ReadByte();
                byte TriggeredColor_B = reader.ReadByte();
                byte TriggeredColor_A = reader.ReadByte();
                target.TriggeredColor = new Microsoft.Xna.Framework.Color(TriggeredColor_R, TriggeredColor_G, TriggeredColor_B, TriggeredColor_A);
                target.VerticalFlip = reader.ReadBoolean();
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.TextureGameObject target = (CalteRia.GameObject.TextureGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Each vector is split into X and Y floats so Read can rebuild it component by
                // component.
                writer.Write(target.CropPos.X); writer.Write(target.CropPos.Y);
                writer.Write(target.CropSize.X); writer.Write(target.CropSize.Y);
                writer.Write(target.HorizontalFlip);
                writer.Write(target.Origin.X); writer.Write(target.Origin.Y);
                writer.Write(target.ParallaxSpeed.X); writer.Write(target.ParallaxSpeed.Y);
                writer.Write(target.Rotation);
                writer.Write(target.TextureColor.R); writer.Write(target.TextureColor.G); writer.Write(target.TextureColor.B); writer.Write(target.TextureColor.A);
                // Writing "" in place of null keeps BinaryWriter from being handed a null string.
                writer.Write(target.TexturePath == null ? "" : target.TexturePath);
                writer.Write(target.Translucent);
                writer.Write(target.TriggeredColor.R); writer.Write(target.TriggeredColor.G); writer.Write(target.TriggeredColor.B); writer.Write(target.TriggeredColor.A);
                writer.Write(target.VerticalFlip);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.TextureGameObject target = (CalteRia.GameObject.TextureGameObject)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            // Only this reader-writer's type is added; no enum types are stored by this type.
            ret.Add(typeof(TextureGameObjectReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
