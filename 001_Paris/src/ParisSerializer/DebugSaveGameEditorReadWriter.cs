/*
 * Persists a DebugSaveGameEditor's HeadingFont and MainFont after the GameMenu read-writer's data.
 * Read and Write call the base first and then handle the two integers in matching order. Neither
 * method checks ParisObject.SerializingScope, so the fields are written and read whatever that
 * scope is.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write DebugSaveGameEditor
    /// </summary>
    public class DebugSaveGameEditorReadWriter : GameMenuReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.DebugSaveGameEditor";
        }

        public override int VERSION { get { return -1266667303; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // With no existing object a new one is built, so base.Read can fill inherited fields
            // into the same instance the caller receives.
            if (obj == null)
                obj = new CalteRia.Menu.DebugSaveGameEditor();
            base.Read(reader, ref obj);
            CalteRia.Menu.DebugSaveGameEditor paris_debugSaveGameEditor = ((CalteRia.Menu.DebugSaveGameEditor)obj);


            paris_debugSaveGameEditor.@HeadingFont = (int)reader.ReadInt32();
            paris_debugSaveGameEditor.@MainFont = (int)reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.DebugSaveGameEditor paris_debugSaveGameEditor = ((CalteRia.Menu.DebugSaveGameEditor)obj);


            // The write order here must stay HeadingFont then MainFont, because Read assigns the
            // first integer it finds to HeadingFont.
            writer.Write(paris_debugSaveGameEditor.@HeadingFont);
            writer.Write(paris_debugSaveGameEditor.@MainFont);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.DebugSaveGameEditor paris_debugSaveGameEditor = ((CalteRia.Menu.DebugSaveGameEditor)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            dependencies.Add(typeof(DebugSaveGameEditorReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
