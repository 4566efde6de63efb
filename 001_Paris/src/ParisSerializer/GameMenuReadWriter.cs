/*
 * Serializes a GameMenu as a count-prefixed list of menu objects, with each element's encoding
 * delegated to BinaryContentManager.Singleton. Unlike the game-object reader-writers, it does not
 * check ParisObject.SerializingScope, so the list is present in every record. Each Begin and End
 * read and write hook calls the base hook first and then forwards to the matching method on the
 * GameMenu itself.
 */
namespace ParisSerializer
{
    public class GameMenuReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.GameMenu";
        }

        public override int VERSION { get { return -793473301; } }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.GameMenu();
            }

            base.Read(reader, ref obj);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            // The count written by Write tells how many elements follow; a count of zero reads
            // nothing more.
            int sequenceSize__ObjectList = reader.ReadInt32();
            for (int i = 0; i < sequenceSize__ObjectList; ++i)
            {
                CalteRia.MenuObject asproperty = (CalteRia.MenuObject)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // Loaded items are appended, so an obj passed in with entries already in
                // ObjectList keeps them ahead of the loaded ones.
                target.ObjectList.Add(asproperty);
            }
        }

        public override void BeginWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.BeginWrite(writer, obj);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            // The menu's own BeginWrite runs only after the base hook has done its work.
            target.BeginWrite(writer);
        }

        public override void EndWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.EndWrite(writer, obj);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            target.EndWrite(writer);
        }

        public override void BeginRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.BeginRead(reader, ref obj);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            target.BeginRead(reader);
        }

        public override void EndRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.EndRead(reader, ref obj);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            target.EndRead(reader);
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            // Count first, then each item through the manager in list order, which is the order
            // Read appends them.
            writer.Write(target.ObjectList.Count); for (int i = 0; i < target.ObjectList.Count; ++i) { CalteRia.BinaryContentManager.Singleton.Save(writer, target.ObjectList[i], null); }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            CalteRia.GameMenu target = (CalteRia.GameMenu)obj;
            System.Collections.Generic.List<string> ret = base.GetDependencies(obj);
            ret.Add(typeof(GameMenuReadWriter).AssemblyQualifiedName);
            return ret;
        }
    }
}
