/*
 * Serialises a Paris.Game.Menu.WorldMapPathPiece after its GameObject2dReadWriter base: a
 * free-form end point, the path type, a reveal-object name, a size and a blimp flag. Write emits
 * them in that order only when ParisObject.SerializingScope is Instance or All, and Read must see
 * the same scope to consume them.
 */
using System.IO;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.System;
using static CalteRia.GameObjectAttributes;
using Paris.Game;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
    public class WorldMapPathPieceReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapPathPiece";
        }

        public override int VERSION
        {
            get { return -1982412662; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapPathPiece();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapPathPiece worldMapPathPiece = (Paris.Game.Menu.WorldMapPathPiece)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // The end position is two floats, X then Y, matching the component writes in
                // Write.
                float pX = reader.ReadSingle();
                float pY = reader.ReadSingle();
                worldMapPathPiece.FreeFormEndPosition = new Vector2(pX, pY);
                // The PathType enum comes back from its Int32 value with no check that it names a
                // defined member.
                worldMapPathPiece.Path = (Paris.Game.Menu.WorldMapPathPiece.PathType)reader.ReadInt32();
                // A name written from null is read back as an empty string.
                worldMapPathPiece.PathRevealObject = reader.ReadString();
                worldMapPathPiece.Size = reader.ReadInt32();
                worldMapPathPiece.UseBlimp = reader.ReadBoolean();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapPathPiece worldMapPathPiece = (Paris.Game.Menu.WorldMapPathPiece)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                writer.Write(worldMapPathPiece.FreeFormEndPosition.X);
                writer.Write(worldMapPathPiece.FreeFormEndPosition.Y);
                // The enum is written as an Int32 so Read can cast it back. Reordering or
                // renumbering PathType members changes what stored numbers mean.
                writer.Write((int)worldMapPathPiece.Path);
                writer.Write(worldMapPathPiece.PathRevealObject == null ? "" : worldMapPathPiece.PathRevealObject);
                writer.Write(worldMapPathPiece.Size);
                writer.Write(worldMapPathPiece.UseBlimp);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapPathPiece worldMapPathPiece = (Paris.Game.Menu.WorldMapPathPiece)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(WorldMapPathPieceReadWriter).AssemblyQualifiedName);
            // PathType is listed because its values appear in the stream.
            dependencyList.Add(typeof(Paris.Game.Menu.WorldMapPathPiece.PathType).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
