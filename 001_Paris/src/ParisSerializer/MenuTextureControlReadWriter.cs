/*
 * Converts a MenuTextureControl to and from a binary stream: after the MenuObjectReadWriter base
 * part, and only under the All or Instance serializing scope, it stores a tint color, an offset, a
 * texture path, a scale and a vertical-flip flag, in the same order in Read and Write.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.MenuTextureControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class MenuTextureControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.MenuTextureControl";
	}

	public override int VERSION
	{
		get
		{
			return 290003979;
		}
	}

    /// <summary>
    /// Creates the control when obj is null, returns it through ref, and reads the base part first
    /// to match Write.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.MenuTextureControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.MenuTextureControl myObj = (CalteRia.Menu.Control.MenuTextureControl)obj;
        // Under other scopes nothing more is read. Otherwise the fixed part is 17 bytes (color 4,
        // offset 8, Scale 4, VerticalFlip 1) plus the length-prefixed Path.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextureControl.Color
        	byte Color_R = reader.ReadByte();
			byte Color_G = reader.ReadByte();
			byte Color_B = reader.ReadByte();
			byte Color_A = reader.ReadByte();
			myObj.Color = new Microsoft.Xna.Framework.Color(Color_R, Color_G, Color_B, Color_A); 
        	//FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuTextureControl.Offset
        	float Offset_X = reader.ReadSingle();
			float Offset_Y = reader.ReadSingle();
			// Path, read next, is "" rather than null whenever Write met a null path.
			myObj.Offset = new Microsoft.Xna.Framework.Vector2(Offset_X, Offset_Y); 
        	//FIELD: System.String CalteRia.Menu.Control.MenuTextureControl.Path
            myObj.Path = reader.ReadString();
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextureControl.Scale
            myObj.Scale = reader.ReadSingle();
            //FIELD: System.Boolean CalteRia.Menu.Control.MenuTextureControl.VerticalFlip
            myObj.VerticalFlip = reader.ReadBoolean();
        }
    }
    /// <summary>
    /// Writes the base part, then the same five fields in Read's order under the same scope test.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.MenuTextureControl myObj = (CalteRia.Menu.Control.MenuTextureControl)obj;
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: Microsoft.Xna.Framework.Color CalteRia.Menu.Control.MenuTextureControl.Color
			writer.Write(myObj.Color.R);
			writer.Write(myObj.Color.G);
			writer.Write(myObj.Color.B);
			writer.Write(myObj.Color.A);
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.MenuTextureControl.Offset
            writer.Write(myObj.Offset.X);
			// Y follows X as a 4-byte float; then a null Path is written as "" because
			// BinaryWriter.Write(string) does not accept null.
			writer.Write(myObj.Offset.Y);
            //FIELD: System.String CalteRia.Menu.Control.MenuTextureControl.Path
            writer.Write(myObj.Path == null ? "" : myObj.Path);
            
            //FIELD: System.Single CalteRia.Menu.Control.MenuTextureControl.Scale
            writer.Write(myObj.Scale);
            //FIELD: System.Boolean CalteRia.Menu.Control.MenuTextureControl.VerticalFlip
            writer.Write(myObj.VerticalFlip);
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.MenuTextureControl myObj = (CalteRia.Menu.Control.MenuTextureControl)obj;

        // Only the base entries and this serializer's own name are listed; no types of the five
        // fields are added.
        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(MenuTextureControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}
