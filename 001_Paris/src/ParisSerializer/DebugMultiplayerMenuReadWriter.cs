/*
 * Serializes a DebugMultiplayerMenu by letting the GameMenu read-writer handle inherited data and
 * then adding HeadingFont and MainFont as 32-bit integers. Read consumes them in the same order
 * Write emits them, and no serializing-scope check applies, so the two integers always follow the
 * base data.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write DebugMultiplayerMenu
    /// </summary>
    public class DebugMultiplayerMenuReadWriter : GameMenuReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.DebugMultiplayerMenu";
        }

        public override int VERSION { get { return -1266667303; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A fresh instance is created when the caller passes null; the ref parameter returns
            // it once base.Read and the two font reads have filled it.
            if (obj == null)
                obj = new CalteRia.Menu.DebugMultiplayerMenu();
            base.Read(reader, ref obj);
            CalteRia.Menu.DebugMultiplayerMenu paris_debugMultiplayerMenu = ((CalteRia.Menu.DebugMultiplayerMenu)obj);


            paris_debugMultiplayerMenu.@HeadingFont = (int)reader.ReadInt32();
            paris_debugMultiplayerMenu.@MainFont = (int)reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.DebugMultiplayerMenu paris_debugMultiplayerMenu = ((CalteRia.Menu.DebugMultiplayerMenu)obj);


            writer.Write(paris_debugMultiplayerMenu.@HeadingFont);
            writer.Write(paris_debugMultiplayerMenu.@MainFont);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.DebugMultiplayerMenu paris_debugMultiplayerMenu = ((CalteRia.Menu.DebugMultiplayerMenu)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Appends this read-writer's assembly-qualified name to whatever the base chain
            // already listed.
            dependencies.Add(typeof(DebugMultiplayerMenuReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
