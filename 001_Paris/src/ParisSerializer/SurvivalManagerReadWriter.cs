/*
 * Serializes a Paris.Game.System.SurvivalManager by deferring wholly to the ParisObjectReadWriter
 * base. Read creates a new SurvivalManager when no object is passed in and lets the base fill it,
 * and Write passes straight to the base. No fields of this type are written.
 */
using CalteRia;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalManagerReadWriter : ParisObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.SurvivalManager";
        }

        public override int VERSION
        {
            get { return -328396466; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.SurvivalManager();
            base.Read(reader, ref obj);

            Paris.Game.System.SurvivalManager instancedObj = (Paris.Game.System.SurvivalManager)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.SurvivalManager instancedObj = (Paris.Game.System.SurvivalManager)obj;

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.SurvivalManager instancedObj = (Paris.Game.System.SurvivalManager)obj;
            List<string> paths = base.GetDependencies(obj);
            // Adds this read-writer's assembly-qualified name to the list built by the base.
            paths.Add(typeof(SurvivalManagerReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
