/*
 * Serializes an AddTileObject to and from a binary stream by first delegating the inherited
 * GameObject2d fields to the base reader-writer and then handling its own two fields. Those two
 * fields are the tile type as an int and the zone as four ints. They are only touched when the
 * shared static ParisObject.SerializingScope is All or Instance, so reader and writer must run
 * under the same scope to stay aligned.
 */
namespace ParisSerializer
{
    public class AddTileObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.AddTileObject";
        }

        public override int VERSION { get { return 1488528163; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameObject.AddTileObject();
            }

            // Base fields come first in the stream because Write also calls its base first;
            // reversing either side misaligns every later read.
            base.Read(reader, ref obj);
            CalteRia.GameObject.AddTileObject target = (CalteRia.GameObject.AddTileObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // The enum travels as its int value, so renumbering TileIds members changes what
                // stored data decodes to.
                target.TileType = (CalteRia.Physic.TileIds)reader.ReadInt32();
                int Zone_X = reader.ReadInt32();
                int Zone_Y = reader.ReadInt32();
                int Zone_Width = reader.ReadInt32();
                int Zone_Height = reader.ReadInt32();
                // The four ints arrive in the order Write emits them: a zone at (16, 32) sized 64
                // by 8 is stored as 16, 32, 64, 8.
                target.Zone = new Microsoft.Xna.Framework.Rectangle(Zone_X, Zone_Y, Zone_Width, Zone_Height);
            }
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.AddTileObject target = (CalteRia.GameObject.AddTileObject)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write((int)target.TileType);
                writer.Write(target.Zone.X); writer.Write(target.Zone.Y); writer.Write(target.Zone.Width); writer.Write(target.Zone.Height);
            }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.AddTileObject target = (CalteRia.GameObject.AddTileObject)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            // Appends this reader-writer's type and the TileIds enum, both as assembly-qualified
            // names, to the list the base already collected.
            ret.Add(typeof(AddTileObjectReadWriter).AssemblyQualifiedName);
            ret.Add(typeof(CalteRia.Physic.TileIds).AssemblyQualifiedName);
            return ret;
        }
    }
}
