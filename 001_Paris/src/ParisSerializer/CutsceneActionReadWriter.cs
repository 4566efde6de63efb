/*
 * Serializes the fields shared by all the cutscene action read-writers shown here: the cast GUID
 * as a string and the IsBlocking flag. Those subclass read-writers call this through base.Read and
 * base.Write before handling their own fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class CutsceneActionReadWriter : BinaryReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.CutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -936642014;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            // No instance is created here. The subclasses that create one do so before they call
            // this method.
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.CutsceneAction serObj = ((CalteRia.Cutscenes.CutsceneAction)(obj));
            // The GUID string must parse; otherwise new Guid throws FormatException.
            serObj.Cast = new System.Guid(reader.ReadString());
            serObj.IsBlocking = reader.ReadBoolean();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.CutsceneAction serObj = ((CalteRia.Cutscenes.CutsceneAction)(obj));
            // Guid.ToString() writes the hyphenated form that the constructor above reads back.
            writer.Write(serObj.Cast.ToString());
            writer.Write(serObj.IsBlocking);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.CutsceneAction serObj = ((CalteRia.Cutscenes.CutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.CutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
