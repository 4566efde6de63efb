/*
 * Serializes SwitchVibrationSettings as one count-prefixed list of strings after the base
 * BinaryReadWriter data. Write emits the Int32 count and then each entry, and Read consumes the
 * same sequence; for example, a list of two names is written as 2 followed by two length-prefixed
 * strings.
 */
using System.IO;
using CalteRia;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ParisSerializer
{
    public class SwitchVibrationSettingsReadWriter : CalteRia.BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.System.Input.SwitchVibrationSettings";
        }

        public override int VERSION
        {
            get
            {
                return 317513139;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created when the caller passes null, so Vibrations is filled on this new
                // instance.
                obj = new global::CalteRia.System.Input.SwitchVibrationSettings();
            }
            base.Read(reader, ref obj);
            global::CalteRia.System.Input.SwitchVibrationSettings myObj = (global::CalteRia.System.Input.SwitchVibrationSettings)obj;
            {
                // A count of 0 reads nothing; entries are appended to the existing Vibrations
                // list, not replacing it.
                int Vibrations_Count = reader.ReadInt32();
                for (int Vibrations_i = 0; Vibrations_i < Vibrations_Count; Vibrations_i++)
                {
                    string Vibrations_value = reader.ReadString();
                    myObj.Vibrations.Add(Vibrations_value);
                }
            }
        }
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.System.Input.SwitchVibrationSettings myObj = (global::CalteRia.System.Input.SwitchVibrationSettings)obj;
            // The count comes first so Read knows how many strings follow.
            writer.Write(myObj.Vibrations.Count);
            for (int i = 0; i < myObj.Vibrations.Count; i++)
            {
                // A null entry is written as "" and reads back as an empty string, so the list
                // keeps its length.
                writer.Write(myObj.Vibrations[i] == null ? "" : myObj.Vibrations[i]);
            }
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.System.Input.SwitchVibrationSettings myObj = (global::CalteRia.System.Input.SwitchVibrationSettings)obj;
            List<string> temp = base.GetDependencies(obj);
            // Only this read-writer's name is added, since no enum types are stored here.
            temp.Add(typeof(SwitchVibrationSettingsReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
