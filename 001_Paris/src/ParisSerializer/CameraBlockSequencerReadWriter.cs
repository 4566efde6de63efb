/*
 * Reads and writes a Paris.Game.Triggers.CameraBlockSequencer by deferring wholly to the
 * GameObject2dReadWriter base. Read creates the object when none is passed in and lets the base
 * fill it, and Write hands the object to the base. No fields of this type go into the stream.
 */
using CalteRia;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class CameraBlockSequencerReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Triggers.CameraBlockSequencer";
        }

        public override int VERSION
        {
            get { return -713284930; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.Triggers.CameraBlockSequencer();
            base.Read(reader, ref obj);

            Paris.Game.Triggers.CameraBlockSequencer instancedObj = (Paris.Game.Triggers.CameraBlockSequencer)obj;

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Triggers.CameraBlockSequencer instancedObj = (Paris.Game.Triggers.CameraBlockSequencer)obj;

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Triggers.CameraBlockSequencer instancedObj = (Paris.Game.Triggers.CameraBlockSequencer)obj;
            List<string> paths = base.GetDependencies(obj);
            // Adds this read-writer's assembly-qualified type name to whatever dependency list the
            // base returns.
            paths.Add(typeof(CameraBlockSequencerReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
