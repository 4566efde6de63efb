/*
 * Ties ParisObject into the binary format without writing any fields itself; Read and Write only
 * call the BinaryReadWriter base. Each of its four hook overrides calls the base hook first and
 * then the matching method on the object, so a ParisObject gets to act at BeginWrite, EndWrite,
 * BeginRead and EndRead. GameHUDReadWriter derives from this class without overriding the hooks,
 * so it inherits this forwarding.
 */
using System.IO;
using CalteRia;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ParisSerializer
{
    public class ParisObjectReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.ParisObject";
        }

        public override int VERSION
        {
            get
            {
                return -1915778789;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Only a plain ParisObject is created here; derived read-writers such as
                // GameHUDReadWriter create their own type before calling this.
                obj = new global::CalteRia.ParisObject();
            }
            base.Read(reader, ref obj);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
        }
        public override void BeginWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.BeginWrite(writer, obj);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
            // The object's own BeginWrite receives the same writer, after the base hook has run.
            myObj.BeginWrite(writer);
        }
        public override void EndWrite(System.IO.BinaryWriter writer, object obj)
        {
            base.EndWrite(writer, obj);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
            myObj.EndWrite(writer);
        }
        public override void BeginRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.BeginRead(reader, ref obj);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
            // obj has to be non-null after base.BeginRead, since the object's own BeginRead is
            // called on it.
            myObj.BeginRead(reader);
        }
        public override void EndRead(System.IO.BinaryReader reader, ref object obj)
        {
            base.EndRead(reader, ref obj);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
            myObj.EndRead(reader);
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.ParisObject myObj = (global::CalteRia.ParisObject)obj;
            // Every derived read-writer shown starts from this list, so each of their dependency
            // lists includes this class's name too.
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(ParisObjectReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
