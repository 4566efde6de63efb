/*
 * Converts a Playfield to and from a binary stream: a version number, the HasMiniMap and Is3D
 * flags, a 16-bit layer count, then each layer through the read-writer for its type. Reading looks
 * up a type reader per layer and, for 3D data at version 1 only, reads a stored heightmap; writing
 * emits version 3 and no heightmap.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace CalteRia.Graphics.Playfield
{
    public class PlayfieldReadWriter : BinaryReadWriter
    {
        public const int PLAYFIELDVERSION = 3;

        public override string LinkedClass()
        {
            return typeof(Playfield).FullName;
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            global::CalteRia.Graphics.Playfield.Playfield playfield = new Playfield();

            var version = reader.ReadInt32();

            playfield.HasMiniMap = reader.ReadBoolean();
            playfield.Is3D = reader.ReadBoolean();

            var layerCount = reader.ReadInt16();

            for (int i = 0; i < layerCount; i++)
            {
                var tempReader = global::CalteRia.BinaryContentManager.Singleton.ReadTypeReader(reader);
                object tempObj = null;
                tempReader.Read(reader, ref tempObj);

                // A first tile layer whose tileset is not the collision kit is skipped rather than
                // added, so the list starts with that layer only when it is the collision layer.
                if (tempObj is TileLayer && i == 0)
                {
                    TileLayer tileLayer = (TileLayer)tempObj;
                    if (tileLayer.TilesetFilename != Playfield.COLLISION_KIT)
                        continue;
                }

                playfield.LayerList.Add((global::CalteRia.Graphics.Playfield.Layer)tempObj);
            }

            // Only version 1 data carries a heightmap; other versions leave Heightmap null until
            // Init or UpdateCollision builds it.
            if (playfield.Is3D && version == 1)
            {
                // Read in the heightmap and flags
                int heightY = reader.ReadInt32();
                int heightX = reader.ReadInt32();

                if (heightY > 0)
                {
                    playfield.Heightmap = new Physic.HeightmapInfo[heightY][];
                    for (int y = 0; y < heightY; y++)
                    {
                        playfield.Heightmap[y] = new Physic.HeightmapInfo[heightX];
                        for (int x = 0; x < heightX; x++)
                        {
                            playfield.Heightmap[y][x] = Physic.HeightmapInfo.Read(reader, version);
                        }
                    }
                }
            }

            obj = playfield;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            writer.Write(PLAYFIELDVERSION);

            var playfield = (global::CalteRia.Graphics.Playfield.Playfield)obj;

            writer.Write(playfield.HasMiniMap);
            writer.Write(playfield.Is3D);
            // Stored as 16 bits to match the ReadInt16 on load.
            writer.Write((short)playfield.LayerList.Count);

            foreach (var layer in playfield.LayerList)
            {
                var tempReader = global::CalteRia.BinaryContentManager.Singleton.FindCreateReadWriter(layer.ContentType);
                tempReader.Write(writer, layer, writeType);
            }
        }
    }
}
