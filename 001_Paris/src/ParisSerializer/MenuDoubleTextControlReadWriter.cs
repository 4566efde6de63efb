/*
 * Converts a MenuDoubleTextControl to and from a binary stream. The MenuObjectReadWriter base
 * handles its part first; then, only when ParisObject.SerializingScope is All or Instance, two
 * matching sets of text styling follow (case, shadow, outline, override string, scale, localised
 * text, color, font), with a safe-frame flag between them and an alignment last. Read and Write
 * walk these fields in the same alphabetical order and test the same static scope, so a stream
 * must be read under the scope it was written with, and a field change must be made in both at the
 * same position. Fonts go through the shared BinaryContentManager singleton.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.MenuDoubleTextControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class MenuDoubleTextControlReadWriter : MenuObjectReadWriter
{	

	/// <summary>
	/// Returns the handled class's full name as a plain string; it must name the same type that
	/// Read constructs and that every method here casts obj to.
	/// </summary>
	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.MenuDoubleTextControl";
	}

	public override int VERSION
	{
		get
		{
			return 1235005879;
		}
	}

    /// <summary>
    /// Fills obj from the stream, creating a MenuDoubleTextControl first when the caller passes
    /// null; because obj is passed by ref, that new instance reaches the caller.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.MenuDoubleTextControl();

        // The base part comes first because Write emits it first; reading the fields below before
        // it would shift every later value in the stream.
        base.Read(reader, ref obj);

        // A non-null obj of another type makes this cast throw InvalidCastException, and only
        // after the base has already consumed its bytes.
        CalteRia.Menu.Control.MenuDoubleTextControl myObj = (CalteRia.Menu.Control.MenuDoubleTextControl)obj;
        // Under any scope other than All or Instance nothing more is read, matching Write. Inside,
        // the fixed-size fields total 61 bytes: 28 per text side (Int32 case 4, three colors 12,
        // Vector2 offset 8, float scale 4), 1 for the Boolean and 4 for the alignment, plus four
        // length-prefixed strings and two font entries whose size BinaryContentManager decides.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuDoubleTextControl.FirstCase
            myObj.FirstCase = (CalteRia.Menu.TextCase)reader.ReadInt32();
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstDropShadowColor
        	byte FirstDropShadowColor_R = reader.ReadByte();
			byte FirstDropShadowColor_G = reader.ReadByte();
			byte FirstDropShadowColor_B = reader.ReadByte();
			byte FirstDropShadowColor_A = reader.ReadByte();
			// Each color is four single bytes in R, G, B, A order; for example bytes FF 80 00 FF
			// rebuild R=255, G=128, B=0, A=255.
			myObj.FirstDropShadowColor = new Microsoft.Xna.Framework.Color(FirstDropShadowColor_R, FirstDropShadowColor_G, FirstDropShadowColor_B, FirstDropShadowColor_A); 
        	//FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuDoubleTextControl.FirstDropShadowOffset
        	float FirstDropShadowOffset_X = reader.ReadSingle();
			float FirstDropShadowOffset_Y = reader.ReadSingle();
			// The offset is two 4-byte floats, X before Y, so it costs 8 bytes.
			myObj.FirstDropShadowOffset = new Microsoft.Xna.Framework.Vector2(FirstDropShadowOffset_X, FirstDropShadowOffset_Y); 
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstOutlineColor
        	byte FirstOutlineColor_R = reader.ReadByte();
			byte FirstOutlineColor_G = reader.ReadByte();
			byte FirstOutlineColor_B = reader.ReadByte();
			byte FirstOutlineColor_A = reader.ReadByte();
			// The override string read next gets "" wherever Write found null, so a null override
			// string comes back as an empty string, not null.
			myObj.FirstOutlineColor = new Microsoft.Xna.Framework.Color(FirstOutlineColor_R, FirstOutlineColor_G, FirstOutlineColor_B, FirstOutlineColor_A); 
        	//FIELD: System.String CalteRia.Menu.Control.MenuDoubleTextControl.FirstOverrideString
            myObj.FirstOverrideString = reader.ReadString();
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuDoubleTextControl.FirstScale
            myObj.FirstScale = reader.ReadSingle();
        	//FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuDoubleTextControl.FirstText
            myObj.FirstText = new CalteRia.System.Localisation.LocID(reader.ReadString());
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstTextColor
        	byte FirstTextColor_R = reader.ReadByte();
			byte FirstTextColor_G = reader.ReadByte();
			byte FirstTextColor_B = reader.ReadByte();
			byte FirstTextColor_A = reader.ReadByte();
			// After this color, the font is decoded by BinaryContentManager.Singleton, which alone
			// decides how many bytes it consumes; its result is cast to FontID, so an entry of
			// another type throws InvalidCastException.
			myObj.FirstTextColor = new Microsoft.Xna.Framework.Color(FirstTextColor_R, FirstTextColor_G, FirstTextColor_B, FirstTextColor_A); 
        	//FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuDoubleTextControl.FirstTextFont
        	//...Reading type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
        	myObj.FirstTextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: System.Boolean CalteRia.Menu.Control.MenuDoubleTextControl.KeepInSafeFrame
            myObj.KeepInSafeFrame = reader.ReadBoolean();
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuDoubleTextControl.SecondCase
            myObj.SecondCase = (CalteRia.Menu.TextCase)reader.ReadInt32();
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondDropShadowColor
        	byte SecondDropShadowColor_R = reader.ReadByte();
			byte SecondDropShadowColor_G = reader.ReadByte();
			byte SecondDropShadowColor_B = reader.ReadByte();
			byte SecondDropShadowColor_A = reader.ReadByte();
			myObj.SecondDropShadowColor = new Microsoft.Xna.Framework.Color(SecondDropShadowColor_R, SecondDropShadowColor_G, SecondDropShadowColor_B, SecondDropShadowColor_A); 
        	//FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuDoubleTextControl.SecondDropShadowOffset
        	float SecondDropShadowOffset_X = reader.ReadSingle();
			float SecondDropShadowOffset_Y = reader.ReadSingle();
			// The second side repeats the first side's layout field for field, after
			// KeepInSafeFrame (one byte, read as true when nonzero) and SecondCase.
			myObj.SecondDropShadowOffset = new Microsoft.Xna.Framework.Vector2(SecondDropShadowOffset_X, SecondDropShadowOffset_Y); 
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondOutlineColor
        	byte SecondOutlineColor_R = reader.ReadByte();
			byte SecondOutlineColor_G = reader.ReadByte();
			byte SecondOutlineColor_B = reader.ReadByte();
			byte SecondOutlineColor_A = reader.ReadByte();
			myObj.SecondOutlineColor = new Microsoft.Xna.Framework.Color(SecondOutlineColor_R, SecondOutlineColor_G, SecondOutlineColor_B, SecondOutlineColor_A); 
        	//FIELD: System.String CalteRia.Menu.Control.MenuDoubleTextControl.SecondOverrideString
            myObj.SecondOverrideString = reader.ReadString();
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuDoubleTextControl.SecondScale
            myObj.SecondScale = reader.ReadSingle();
        	//FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuDoubleTextControl.SecondText
            myObj.SecondText = new CalteRia.System.Localisation.LocID(reader.ReadString());
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondTextColor
        	byte SecondTextColor_R = reader.ReadByte();
			byte SecondTextColor_G = reader.ReadByte();
			byte SecondTextColor_B = reader.ReadByte();
			byte SecondTextColor_A = reader.ReadByte();
			// TextAlignement, read after the second font, is the final field: a raw Int32 cast to
			// Alignment with no range check, so any stored number becomes an enum value.
			myObj.SecondTextColor = new Microsoft.Xna.Framework.Color(SecondTextColor_R, SecondTextColor_G, SecondTextColor_B, SecondTextColor_A); 
        	//FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuDoubleTextControl.SecondTextFont
        	//...Reading type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
        	myObj.SecondTextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: CalteRia.Graphics.Renderer.Alignment CalteRia.Menu.Control.MenuDoubleTextControl.TextAlignement
            myObj.TextAlignement = (CalteRia.Graphics.Renderer.Alignment)reader.ReadInt32();
        }
    }
    /// <summary>
    /// Emits the base part first, then the scoped fields in exactly the sequence Read consumes
    /// them; writeType is handed only to the base.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.MenuDoubleTextControl myObj = (CalteRia.Menu.Control.MenuDoubleTextControl)obj;
        // Tests the same two scope values as Read; under any other scope only the base part is
        // written, and Read then expects nothing more.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuDoubleTextControl.FirstCase
            writer.Write((int)myObj.FirstCase);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstDropShadowColor
			writer.Write(myObj.FirstDropShadowColor.R);
			writer.Write(myObj.FirstDropShadowColor.G);
			writer.Write(myObj.FirstDropShadowColor.B);
			writer.Write(myObj.FirstDropShadowColor.A);
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuDoubleTextControl.FirstDropShadowOffset
            writer.Write(myObj.FirstDropShadowOffset.X);
			// BinaryWriter writes each float as 4 bytes, so Y lands right after X, matching the
			// two ReadSingle calls.
			writer.Write(myObj.FirstDropShadowOffset.Y);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstOutlineColor
			writer.Write(myObj.FirstOutlineColor.R);
			writer.Write(myObj.FirstOutlineColor.G);
			writer.Write(myObj.FirstOutlineColor.B);
			// Next, null is swapped for "" because BinaryWriter.Write(string) throws
			// ArgumentNullException on null; an empty string costs a single zero length byte.
			writer.Write(myObj.FirstOutlineColor.A);
            //FIELD: System.String CalteRia.Menu.Control.MenuDoubleTextControl.FirstOverrideString
            writer.Write(myObj.FirstOverrideString == null ? "" : myObj.FirstOverrideString);
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuDoubleTextControl.FirstScale
            writer.Write(myObj.FirstScale);
            //FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuDoubleTextControl.FirstText
            writer.Write(myObj.FirstText.ID);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.FirstTextColor
			writer.Write(myObj.FirstTextColor.R);
			writer.Write(myObj.FirstTextColor.G);
			writer.Write(myObj.FirstTextColor.B);
			// The font that follows is passed to BinaryContentManager.Singleton.Save, so this
			// field's bytes are whatever that manager writes and its Read decodes.
			writer.Write(myObj.FirstTextColor.A);
            //FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuDoubleTextControl.FirstTextFont
            //...Writing type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.FirstTextFont);
            //FIELD: System.Boolean CalteRia.Menu.Control.MenuDoubleTextControl.KeepInSafeFrame
            writer.Write(myObj.KeepInSafeFrame);
            //FIELD: CalteRia.Menu.TextCase CalteRia.Menu.Control.MenuDoubleTextControl.SecondCase
            writer.Write((int)myObj.SecondCase);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondDropShadowColor
			writer.Write(myObj.SecondDropShadowColor.R);
			// The second text side mirrors the first; a field added on one side or in Read must be
			// placed at the same position in both methods.
			writer.Write(myObj.SecondDropShadowColor.G);
			writer.Write(myObj.SecondDropShadowColor.B);
			writer.Write(myObj.SecondDropShadowColor.A);
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuDoubleTextControl.SecondDropShadowOffset
            writer.Write(myObj.SecondDropShadowOffset.X);
			writer.Write(myObj.SecondDropShadowOffset.Y);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondOutlineColor
			writer.Write(myObj.SecondOutlineColor.R);
			writer.Write(myObj.SecondOutlineColor.G);
			writer.Write(myObj.SecondOutlineColor.B);
			writer.Write(myObj.SecondOutlineColor.A);
            //FIELD: System.String CalteRia.Menu.Control.MenuDoubleTextControl.SecondOverrideString
            writer.Write(myObj.SecondOverrideString == null ? "" : myObj.SecondOverrideString);
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuDoubleTextControl.SecondScale
            writer.Write(myObj.SecondScale);
            //FIELD: CalteRia.System.Localisation.LocID CalteRia.Menu.Control.MenuDoubleTextControl.SecondText
            writer.Write(myObj.SecondText.ID);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuDoubleTextControl.SecondTextColor
			writer.Write(myObj.SecondTextColor.R);
			writer.Write(myObj.SecondTextColor.G);
			writer.Write(myObj.SecondTextColor.B);
			// Only the second font and the alignment, as an Int32, remain after this color,
			// matching the tail of Read.
			writer.Write(myObj.SecondTextColor.A);
            //FIELD: CalteRia.Graphics.Font.FontID CalteRia.Menu.Control.MenuDoubleTextControl.SecondTextFont
            //...Writing type 'CalteRia.Graphics.Font.FontID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.SecondTextFont);
            //FIELD: CalteRia.Graphics.Renderer.Alignment CalteRia.Menu.Control.MenuDoubleTextControl.TextAlignement
            writer.Write((int)myObj.TextAlignement);
        }
    }

    /// <summary>
    /// Returns the base list plus this serializer's own type name and the TextCase and Alignment
    /// enum types, whose values are stored as raw Int32 numbers.
    /// </summary>
    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.MenuDoubleTextControl myObj = (CalteRia.Menu.Control.MenuDoubleTextControl)obj;

        // The base list is extended in place, so its entries come first; Add does no duplicate
        // check, so a name the base already lists appears twice.
        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(MenuDoubleTextControlReadWriter).AssemblyQualifiedName);
        deps.Add(typeof(CalteRia.Menu.TextCase).AssemblyQualifiedName);
        deps.Add(typeof(CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
        

        return deps;
    }
    
}
