/*
 * Serializes an AnimatedGameObject after the base has handled its GameObject2d fields, splitting
 * its own data into two blocks chosen by the static ParisObject.SerializingScope. The Instance
 * block holds only the start-facing flag. The Class block holds the animation color, set name,
 * orientation, audibility zone and two animation-message flags. With scope All both blocks are
 * present, Instance first, so Read must test the scopes in exactly the order Write does.
 */
namespace ParisSerializer
{
    public class AnimatedGameObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.AnimatedGameObject";
        }

        public override int VERSION { get { return -1160840628; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject.AnimatedGameObject();
            }

            base.Read(reader, ref obj);
            CalteRia.GameObject.AnimatedGameObject target = (CalteRia.GameObject.AnimatedGameObject)obj;
            // Under Class scope this block is absent from the stream, so the first byte read after
            // the base fields belongs to the color below.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                target.FaceRightOnStart = reader.ReadBoolean();
            }

            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                // Color is stored as four raw bytes in R, G, B, A order, matching the single line
                // that writes it in Write.
                byte AnimationColor_R = reader.ReadByte();
                byte AnimationColor_G = reader.ReadByte();
                byte AnimationColor_B = reader.ReadByte();
                byte AnimationColor_A = reader.ReadByte();
                target.AnimationColor = new Microsoft.Xna.Framework.Color(AnimationColor_R, AnimationColor_G, AnimationColor_B, AnimationColor_A);
                // Write stores a null AnimationSet as an empty string, so a round trip returns ""
                // rather than null.
                target.AnimationSet = reader.ReadString();
                // The orientation enum travels as its int value; renumbering RenderOrientation3D
                // members changes how stored data decodes.
                target.AnimatorOrientation = (CalteRia.Graphics.Playfield.RenderOrientation3D)reader.ReadInt32();
                int AudibilityZone_X = reader.ReadInt32();
                int AudibilityZone_Y = reader.ReadInt32();
                int AudibilityZone_Width = reader.ReadInt32();
                int AudibilityZone_Height = reader.ReadInt32();
                // Four ints in X, Y, Width, Height order; for example 0, 0, 320, 240 yields a 320
                // by 240 zone at the origin.
                target.AudibilityZone = new Microsoft.Xna.Framework.Rectangle(AudibilityZone_X, AudibilityZone_Y, AudibilityZone_Width, AudibilityZone_Height);
                target.EnableAnimationMessagesOnStart = reader.ReadBoolean();
                target.ReenableAnimationMessagesOnPlayAnimation = reader.ReadBoolean();
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.AnimatedGameObject target = (CalteRia.GameObject.AnimatedGameObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(target.FaceRightOnStart);
            }

            // The Class block follows the Instance block, mirroring Read; under All scope both are
            // written back to back.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                writer.Write(target.AnimationColor.R); writer.Write(target.AnimationColor.G); writer.Write(target.AnimationColor.B); writer.Write(target.AnimationColor.A);
                writer.Write(target.AnimationSet == null ? "" : target.AnimationSet);
                writer.Write((int)target.AnimatorOrientation);
                writer.Write(target.AudibilityZone.X); writer.Write(target.AudibilityZone.Y); writer.Write(target.AudibilityZone.Width); writer.Write(target.AudibilityZone.Height);
                writer.Write(target.EnableAnimationMessagesOnStart);
                writer.Write(target.ReenableAnimationMessagesOnPlayAnimation);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.AnimatedGameObject target = (CalteRia.GameObject.AnimatedGameObject)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            ret.Add(typeof(AnimatedGameObjectReadWriter).AssemblyQualifiedName);
            // Reports the orientation enum whose int values are stored above, next to this
            // reader-writer's own type name.
            ret.Add(typeof(CalteRia.Graphics.Playfield.RenderOrientation3D).AssemblyQualifiedName);
            return ret;
        }
    }
}
