/*
 * Serializes a cutscene action after the CutsceneActionReadWriter fields: a NeedsToBeAlive flag
 * and a list of CharacterVOInfo entries. The list is stored as a 32-bit count followed by each
 * entry, encoded through BinaryContentManager.Singleton. Read adds the entries to VOs in stream
 * order.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using Paris.Game.Data;
using System.IO;

namespace ParisSerializer
{
    public class PlayVoiceOverOnCharacterFromListReadWriter : CutsceneActionReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.PlayVoiceOverOnCharacterFromList";
        }

        public override int VERSION
        {
            get { return -1061296313; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new PlayVoiceOverOnCharacterFromList(); }
            base.Read(reader, ref obj);
            // Read adds to the existing VOs collection rather than replacing it.
            var newObj = (PlayVoiceOverOnCharacterFromList)obj;
            // The flag comes before the count, the same order Write uses; swapping the two on
            // either side would misread the count.
            newObj.NeedsToBeAlive = reader.ReadBoolean();
            { int _c0 = reader.ReadInt32(); for (int _i0 = 0; _i0 < _c0; ++_i0) { var item = (CharacterVOInfo)(object)BinaryContentManager.Singleton.Read(reader); newObj.VOs.Add(item); } }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (PlayVoiceOverOnCharacterFromList)obj;
            writer.Write(newObj.NeedsToBeAlive);
            // An empty VOs list writes only a zero count and no entries.
            writer.Write(newObj.VOs.Count);
            for (int _i0 = 0; _i0 < newObj.VOs.Count; ++_i0) { BinaryContentManager.Singleton.Save(writer, (object)newObj.VOs[_i0], null); }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (PlayVoiceOverOnCharacterFromList)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(PlayVoiceOverOnCharacterFromListReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
