/*
 * Converts a PlayerCast to and from a binary stream on top of the
 * BasicGameObjectCutsceneCastReadWriter format. The base cast fields come first, followed by a
 * single PlayerID value.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class PlayerCastReadWriter : BasicGameObjectCutsceneCastReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.PlayerCast";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1770672287;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new PlayerCast();

            // Fills the inherited cast fields first, matching the order Write uses, so that
            // PlayerID is read from the right position.
            base.Read(reader, ref obj);

            // PlayerID is then taken as one byte, so only values 0 through 255 can come back from
            // the stream.
            PlayerCast d = (PlayerCast)obj;

            // READ

            d.PlayerID = reader.ReadByte();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            PlayerCast d = (PlayerCast)obj;

            // WRITE

            writer.Write(d.PlayerID);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            PlayerCast d = (PlayerCast)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(PlayerCastReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
