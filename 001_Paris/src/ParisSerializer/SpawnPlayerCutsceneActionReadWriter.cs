/*
 * Handles SpawnPlayerCutsceneAction, which adds no fields of its own. Read and Write only delegate
 * to BasicSpawnGameObjectCutsceneActionReadWriter, and GetDependencies adds this reader-writer's
 * assembly-qualified name to the base list.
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
    public class SpawnPlayerCutsceneActionReadWriter : BasicSpawnGameObjectCutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SpawnPlayerCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -220128258;
            }
        }

        /// <summary>
        /// Creating the instance here when obj is null makes base.Read populate a
        /// SpawnPlayerCutsceneAction. The later cast only confirms the type and throws
        /// InvalidCastException for any other object.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.SpawnPlayerCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.SpawnPlayerCutsceneAction act = (CalteRia.Cutscenes.SpawnPlayerCutsceneAction)obj;
        }

        /// <summary>
        /// Nothing is written after the base data, so the bytes produced are exactly the base
        /// layout.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.SpawnPlayerCutsceneAction act = (CalteRia.Cutscenes.SpawnPlayerCutsceneAction)obj;
        }

        /// <summary>
        /// The name is appended after whatever the base list already holds.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.SpawnPlayerCutsceneAction act = (CalteRia.Cutscenes.SpawnPlayerCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.SpawnPlayerCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
