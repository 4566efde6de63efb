/*
 * Converts a PlayMusicCutsceneAction to and from a binary stream. Read and Write both handle the
 * base action fields first, then IntroMusic, Loop and Music in that fixed order. GetDependencies
 * reports the type names this conversion relies on.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using CalteRia.Data;

namespace ParisSerializer
{
    public class PlayMusicCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.PlayMusicCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 1712439450;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new PlayMusicCutsceneAction();

            base.Read(reader, ref obj);

            PlayMusicCutsceneAction d = (PlayMusicCutsceneAction)obj;

            // READ

            d.IntroMusic = reader.ReadString();
            // Loop sits between the two strings as a single byte, so reading the fields in any
            // other order would shift every later field.
            d.Loop = reader.ReadBoolean();
            d.Music = reader.ReadString();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            PlayMusicCutsceneAction d = (PlayMusicCutsceneAction)obj;

            // WRITE

            writer.Write(d.IntroMusic == null ?  "" : d.IntroMusic);
            writer.Write(d.Loop);
            // BinaryWriter throws on a null string, so a missing name is stored as empty and comes
            // back from Read as "" rather than null.
            writer.Write(d.Music == null ?  "" : d.Music);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            PlayMusicCutsceneAction d = (PlayMusicCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(PlayMusicCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
