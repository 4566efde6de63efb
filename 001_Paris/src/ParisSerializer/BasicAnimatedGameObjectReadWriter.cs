/*
 * Serializes a BasicAnimatedGameObject: after the base writes its GameObject2d fields, all of this
 * type's own fields form one Instance block. That block is written and read only when the static
 * ParisObject.SerializingScope is All or Instance; under Class scope the record adds nothing
 * beyond the base. Most fields are raw primitives, but the current animation and palette are
 * handed to BinaryContentManager.Singleton, so their encoding is decided there. Any field added
 * must go in the same slot in both Read and Write.
 */
namespace ParisSerializer
{
    public class BasicAnimatedGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.BasicAnimatedGameObject";
        }

        public override int VERSION { get { return -468223265; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject.BasicAnimatedGameObject();
            }

            // If obj was null a fresh BasicAnimatedGameObject was created above, and the base then
            // fills its inherited fields first, matching Write.
            base.Read(reader, ref obj);
            CalteRia.GameObject.BasicAnimatedGameObject target = (CalteRia.GameObject.BasicAnimatedGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Four bytes in R, G, B, A order; opaque red, Color(255, 0, 0, 255), is stored as
                // 255, 0, 0, 255.
                byte AnimationColor_R = reader.ReadByte();
                byte AnimationColor_G = reader.ReadByte();
                byte AnimationColor_B = reader.ReadByte();
                byte AnimationColor_A = reader.ReadByte();
                target.AnimationColor = new Microsoft.Xna.Framework.Color(AnimationColor_R, AnimationColor_G, AnimationColor_B, AnimationColor_A);
                target.AnimationSet = reader.ReadString();
                target.AnimatorOrientation = (CalteRia.Graphics.Playfield.RenderOrientation3D)reader.ReadInt32();
                // The animation and palette IDs are not plain ints here: the content manager's
                // Read returns an object that is cast back, and the cast throws if what it returns
                // is not of that type.
                target.CurrentAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                target.CurrentPalette = (CalteRia.Graphics.Animations.PaletteID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                target.HorizontalFlip = reader.ReadBoolean();
                target.InitialFrame = reader.ReadInt32();
                float ParallaxSpeed_X = reader.ReadSingle();
                float ParallaxSpeed_Y = reader.ReadSingle();
                target.ParallaxSpeed = new Microsoft.Xna.Framework.Vector2(ParallaxSpeed_X, ParallaxSpeed_Y);
                // Rotation is a single float, taken as stored with no range check.
                target.Rotation = reader.ReadSingle();
                target.ShaderPaletteIndex = reader.ReadInt32();
                target.StartVisible = reader.ReadBoolean();
                target.Translucent = reader.ReadBoolean();
                // A second color in the same four-byte R, G, B, A layout as AnimationColor.
                byte TriggeredColor_R = reader.ReadByte();
                byte TriggeredColor_G = reader.ReadByte();
                byte TriggeredColor_B = reader.ReadByte();
                byte TriggeredColor_A = reader.ReadByte();
                target.TriggeredColor = new Microsoft.Xna.Framework.Color(TriggeredColor_R, TriggeredColor_G, TriggeredColor_B, TriggeredColor_A);
                target.UseRandomFrame = reader.ReadBoolean();
                target.VerticalFlip = reader.ReadBoolean();
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.BasicAnimatedGameObject target = (CalteRia.GameObject.BasicAnimatedGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(target.AnimationColor.R); writer.Write(target.AnimationColor.G); writer.Write(target.AnimationColor.B); writer.Write(target.AnimationColor.A);
                writer.Write(target.AnimationSet == null ? "" : target.AnimationSet);
                writer.Write((int)target.AnimatorOrientation);
                // Save is passed null as its third argument for both IDs, as for every value saved
                // through the manager in these reader-writers.
                CalteRia.BinaryContentManager.Singleton.Save(writer, target.CurrentAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, target.CurrentPalette, null);
                writer.Write(target.HorizontalFlip);
                writer.Write(target.InitialFrame);
                writer.Write(target.ParallaxSpeed.X); writer.Write(target.ParallaxSpeed.Y);
                writer.Write(target.Rotation);
                writer.Write(target.ShaderPaletteIndex);
                writer.Write(target.StartVisible);
                writer.Write(target.Translucent);
                writer.Write(target.TriggeredColor.R); writer.Write(target.TriggeredColor.G); writer.Write(target.TriggeredColor.B); writer.Write(target.TriggeredColor.A);
                writer.Write(target.UseRandomFrame);
                // VerticalFlip is the last field; anything appended after it must also be read
                // after the VerticalFlip read.
                writer.Write(target.VerticalFlip);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.BasicAnimatedGameObject target = (CalteRia.GameObject.BasicAnimatedGameObject)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            ret.Add(typeof(BasicAnimatedGameObjectReadWriter).AssemblyQualifiedName);
            // Names the orientation enum stored above as an int, next to this reader-writer's own
            // type.
            ret.Add(typeof(CalteRia.Graphics.Playfield.RenderOrientation3D).AssemblyQualifiedName);
            return ret;
        }
    }
}
