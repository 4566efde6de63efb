/*
 * Reads and writes a TilesetInfo: a length-prefixed array of collision ints, the image size and
 * path, a count-prefixed list of tile animations and the tile size. Unlike the menu read-writers,
 * it derives from BinaryReadWriter and checks no serializing scope, so these fields always follow
 * the base data. Read and Write walk the same fields in the same order.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Graphics.Playfield;
using System;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
    public class TilesetInfoReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Playfield.TilesetInfo";
        }

        public override int VERSION
        {
            get { return 1567429356; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new TilesetInfo();
            }
            base.Read(reader, ref obj);

            TilesetInfo casted = (TilesetInfo)obj;

            // read collisions
            int collisionsLen = reader.ReadInt32();
            // The array is sized from the stored count. For example, a count of 3 followed by 0,
            // 1, 1 gives Collisions = {0, 1, 1}, which takes 16 bytes in all.
            casted.Collisions = new int[collisionsLen];
            for (int i = 0; i < collisionsLen; i++)
            {
                int element = 0;
                element = reader.ReadInt32();
                casted.Collisions[i] = element;
            }

            casted.ImageHeight = reader.ReadInt32();
            casted.ImagePath = reader.ReadString();
            casted.ImageWidth = reader.ReadInt32();

            // read animations
            int tileAnimationsCount = reader.ReadInt32();
            // Each animation is read into a new TileAnimationInfo and appended to the instance's
            // existing TileAnimations list rather than assigned, so Read needs that list to exist
            // already.
            for (int i = 0; i < tileAnimationsCount; i++)
            {
                TileAnimationInfo element = new TileAnimationInfo();
                element.Delay = reader.ReadSingle();
                element.FrameCount = reader.ReadInt32();
                element.Name = reader.ReadString();
                int elementSizeW = reader.ReadInt32();
                int elementSizeH = reader.ReadInt32();
                // Size is stored as two ints, width then height, matching Size.X and Size.Y in
                // Write.
                element.Size = new Point(elementSizeW, elementSizeH);
                element.TileIndex = reader.ReadInt32();
                casted.TileAnimations.Add(element);
            }

            casted.TileSize = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            TilesetInfo casted = (TilesetInfo)obj;

            // write collisions
            writer.Write(casted.Collisions.Length);
            for (int i = 0; i < casted.Collisions.Length; i++)
            {
                writer.Write(casted.Collisions[i]);
            }

            writer.Write(casted.ImageHeight);
            // A null ImagePath, like a null animation Name below, is written as "", so it reads
            // back empty rather than null.
            writer.Write(casted.ImagePath == null ? "" : casted.ImagePath);
            writer.Write(casted.ImageWidth);

            // write animations
            writer.Write(casted.TileAnimations.Count);
            // Each animation is written as float, int, length-prefixed string, int, int and int,
            // in the order Read consumes them.
            for (int i = 0; i < casted.TileAnimations.Count; i++)
            {
                writer.Write(casted.TileAnimations[i].Delay);
                writer.Write(casted.TileAnimations[i].FrameCount);
                writer.Write(casted.TileAnimations[i].Name == null ? "" : casted.TileAnimations[i].Name);
                writer.Write(casted.TileAnimations[i].Size.X);
                writer.Write(casted.TileAnimations[i].Size.Y);
                writer.Write(casted.TileAnimations[i].TileIndex);
            }

            writer.Write(casted.TileSize);
        }

        public override List<string> GetDependencies(object obj)
        {
            TilesetInfo casted = (TilesetInfo)obj;
            List<string> depList = base.GetDependencies(obj);
            // Appends this read-writer's type name to the base dependency list.
            depList.Add(typeof(TilesetInfoReadWriter).AssemblyQualifiedName);
            return depList;
        }
    }
}
