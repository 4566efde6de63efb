/*
 * Stores one player's score entry and copies it to and from a binary stream for transfer.
 */
using System.IO;


using Paris;

namespace Paris.Game
{
    public class PlayerScoreItem
    {
        public string DisplayName;
        public string CharacterInternalName;
        public byte PaletteID;
        public int Score;

        public void WritePacket(BinaryWriter writer)
        {
            writer.Write(DisplayName);
            writer.Write(CharacterInternalName);
            writer.Write(Score);
            writer.Write(PaletteID);
        }

        /// <summary>
        /// Reads fields in exactly the order WritePacket writes them, score before palette;
        /// changing either method's order alone misreads the stream.
        /// </summary>
        public void ReadPacket(BinaryReader reader)
        {
            DisplayName = reader.ReadString();
            CharacterInternalName = reader.ReadString();
            Score = reader.ReadInt32();
            PaletteID = reader.ReadByte();
        }
    }
}
