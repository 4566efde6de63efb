/*
 * Holds one heightmap entry's heights and playfield flag, and converts the entry to and from a
 * binary stream. Read reads PitDetectionHeight only when version is 3 or more and leaves it 0
 * otherwise. Write always emits all four fields, so written data follows the version 3 layout:
 * three Int16 values and then an Int32 flag, 10 bytes in all.
 */
using System.IO;

namespace CalteRia.Physic
{
    public class HeightmapInfo
    {
        public short Height { get; set; } = 0;
        public short PitDetectionHeight { get; set; } = 0;
        public short ScreenSpaceHeight { get; set; } = 0;
        public PlayfieldFlag Flag { get; set; } = PlayfieldFlag.FLOOR;

        public static readonly HeightmapInfo Empty = new HeightmapInfo()
        {
            Flag = PlayfieldFlag.FLOOR,
        };

        public const short PIT_BOTTOM_HEIGHT = -128;

        public static HeightmapInfo Read(BinaryReader reader, int version)
        {
            var heights = new HeightmapInfo();
            heights.Height = reader.ReadInt16();
            if (version >= 3)
            {
                heights.PitDetectionHeight = reader.ReadInt16();
            }
            heights.ScreenSpaceHeight = reader.ReadInt16();
            heights.Flag = (PlayfieldFlag)reader.ReadInt32();
            return heights;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Height);
            writer.Write(PitDetectionHeight);
            writer.Write(ScreenSpaceHeight);
            writer.Write((int)Flag);
        }

        public override string ToString()
        {
            // Gives screen-space height first and then height, so ScreenSpaceHeight 5 and Height
            // 10 produce "5-10-" followed by the flag text.
            return string.Format("{0}-{1}-{2}", ScreenSpaceHeight, Height, Flag.ToString());
        }
    }
}
