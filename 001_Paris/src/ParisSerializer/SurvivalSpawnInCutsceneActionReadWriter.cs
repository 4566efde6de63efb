/*
 * Treats SurvivalSpawnInCutsceneAction as a HopCutsceneAction for serialization. Every stored
 * value comes from HopCutsceneActionReadWriter; this class only supplies the concrete instance and
 * its type name.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using System.IO;

namespace ParisSerializer
{
    public class SurvivalSpawnInCutsceneActionReadWriter : HopCutsceneActionReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.SurvivalSpawnInCutsceneAction";
        }

        public override int VERSION
        {
            get { return -234028007; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // The subtype is constructed here, before base.Read, so it keeps its concrete type
            // when the hop read-writer fills it.
            if (obj == null) { obj = new SurvivalSpawnInCutsceneAction(); }
            base.Read(reader, ref obj);
            var newObj = (SurvivalSpawnInCutsceneAction)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (SurvivalSpawnInCutsceneAction)obj;
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (SurvivalSpawnInCutsceneAction)obj;
            // The list ends up with the hop read-writer's dependencies plus this type's name.
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(SurvivalSpawnInCutsceneActionReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
