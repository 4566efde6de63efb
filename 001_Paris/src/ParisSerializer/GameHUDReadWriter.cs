/*
 * Links GameHUD to the binary format while writing no fields of its own. Read and Write go through
 * ParisObjectReadWriter, which in turn only calls the BinaryReadWriter base, and the Begin and End
 * read and write hooks are inherited from ParisObjectReadWriter, so a GameHUD's own BeginRead,
 * EndRead, BeginWrite and EndWrite still run.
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

    public class GameHUDReadWriter : ParisObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Scene.HUD.GameHUD";
        }

        public override int VERSION
        {
            get
            {
                return 1177579561;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Without this, ParisObjectReadWriter.Read would see null and create a plain
                // ParisObject, and the cast to GameHUD below would fail.
                obj = new global::CalteRia.Scene.HUD.GameHUD();
            }
            base.Read(reader, ref obj);
            global::CalteRia.Scene.HUD.GameHUD myObj = (global::CalteRia.Scene.HUD.GameHUD)obj;
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.Scene.HUD.GameHUD myObj = (global::CalteRia.Scene.HUD.GameHUD)obj;
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.Scene.HUD.GameHUD myObj = (global::CalteRia.Scene.HUD.GameHUD)obj;
            // Starts from the list ParisObjectReadWriter builds, which already holds its own name,
            // then adds this one.
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(GameHUDReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
