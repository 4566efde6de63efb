/*
 * Converts a MenuTextControl to and from a binary stream. The MenuObjectReadWriter base part comes
 * first; then, only when ParisObject.SerializingScope is All or Instance, the text styling fields
 * follow in alphabetical order: case, shadow color and offset, safe-frame flag, linked button
 * name, maximum width, outline color, override string, scale, localised text, alignment, text
 * color and font. Read and Write must keep that sequence and run under the same scope, and the
 * font goes through the shared BinaryContentManager singleton.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.MenuTextControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class MenuTextControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.MenuTextControl";
	}

	public override int VERSION
	{
		get
		{
			return 547328852;
		}
	}

    /// <summary>
    /// Creates a MenuTextControl when obj is null, hands the new instance back through ref, and
    /// reads the base part before the fields below, mirroring Write.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.MenuTextControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.MenuTextControl myObj = (CalteRia.Menu.Control.MenuTextControl)obj;
        // With any scope other than All or Instance the stream holds nothing more for this object.
        // Otherwise the fixed-size fields total 37 bytes (Int32 case 4, three colors 12, offset 8,
        // Boolean 1, MaxWidth and Scale 8, Int32 alignment 4) plus three length-prefixed strings
        // and one font entry.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuTextControl.Case
            myObj.Case = (CalteRia.Menu.TextCase)reader.ReadInt32();
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.DropShadowColor
        	byte DropShadowColor_R = reader.ReadByte();
			byte DropShadowColor_G = reader.ReadByte();
			byte DropShadowColor_B = reader.ReadByte();
			byte DropShadowColor_A = reader.ReadByte();
			// The four bytes just read are R, G, B, A in that order; for example 00 00 00 80 gives
			// black with A=128.
			myObj.DropShadowColor = new Microsoft.Xna.Framework.Color(DropShadowColor_R, DropShadowColor_G, DropShadowColor_B, DropShadowColor_A); 
        	//FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuTextControl.DropShadowOffset
        	float DropShadowOffset_X = reader.ReadSingle();
			float DropShadowOffset_Y = reader.ReadSingle();
			// KeepInSafeFrame follows as one byte, then LinkedTouchButtonControl as a
			// length-prefixed string that is "" wherever Write found null.
			myObj.DropShadowOffset = new Microsoft.Xna.Framework.Vector2(DropShadowOffset_X, DropShadowOffset_Y); 
        	//FIELD: System.Boolean CalteRia.Menu.Control.MenuTextControl.KeepInSafeFrame
            myObj.KeepInSafeFrame = reader.ReadBoolean();
            //FIELD: System.String CalteRia.Menu.Control.MenuTextControl.LinkedTouchButtonControl
            myObj.LinkedTouchButtonControl = reader.ReadString();
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextControl.MaxWidth
            myObj.MaxWidth = reader.ReadSingle();
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.OutlineColor
        	byte OutlineColor_R = reader.ReadByte();
			byte OutlineColor_G = reader.ReadByte();
			byte OutlineColor_B = reader.ReadByte();
			byte OutlineColor_A = reader.ReadByte();
			// After the outline color come OverrideString, Scale, Text (a string wrapped in a new
			// LocID) and TextAlignement as a raw Int32 cast to Alignment without a range check.
			myObj.OutlineColor = new Microsoft.Xna.Framework.Color(OutlineColor_R, OutlineColor_G, OutlineColor_B, OutlineColor_A); 
        	//FIELD: System.String CalteRia.Menu.Control.MenuTextControl.OverrideString
            myObj.OverrideString = reader.ReadString();
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextControl.Scale
            myObj.Scale = reader.ReadSingle();
        	//FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuTextControl.Text
            myObj.Text = new CalteRia.System.Localisation.LocID(reader.ReadString());
        	//FIELD: CalteRia.Graphics.Renderer.Alignment CalteRia.Menu.Control.MenuTextControl.TextAlignement
            myObj.TextAlignement = (CalteRia.Graphics.Renderer.Alignment)reader.ReadInt32();
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.TextColor
        	byte TextColor_R = reader.ReadByte();
			byte TextColor_G = reader.ReadByte();
			byte TextColor_B = reader.ReadByte();
			byte TextColor_A = reader.ReadByte();
			// The font after this color is decoded by BinaryContentManager.Singleton and cast to
			// FontID; as the last field, its size decides where this object's data ends.
			myObj.TextColor = new Microsoft.Xna.Framework.Color(TextColor_R, TextColor_G, TextColor_B, TextColor_A); 
        	//FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuTextControl.TextFont
        	//...Reading type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
        	myObj.TextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        }
    }
    /// <summary>
    /// Writes the base part first, then the scoped fields in the exact order Read consumes them.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.MenuTextControl myObj = (CalteRia.Menu.Control.MenuTextControl)obj;
        // Must test the same scope values as Read, otherwise one side would write fields the other
        // never reads.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuTextControl.Case
            writer.Write((int)myObj.Case);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.DropShadowColor
			writer.Write(myObj.DropShadowColor.R);
			writer.Write(myObj.DropShadowColor.G);
			writer.Write(myObj.DropShadowColor.B);
			writer.Write(myObj.DropShadowColor.A);
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuTextControl.DropShadowOffset
            writer.Write(myObj.DropShadowOffset.X);
			// After the offset's Y, KeepInSafeFrame is written as one byte and a null
			// LinkedTouchButtonControl as "", since BinaryWriter.Write(string) rejects null.
			writer.Write(myObj.DropShadowOffset.Y);
            //FIELD: System.Boolean CalteRia.Menu.Control.MenuTextControl.KeepInSafeFrame
            writer.Write(myObj.KeepInSafeFrame);
            //FIELD: System.String CalteRia.Menu.Control.MenuTextControl.LinkedTouchButtonControl
            writer.Write(myObj.LinkedTouchButtonControl == null ? "" : myObj.LinkedTouchButtonControl);
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextControl.MaxWidth
            writer.Write(myObj.MaxWidth);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.OutlineColor
			writer.Write(myObj.OutlineColor.R);
			writer.Write(myObj.OutlineColor.G);
			writer.Write(myObj.OutlineColor.B);
			// OverrideString gets the same null-to-"" substitution; Text is written through its
			// ID, which Read decodes with ReadString, and the alignment as an Int32.
			writer.Write(myObj.OutlineColor.A);
            //FIELD: System.String CalteRia.Menu.Control.MenuTextControl.OverrideString
            writer.Write(myObj.OverrideString == null ? "" : myObj.OverrideString);
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextControl.Scale
            writer.Write(myObj.Scale);
            //FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuTextControl.Text
            writer.Write(myObj.Text.ID);
            //FIELD: CalteRia.Graphics.Renderer.Alignment CalteRia.Menu.Control.MenuTextControl.TextAlignement
            writer.Write((int)myObj.TextAlignement);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextControl.TextColor
			writer.Write(myObj.TextColor.R);
			writer.Write(myObj.TextColor.G);
			writer.Write(myObj.TextColor.B);
			// The font goes last through BinaryContentManager.Singleton.Save, the counterpart of
			// the singleton Read used in Read.
			writer.Write(myObj.TextColor.A);
            //FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuTextControl.TextFont
            //...Writing type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.TextFont);
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.MenuTextControl myObj = (CalteRia.Menu.Control.MenuTextControl)obj;

        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(MenuTextControlReadWriter).AssemblyQualifiedName);
        // The TextCase and Alignment enum types are listed because both are stored as raw Int32
        // values; the list otherwise holds the base entries and this serializer's name.
        deps.Add(typeof(CalteRia.Menu.TextCase).AssemblyQualifiedName);
        deps.Add(typeof(CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
        

        return deps;
    }
    
}
