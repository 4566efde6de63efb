/*
 * Converts a RenderPassControl to and from a binary stream: after the MenuObjectReadWriter base
 * part, and only under the All or Instance serializing scope, it stores a single render offset as
 * two floats.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.RenderPassControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class RenderPassControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.RenderPassControl";
	}

	public override int VERSION
	{
		get
		{
			return -1760871913;
		}
	}

    /// <summary>
    /// Creates the control when obj is null, hands it back through ref, and reads the base part
    /// before the offset.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
        if (obj == null)
            obj = new CalteRia.Menu.Control.RenderPassControl();

        base.Read(reader, ref obj);

        CalteRia.Menu.Control.RenderPassControl myObj = (CalteRia.Menu.Control.RenderPassControl)obj;
        // Under other scopes nothing follows the base part; otherwise exactly 8 bytes are read
        // here.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.RenderPassControl.RenderOffset
        	float RenderOffset_X = reader.ReadSingle();
			float RenderOffset_Y = reader.ReadSingle();
			// X then Y rebuild the offset, so stored floats 4.5 and -2 give Vector2(4.5, -2).
			myObj.RenderOffset = new Microsoft.Xna.Framework.Vector2(RenderOffset_X, RenderOffset_Y); 
        }
    }
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.RenderPassControl myObj = (CalteRia.Menu.Control.RenderPassControl)obj;
        // Must match Read's scope test; the offset is written as X then Y, 4 bytes each.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: Microsoft.Xna.Framework.Vector2 CalteRia.Menu.Control.RenderPassControl.RenderOffset
            writer.Write(myObj.RenderOffset.X);
			writer.Write(myObj.RenderOffset.Y);
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.RenderPassControl myObj = (CalteRia.Menu.Control.RenderPassControl)obj;

        // The base list is extended with this serializer's own name only.
        List<string> deps = base.GetDependencies(obj);
        deps.Add(typeof(RenderPassControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}
