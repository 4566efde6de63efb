/*
 * Reads and writes an AttackList as a 32-bit item count followed by each AttackStats entry. Every
 * entry is handed to BinaryContentManager.Singleton, so its own registered read-writer encodes it.
 * The base fields come first in both directions.
 */
using CalteRia;
using Paris.Game;
using Paris.Game.System;
using System.IO;

namespace ParisSerializer
{
    public class AttackListReadWriter : BinaryReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.AttackList";
        }

        public override int VERSION
        {
            get { return 532209237; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // The instance is created before base.Read so that the base always receives a non-null
            // object to fill.
            if (obj == null) { obj = new AttackList(); }
            base.Read(reader, ref obj);
            // Entries are appended to Items without clearing it first; a stored count of 0 leaves
            // the list as it was.
            var newObj = (AttackList)obj;
            { int _c0 = reader.ReadInt32(); for (int _i0 = 0; _i0 < _c0; ++_i0) { var item = (AttackStats)(object)BinaryContentManager.Singleton.Read(reader); newObj.Items.Add(item); } }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (AttackList)obj;
            // The count goes first so that Read knows how many entries to pull back before it
            // starts.
            writer.Write(newObj.Items.Count);
            for (int _i0 = 0; _i0 < newObj.Items.Count; ++_i0) { BinaryContentManager.Singleton.Save(writer, (object)newObj.Items[_i0], null); }
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (AttackList)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(AttackListReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
