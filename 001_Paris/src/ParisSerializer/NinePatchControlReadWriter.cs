/*
 * Converts a NinePatchControl to and from a binary stream: after the MenuObjectReadWriter base
 * part, and only under the All or Instance serializing scope, it stores four unsigned margins, a
 * size rectangle, a stretch flag and a texture path. Read and Write use the same order, which is
 * alphabetical by field name, so margins go bottom, left, right, top rather than in a visual
 * order.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.NinePatchControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class NinePatchControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.NinePatchControl";
	}

	public override int VERSION
	{
		get
		{
			return -1623723424;
		}
	}

    /// <summary>
    /// Creates the control when obj is null, passes it back through ref, and reads the base part
    /// first as Write emitted it.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.NinePatchControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.NinePatchControl myObj = (CalteRia.Menu.Control.NinePatchControl)obj;
        // Under other scopes nothing follows. Otherwise the fixed part is 33 bytes: four UInt32
        // margins (16), the rectangle's four Int32 values (16) and the Boolean StretchMiddle (1),
        // then the length-prefixed TexturePath.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginBottom
            myObj.MarginBottom = reader.ReadUInt32();
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginLeft
            myObj.MarginLeft = reader.ReadUInt32();
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginRight
            myObj.MarginRight = reader.ReadUInt32();
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginTop
            myObj.MarginTop = reader.ReadUInt32();
            //FIELD: Microsoft.Xna.Framework.Rectangle CalteRia.Menu.Control.NinePatchControl.Size
			int Size_X = reader.ReadInt32();
			int Size_Y = reader.ReadInt32();
			int Size_Width = reader.ReadInt32();
			int Size_Height = reader.ReadInt32();
			// The rectangle is rebuilt from X, Y, Width, Height in that order; no check is made,
			// so negative widths or heights read back as stored.
			myObj.Size = new Microsoft.Xna.Framework.Rectangle(Size_X, Size_Y, Size_Width, Size_Height); 
        	//FIELD: System.Boolean CalteRia.Menu.Control.NinePatchControl.StretchMiddle
            myObj.StretchMiddle = reader.ReadBoolean();
            //FIELD: System.String CalteRia.Menu.Control.NinePatchControl.TexturePath
            myObj.TexturePath = reader.ReadString();
            
        }
    }
    /// <summary>
    /// Writes the base part, then the fields in Read's order under the same scope test.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.NinePatchControl myObj = (CalteRia.Menu.Control.NinePatchControl)obj;
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginBottom
            writer.Write(myObj.MarginBottom);
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginLeft
            writer.Write(myObj.MarginLeft);
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginRight
            writer.Write(myObj.MarginRight);
            //FIELD: System.UInt32 CalteRia.Menu.Control.NinePatchControl.MarginTop
            writer.Write(myObj.MarginTop);
            //FIELD: Microsoft.Xna.Framework.Rectangle CalteRia.Menu.Control.NinePatchControl.Size
            writer.Write(myObj.Size.X);
			// Rectangle values are written one Int32 at a time, X then Y, Width, Height, matching
			// the four ReadInt32 calls.
			writer.Write(myObj.Size.Y);
			writer.Write(myObj.Size.Width);
			// After Height, StretchMiddle takes one byte and a null TexturePath is written as "",
			// so it reads back as an empty string.
			writer.Write(myObj.Size.Height);
            //FIELD: System.Boolean CalteRia.Menu.Control.NinePatchControl.StretchMiddle
            writer.Write(myObj.StretchMiddle);
            //FIELD: System.String CalteRia.Menu.Control.NinePatchControl.TexturePath
            writer.Write(myObj.TexturePath == null ? "" : myObj.TexturePath);
            
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.NinePatchControl myObj = (CalteRia.Menu.Control.NinePatchControl)obj;

        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(NinePatchControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}
