/*
 * Serializes the fields shared by every GameObject2d and sits under most of the other
 * reader-writers here, which call it before handling their own fields. The Instance block holds
 * children, id, instance render priority, name, position and start flag. The Class block holds the
 * class render priority. Each block is present only when the static ParisObject.SerializingScope
 * is All or its own scope, and Instance always precedes Class.
 */
namespace ParisSerializer
{
    public class GameObject2dReadWriter : ParisObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject2d";
        }

        public override int VERSION { get { return -824290764; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject2d();
            }

            // The ParisObject base reads before this type's fields, the same order Write uses.
            base.Read(reader, ref obj);
            CalteRia.GameObject2d target = (CalteRia.GameObject2d)obj;
            // Children come first as a count followed by each child through the content manager;
            // they are appended to any children obj already holds.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                { int sequenceSize__Children = reader.ReadInt32(); for (int i = 0; i < sequenceSize__Children; ++i) { CalteRia.GameObject2d asproperty = (CalteRia.GameObject2d)CalteRia.BinaryContentManager.Singleton.Read(reader); target.Children.Add(asproperty); } }
                // The id is stored as its Guid text, and the Guid string constructor throws on
                // malformed text.
                target.Id = new System.Guid(reader.ReadString());
                target.InstanceRenderPriority = (CalteRia.Data.RenderPriorityID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // Name comes back as "" when it was null on write.
                target.Name = reader.ReadString();
                float Position_X = reader.ReadSingle();
                float Position_Y = reader.ReadSingle();
                float Position_Z = reader.ReadSingle();
                // Position is three floats in X, Y, Z order.
                target.Position = new Microsoft.Xna.Framework.Vector3(Position_X, Position_Y, Position_Z);
                target.StartActive = reader.ReadBoolean();
            }

            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                target.ClassRenderPriority = (CalteRia.Data.RenderPriorityID)CalteRia.BinaryContentManager.Singleton.Read(reader);
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject2d target = (CalteRia.GameObject2d)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Count prefix, then one manager-saved entry per child in list order; an empty
                // list writes just 0.
                writer.Write(target.Children.Count); for (int i = 0; i < target.Children.Count; ++i) { CalteRia.BinaryContentManager.Singleton.Save(writer, target.Children[i], null); }
                // Guid.ToString gives the 36-character hyphenated form that the Guid string
                // constructor in Read accepts.
                writer.Write(target.Id.ToString());
                CalteRia.BinaryContentManager.Singleton.Save(writer, target.InstanceRenderPriority, null);
                writer.Write(target.Name == null ? "" : target.Name);
                writer.Write(target.Position.X); writer.Write(target.Position.Y); writer.Write(target.Position.Z);
                writer.Write(target.StartActive);
            }

            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, target.ClassRenderPriority, null);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject2d target = (CalteRia.GameObject2d)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            ret.Add(typeof(GameObject2dReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
