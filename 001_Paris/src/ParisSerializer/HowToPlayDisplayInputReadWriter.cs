/*
 * Reads and writes the fields of a Paris.Game.Menu.HowToPlayDisplayInput as fixed-size binary
 * values, after whatever the BinaryReadWriter base handles. Read and Write walk the same seven
 * properties in the same order. The stream carries no field names or tags, so any change to one
 * method's order or types must be mirrored in the other. No serializing-scope check is made, so
 * these values are written and read on every call.
 */
using System.IO;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.System;
using static CalteRia.GameObjectAttributes;
using Paris.Game;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
    public class HowToPlayDisplayInputReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.HowToPlayDisplayInput";
        }

        public override int VERSION
        {
            get { return 452241581; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.HowToPlayDisplayInput();
            }
            // Base fields come first in the stream, matching Write, which calls base.Write before
            // its own fields.
            base.Read(reader, ref obj);
            Paris.Game.Menu.HowToPlayDisplayInput howToPlayDisplayInput = (Paris.Game.Menu.HowToPlayDisplayInput)obj;
            // After the base data the record is a float, four Int32 indices, a float and a bool: 4
            // + 16 + 4 + 1 = 25 bytes.
            howToPlayDisplayInput.Delay = reader.ReadSingle();
            howToPlayDisplayInput.DisplayedActionIndex = reader.ReadInt32();
            howToPlayDisplayInput.DisplayedActionIndex2 = reader.ReadInt32();
            howToPlayDisplayInput.DisplayedActionIndex3 = reader.ReadInt32();
            howToPlayDisplayInput.DisplayedActionIndex4 = reader.ReadInt32();
            howToPlayDisplayInput.HoldDuration = reader.ReadSingle();
            howToPlayDisplayInput.WaitUntilHurt = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.HowToPlayDisplayInput howToPlayDisplayInput = (Paris.Game.Menu.HowToPlayDisplayInput)obj;
            writer.Write(howToPlayDisplayInput.Delay);
            writer.Write(howToPlayDisplayInput.DisplayedActionIndex);
            writer.Write(howToPlayDisplayInput.DisplayedActionIndex2);
            writer.Write(howToPlayDisplayInput.DisplayedActionIndex3);
            writer.Write(howToPlayDisplayInput.DisplayedActionIndex4);
            writer.Write(howToPlayDisplayInput.HoldDuration);
            writer.Write(howToPlayDisplayInput.WaitUntilHurt);
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.HowToPlayDisplayInput howToPlayDisplayInput = (Paris.Game.Menu.HowToPlayDisplayInput)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(HowToPlayDisplayInputReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
