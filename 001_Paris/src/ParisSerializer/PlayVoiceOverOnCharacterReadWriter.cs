/*
 * Serializes a single voice-over cutscene action. After the CutsceneActionReadWriter fields it
 * stores a CharacterID object through BinaryContentManager.Singleton, then a bool, then a string.
 * Read pulls the three values back in the same order Write emits them.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using Paris.Game.Data;
using System.IO;

namespace ParisSerializer
{
    public class PlayVoiceOverOnCharacterReadWriter : CutsceneActionReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.PlayVoiceOverOnCharacter";
        }

        public override int VERSION
        {
            get { return 1516394233; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new PlayVoiceOverOnCharacter(); }
            base.Read(reader, ref obj);
            var newObj = (PlayVoiceOverOnCharacter)obj;
            // Character is decoded by whichever read-writer the content manager resolves for it,
            // so its size in the stream is not fixed here.
            newObj.Character = (CharacterID)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.NeedsToBeAlive = reader.ReadBoolean();
            newObj.VO = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (PlayVoiceOverOnCharacter)obj;
            BinaryContentManager.Singleton.Save(writer, (object)newObj.Character, null);
            writer.Write(newObj.NeedsToBeAlive);
            // A null VO is saved as an empty string, so it reads back as "" rather than null.
            writer.Write(newObj.VO == null ? "" : newObj.VO);
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (PlayVoiceOverOnCharacter)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(PlayVoiceOverOnCharacterReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
