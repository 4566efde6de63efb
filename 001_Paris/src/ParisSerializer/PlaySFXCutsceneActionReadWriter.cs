/*
 * Converts a PlaySFXCutsceneAction to and from a binary stream. It writes the base action fields
 * first and then hands the SndID value to BinaryContentManager.Singleton, which serializes it in
 * its own format.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class PlaySFXCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.PlaySFXCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -209890275;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new PlaySFXCutsceneAction();

            // Base fields are read before SndID because Write puts them first.
            base.Read(reader, ref obj);

            // The SndID read below casts whatever BinaryContentManager returns, so an object of
            // another type there throws InvalidCastException.
            PlaySFXCutsceneAction d = (PlaySFXCutsceneAction)obj;

            // READ

            d.SndID = ((CalteRia.Audio.SoundID)BinaryContentManager.Singleton.Read(reader));
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            PlaySFXCutsceneAction d = (PlaySFXCutsceneAction)obj;

            // WRITE

            BinaryContentManager.Singleton.Save(writer, d.SndID, null);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base list extended with this read-writer's assembly-qualified name.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            PlaySFXCutsceneAction d = (PlaySFXCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(PlaySFXCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
