/*
 * Base for per-type binary serializers driven by BinaryContentManager. When asked, Write first
 * emits the writer's own full type name, which the manager later reads back to choose the same
 * writer, and then calls BeginWrite; Read calls BeginRead. The manager calls EndWrite and EndRead
 * as separate steps after Write and Read.
 */
using System.IO;
using Engine = CalteRia;
using System;
using System.Collections.Generic;

using Paris;
using CalteRia.Audio;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Context;
using Microsoft.Xna.Framework;

namespace CalteRia
{

    public abstract class BinaryReadWriter
    {
        public virtual int VERSION { get { return 1; } }

        Type _type = null;
        public virtual string LinkedClass() 
        { 
            return ""; 
        }

        public Type LinkedType()
        {
            // The resolved Type is cached; if resolution yields null, it is tried again on the
            // next call.
            if (_type == null)
            {
                _type = Engine.System.Helper.Helpers.GetType(LinkedClass());
            }

            return _type;
        }

        public virtual List<string> GetDependencies(object obj) { return new List<string>(); }

        public virtual void Write(BinaryWriter writer, object obj, bool writeType)
        {
            if (writeType)
            {
                string fname = this.GetType().FullName;
                writer.Write(fname);
            }

            BeginWrite(writer, obj);
        }

        public virtual void BeginWrite(BinaryWriter writer, object obj) { }
        public virtual void EndWrite(BinaryWriter writer, object obj) { }

        public virtual void Read(BinaryReader reader, ref object obj)
        {
            BeginRead(reader, ref obj);
        }

        public virtual void BeginRead(BinaryReader reader, ref object obj) { }
        public virtual void EndRead(BinaryReader reader, ref object obj) { }

        public virtual void Reset() { }

    }

}
