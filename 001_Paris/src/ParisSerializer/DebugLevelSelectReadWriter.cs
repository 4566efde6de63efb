/*
 * Reads and writes the two font settings of a DebugLevelSelect menu on top of the GameMenu
 * read-writer's data. Read and Write each handle the base first, then HeadingFont and MainFont, so
 * the stream holds the inherited data followed by two 32-bit integers. Unlike the control
 * read-writers, these fields are not gated by the serializing scope, so they are always present.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write DebugLevelSelect
    /// </summary>
    public class DebugLevelSelectReadWriter : GameMenuReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.DebugLevelSelect";
        }

        public override int VERSION { get { return -1266667303; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target gets a fresh instance before base.Read runs, so inherited and own
            // fields land in the one object handed back through ref.
            if (obj == null)
                obj = new CalteRia.Menu.DebugLevelSelect();
            base.Read(reader, ref obj);
            CalteRia.Menu.DebugLevelSelect paris_debugLevelSelect = ((CalteRia.Menu.DebugLevelSelect)obj);


            paris_debugLevelSelect.@HeadingFont = (int)reader.ReadInt32();
            paris_debugLevelSelect.@MainFont = (int)reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.DebugLevelSelect paris_debugLevelSelect = ((CalteRia.Menu.DebugLevelSelect)obj);


            writer.Write(paris_debugLevelSelect.@HeadingFont);
            writer.Write(paris_debugLevelSelect.@MainFont);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.DebugLevelSelect paris_debugLevelSelect = ((CalteRia.Menu.DebugLevelSelect)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            dependencies.Add(typeof(DebugLevelSelectReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
