/*
 * Serializes a TestActor on top of the Actor2dReadWriter base, with two enum fields stored as
 * Int32 and each gated by the static ParisObject.SerializingScope. The instance field is present
 * when the scope is All or Instance, and the class field when it is All or Class. Read and Write
 * apply the same tests, so the scope must match between writing a stream and reading it.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class TestActorReadWriter : Actor2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Test.TestActor";
        }

        public override int VERSION
        {
            get { return -1870804525; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.Test.TestActor();
            base.Read(reader, ref obj);

            Paris.Game.Test.TestActor instancedObj = (Paris.Game.Test.TestActor)obj;
            // With scope Instance, only InstanceTestEnumVar is read, which is four bytes; with
            // All, both fields are read, which is eight bytes. Reading under a different scope
            // than the writer used would misalign everything after this point.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
                instancedObj.InstanceTestEnumVar = (Paris.Game.Test.TestActor.TestEnum)reader.ReadInt32();
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
                instancedObj.ClassTestEnum = (Paris.Game.Test.TestActor.TestEnum)reader.ReadInt32();


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Test.TestActor instancedObj = (Paris.Game.Test.TestActor)obj;
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
                writer.Write((System.Int32)instancedObj.InstanceTestEnumVar);
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)
                writer.Write((System.Int32)instancedObj.ClassTestEnum);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Test.TestActor instancedObj = (Paris.Game.Test.TestActor)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(TestActorReadWriter).AssemblyQualifiedName);
            // The nested TestEnum type is reported along with this read-writer.
            paths.Add(typeof(Paris.Game.Test.TestActor.TestEnum).AssemblyQualifiedName);
            return paths;
        }
    }
}
