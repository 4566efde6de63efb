/*
 * Serializes a PlayerSpawnPoint using only the inherited GameObject2d layout; it adds no fields,
 * so its record matches a plain GameObject2d under every scope.
 */
namespace ParisSerializer
{
    public class PlayerSpawnPointReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameObject.PlayerSpawnPoint";
        }

        public override int VERSION { get { return 1473940021; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Creating the PlayerSpawnPoint here before calling the base makes the base fill
                // this type rather than a plain GameObject2d.
                obj = new CalteRia.GameObject.PlayerSpawnPoint();
            }

            base.Read(reader, ref obj);
            CalteRia.GameObject.PlayerSpawnPoint target = (CalteRia.GameObject.PlayerSpawnPoint)obj;
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameObject.PlayerSpawnPoint target = (CalteRia.GameObject.PlayerSpawnPoint)obj;
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameObject.PlayerSpawnPoint target = (CalteRia.GameObject.PlayerSpawnPoint)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            // Only this reader-writer's own type is added to the base list.
            ret.Add(typeof(PlayerSpawnPointReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
