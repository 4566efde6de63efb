/*
 * Converts a PaintCanvasControl to and from a binary stream: after the MenuObjectReadWriter base
 * part, and only under the All or Instance serializing scope, it stores the canvas dimensions and
 * pixel scale, cell, cursor and grid colors, a grid line size and three sound references. The
 * three sounds go through the shared BinaryContentManager singleton; everything else uses plain
 * BinaryReader and BinaryWriter calls in the same alphabetical order on both sides.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.PaintCanvasControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class PaintCanvasControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.PaintCanvasControl";
	}

	public override int VERSION
	{
		get
		{
			return -584213816;
		}
	}

    /// <summary>
    /// Creates the control when obj is null, hands it back through ref, and reads the base part
    /// first because Write emits it first.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.PaintCanvasControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.PaintCanvasControl myObj = (CalteRia.Menu.Control.PaintCanvasControl)obj;
        // Under other scopes nothing more is read. Otherwise the fixed part is 28 bytes (three
        // Int32 canvas values 12, three colors 12, GridLineSize 4) plus three sound entries whose
        // sizes BinaryContentManager decides. CanvasHeight precedes CanvasWidth, with
        // CanvasPixelScale between them; swapping that order in only one method would turn a
        // stored 32 by 16 canvas into 16 by 32 without any error.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasHeight
            myObj.CanvasHeight = reader.ReadInt32();
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasPixelScale
            myObj.CanvasPixelScale = reader.ReadInt32();
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasWidth
            myObj.CanvasWidth = reader.ReadInt32();
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.ClearCellColor
        	byte ClearCellColor_R = reader.ReadByte();
			byte ClearCellColor_G = reader.ReadByte();
			byte ClearCellColor_B = reader.ReadByte();
			byte ClearCellColor_A = reader.ReadByte();
			myObj.ClearCellColor = new Microsoft.Xna.Framework.Color(ClearCellColor_R, ClearCellColor_G, ClearCellColor_B, ClearCellColor_A); 
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.CursorColor
        	byte CursorColor_R = reader.ReadByte();
			byte CursorColor_G = reader.ReadByte();
			byte CursorColor_B = reader.ReadByte();
			byte CursorColor_A = reader.ReadByte();
			// After the cursor color, EraseSound is decoded by BinaryContentManager.Singleton and
			// cast to SoundID; an entry of another type throws InvalidCastException.
			myObj.CursorColor = new Microsoft.Xna.Framework.Color(CursorColor_R, CursorColor_G, CursorColor_B, CursorColor_A); 
        	//FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.EraseSound
        	//...Reading type 'CalteRia.Audio.SoundID' using BinaryContentManager.
        	myObj.EraseSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.GridColor
        	byte GridColor_R = reader.ReadByte();
			byte GridColor_G = reader.ReadByte();
			byte GridColor_B = reader.ReadByte();
			byte GridColor_A = reader.ReadByte();
			// After the grid color come GridLineSize as an Int32 and then MoveSound and
			// PaintSound, each read through the same manager.
			myObj.GridColor = new Microsoft.Xna.Framework.Color(GridColor_R, GridColor_G, GridColor_B, GridColor_A); 
        	//FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.GridLineSize
            myObj.GridLineSize = reader.ReadInt32();
            //FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.MoveSound
        	//...Reading type 'CalteRia.Audio.SoundID' using BinaryContentManager.
        	myObj.MoveSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.PaintSound
        	//...Reading type 'CalteRia.Audio.SoundID' using BinaryContentManager.
        	myObj.PaintSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        }
    }
    /// <summary>
    /// Writes the base part, then the scoped fields in Read's order; writeType reaches only the
    /// base.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.PaintCanvasControl myObj = (CalteRia.Menu.Control.PaintCanvasControl)obj;
        // Must test the same scope values as Read, or one side would carry the canvas fields while
        // the other skips them.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasHeight
            writer.Write(myObj.CanvasHeight);
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasPixelScale
            writer.Write(myObj.CanvasPixelScale);
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.CanvasWidth
            writer.Write(myObj.CanvasWidth);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.ClearCellColor
			writer.Write(myObj.ClearCellColor.R);
			writer.Write(myObj.ClearCellColor.G);
			writer.Write(myObj.ClearCellColor.B);
			writer.Write(myObj.ClearCellColor.A);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.CursorColor
			writer.Write(myObj.CursorColor.R);
			writer.Write(myObj.CursorColor.G);
			writer.Write(myObj.CursorColor.B);
			// EraseSound follows this last cursor byte through
			// BinaryContentManager.Singleton.Save, the counterpart of the Read call in Read.
			writer.Write(myObj.CursorColor.A);
            //FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.EraseSound
            //...Writing type 'CalteRia.Audio.SoundID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.EraseSound);
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.PaintCanvasControl.GridColor
			writer.Write(myObj.GridColor.R);
			writer.Write(myObj.GridColor.G);
			writer.Write(myObj.GridColor.B);
			// After the grid color, GridLineSize is written as 4 bytes, then MoveSound and
			// PaintSound through the manager, in the order Read expects.
			writer.Write(myObj.GridColor.A);
            //FIELD: System.Int32 CalteRia.Menu.Control.PaintCanvasControl.GridLineSize
            writer.Write(myObj.GridLineSize);
            //FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.MoveSound
            //...Writing type 'CalteRia.Audio.SoundID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.MoveSound);
            //FIELD: CalteRia.Audio.SoundID CalteRia.Menu.Control.PaintCanvasControl.PaintSound
            //...Writing type 'CalteRia.Audio.SoundID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.PaintSound);
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.PaintCanvasControl myObj = (CalteRia.Menu.Control.PaintCanvasControl)obj;

        // Only the base entries and this serializer's own name are listed; the SoundID type is not
        // added here.
        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(PaintCanvasControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}
