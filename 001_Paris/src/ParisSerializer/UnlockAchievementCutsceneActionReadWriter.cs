/*
 * Serialises an UnlockAchievementCutsceneAction as base action data plus an Int32 AchievementID.
 * Read and Write keep the same order, and GetDependencies appends this reader-writer's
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
    public class UnlockAchievementCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.UnlockAchievementCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1570335411;
            }
        }

        /// <summary>
        /// When obj is null, a new action is created so base.Read fills its inherited fields.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.UnlockAchievementCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.UnlockAchievementCutsceneAction act = (CalteRia.Cutscenes.UnlockAchievementCutsceneAction)obj;
            // A 4-byte signed integer is read with no range check, so any value, including a
            // negative one, is accepted.
            act.AchievementID = reader.ReadInt32();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.UnlockAchievementCutsceneAction act = (CalteRia.Cutscenes.UnlockAchievementCutsceneAction)obj;
            // This must stay the 4-byte integer form that Read expects right after the base data.
            writer.Write(act.AchievementID);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.UnlockAchievementCutsceneAction act = (CalteRia.Cutscenes.UnlockAchievementCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.UnlockAchievementCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
