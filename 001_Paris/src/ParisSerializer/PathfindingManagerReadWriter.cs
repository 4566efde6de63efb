/*
 * Provides a read-writer for PathfindingManager that adds no data of its own. Read and Write only
 * defer to ParisObjectReadWriter, so the layout after the base data is empty and GetDependencies
 * adds just this type's name.
 */
using CalteRia;
using Paris.Game;
using Paris.Game.System.Pathfinding;
using System.IO;

namespace ParisSerializer
{
    public class PathfindingManagerReadWriter : ParisObjectReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.Pathfinding.PathfindingManager";
        }

        public override int VERSION
        {
            get { return -1216337009; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // Creating a PathfindingManager here ensures that the object base.Read fills is of
            // this concrete type.
            if (obj == null) { obj = new PathfindingManager(); }
            base.Read(reader, ref obj);
            var newObj = (PathfindingManager)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (PathfindingManager)obj;
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (PathfindingManager)obj;
            var objkeys = base.GetDependencies(obj);
            // Only this read-writer's name is added to the dependencies inherited from the base.
            objkeys.Add(typeof(PathfindingManagerReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
