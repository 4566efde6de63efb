using System.IO;
using CalteRia;

namespace ParisSerializer
{
    /// <summary>
    /// Reader for CharacterID, derived from CollectionIDReadWriter, in the layout of the other
    /// collection IDs (LanguageID, GroupID): the base fields, then the ID string. PlayVoiceOverOnCharacter
    /// and HowToPlaySequence store their characters as CharacterID objects.
    /// </summary>
    public class CharacterIDReadWriter : CollectionIDReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Data.CharacterID";
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new global::Paris.Game.Data.CharacterID();
            }
            base.Read(reader, ref obj);
            global::Paris.Game.Data.CharacterID myObj = (global::Paris.Game.Data.CharacterID)obj;
            myObj.ID = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::Paris.Game.Data.CharacterID myObj = (global::Paris.Game.Data.CharacterID)obj;
            writer.Write(myObj.ID == null ? "" : myObj.ID);
        }
    }
}
