/*
 * Converts a SetGameObjectPriorityCutsceneAction to and from a binary stream. After the base
 * action fields, the Priority value is handed to BinaryContentManager.Singleton, which decides its
 * encoding.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class SetGameObjectPriorityCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetGameObjectPriorityCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -774877055;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetGameObjectPriorityCutsceneAction();

            // Base fields come first, matching Write, so the Priority data begins right after
            // them.
            base.Read(reader, ref obj);

            // Priority is read through BinaryContentManager and cast to RenderPriorityID, throwing
            // InvalidCastException if another type comes back.
            SetGameObjectPriorityCutsceneAction d = (SetGameObjectPriorityCutsceneAction)obj;

            // READ

            d.Priority = ((CalteRia.Data.RenderPriorityID)BinaryContentManager.Singleton.Read(reader));
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            // The base fields are written before Priority, the order Read expects.
            base.Write(writer, obj, writeType);

            SetGameObjectPriorityCutsceneAction d = (SetGameObjectPriorityCutsceneAction)obj;

            // WRITE

            BinaryContentManager.Singleton.Save(writer, d.Priority, null);
            // ENDWRITE

        }

        /// <summary>
        /// Returns the base list with this read-writer's assembly-qualified name appended.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            SetGameObjectPriorityCutsceneAction d = (SetGameObjectPriorityCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetGameObjectPriorityCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
