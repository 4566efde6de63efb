/*
 * Associates SurvivalDimensionControlPortalGenerateCutsceneAction with the plain
 * CutsceneActionReadWriter layout. It stores no fields beyond the base ones and contributes only
 * its type name to the dependency list.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using System.IO;

namespace ParisSerializer
{
    public class SurvivalDimensionControlPortalGenerateCutsceneActionReadWriter : CutsceneActionReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.SurvivalDimensionControlPortalGenerateCutsceneAction";
        }

        public override int VERSION
        {
            get { return -954438063; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null obj is replaced with the concrete action before base.Read, so that base.Read
            // fills an instance of this action type.
            if (obj == null) { obj = new SurvivalDimensionControlPortalGenerateCutsceneAction(); }
            base.Read(reader, ref obj);
            var newObj = (SurvivalDimensionControlPortalGenerateCutsceneAction)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            // No extra bytes are written after the base fields, which matches the empty Read.
            base.Write(writer, obj, writeType);
            var newObj = (SurvivalDimensionControlPortalGenerateCutsceneAction)obj;
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (SurvivalDimensionControlPortalGenerateCutsceneAction)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(SurvivalDimensionControlPortalGenerateCutsceneActionReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
