/*
 * Serialises a SpawnGameObjectCutsceneAction on top of
 * BasicSpawnGameObjectCutsceneActionReadWriter, adding only the GameObjectPath string after the
 * base data. GetDependencies appends this reader-writer's assembly-qualified name to the base
 * list.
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
    public class SpawnGameObjectCutsceneActionReadWriter : BasicSpawnGameObjectCutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SpawnGameObjectCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return 528761321;
            }
        }

        /// <summary>
        /// A null obj is swapped for a new SpawnGameObjectCutsceneAction, so base.Read fills the
        /// shared spawn fields on the right type.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.SpawnGameObjectCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.SpawnGameObjectCutsceneAction act = (CalteRia.Cutscenes.SpawnGameObjectCutsceneAction)obj;
            act.GameObjectPath = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.SpawnGameObjectCutsceneAction act = (CalteRia.Cutscenes.SpawnGameObjectCutsceneAction)obj;
            // A null path is written as "" because BinaryWriter rejects null strings. Reading it
            // back gives an empty path, not null.
            if (act.GameObjectPath != null)
            {
                writer.Write(act.GameObjectPath);
            }
            else
            {
                writer.Write("");
            }
        }

        /// <summary>
        /// The list comes from the base call with one name added, so the base entries stay first.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.SpawnGameObjectCutsceneAction act = (CalteRia.Cutscenes.SpawnGameObjectCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.SpawnGameObjectCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
