/*
 * Serialises a TeleportCutsceneAction as base action data, a Vector3 Position, and the
 * TargetCastID Guid written as a string. Read and Write keep that order, and GetDependencies adds
 * this reader-writer's assembly-qualified name to the base list.
 */
using System;

using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Cutscenes;
using CalteRia.Game;
using CalteRia.Graphics;

namespace ParisSerializer
{
    public class TeleportCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.TeleportCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return 1514960557;
            }
        }

        /// <summary>
        /// If obj is null, a new action is created before base.Read so the inherited fields are set
        /// on it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.TeleportCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.TeleportCutsceneAction act = (CalteRia.Cutscenes.TeleportCutsceneAction)obj;
            // The position is three 4-byte floats, X, Y, Z, which is 12 bytes in total.
            float PositionX_ = reader.ReadSingle();
            float PositionY_ = reader.ReadSingle();
            float PositionZ_ = reader.ReadSingle();
            act.Position = new Microsoft.Xna.Framework.Vector3(PositionX_, PositionY_, PositionZ_);
            // new Guid(string) throws FormatException when the text is empty or not a Guid. Write
            // emits ToString() output, so its own data parses back.
            act.TargetCastID = new System.Guid(reader.ReadString());
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.TeleportCutsceneAction act = (CalteRia.Cutscenes.TeleportCutsceneAction)obj;
            writer.Write(act.Position.X);
            writer.Write(act.Position.Y);
            writer.Write(act.Position.Z);
            // The 36-character hyphenated Guid text costs 37 bytes with its length prefix.
            writer.Write(act.TargetCastID.ToString());
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.TeleportCutsceneAction act = (CalteRia.Cutscenes.TeleportCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.TeleportCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
