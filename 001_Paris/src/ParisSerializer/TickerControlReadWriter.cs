/*
 * Stores a TickerControl's message spacing, speed, text colour and font on top of the MenuObject
 * read-writer's data. Read and Write call the base first. The four own fields follow only when
 * ParisObject.SerializingScope is All or Instance. Within that block the order is two floats, four
 * colour bytes and then a font reference handled by BinaryContentManager.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write TickerControl
    /// </summary>
    public class TickerControlReadWriter : MenuObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.TickerControl";
        }

        public override int VERSION { get { return 1482635083; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target becomes a new control, so base.Read fills the same object that is
            // handed back through ref.
            if (obj == null)
                obj = new CalteRia.Menu.Control.TickerControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.TickerControl paris_tickerControl = ((CalteRia.Menu.Control.TickerControl)obj);


            // The same scope value must be in effect on both sides, or the ticker fields are
            // present in the stream but not consumed, or the reverse.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // OffsetBetweenMessages comes first and Speed second. Both are floats, so swapping
                // them in one method only would go unnoticed at read time.
                paris_tickerControl.@OffsetBetweenMessages = (float)reader.ReadSingle();
                paris_tickerControl.@Speed = (float)reader.ReadSingle();
                // Colour bytes are read in R, G, B, A order, matching Write.
                paris_tickerControl.@TextColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                paris_tickerControl.@TextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.TickerControl paris_tickerControl = ((CalteRia.Menu.Control.TickerControl)obj);


            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(paris_tickerControl.@OffsetBetweenMessages);
                writer.Write(paris_tickerControl.@Speed);
                writer.Write(paris_tickerControl.@TextColor.R);
                writer.Write(paris_tickerControl.@TextColor.G);
                writer.Write(paris_tickerControl.@TextColor.B);
                writer.Write(paris_tickerControl.@TextColor.A);
                // The font reference is written last, so it is the final item Read consumes for
                // this control.
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_tickerControl.@TextFont, null);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.TickerControl paris_tickerControl = ((CalteRia.Menu.Control.TickerControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Appends this read-writer's assembly-qualified name to the base list.
            dependencies.Add(typeof(TickerControlReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
