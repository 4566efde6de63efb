/*
 * Converts a PointMenuControl to and from a binary stream: after the MenuObjectReadWriter base
 * part, and only under the All or Instance serializing scope, it stores three animation
 * references, an animation path, arrow and point offsets, a draw-arrow flag and a maximum value.
 * Animation references go through the shared BinaryContentManager singleton, and both methods keep
 * one alphabetical field order.
 */
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer;


/// <summary>
/// Serializer for CalteRia.Menu.Control.PointMenuControl.
/// </summary>

//Structure:
//	MenuObjectReadWriter
public class PointMenuControlReadWriter : MenuObjectReadWriter
{	

	public override string LinkedClass()
	{
		return "CalteRia.Menu.Control.PointMenuControl";
	}

	public override int VERSION
	{
		get
		{
			return -1556414205;
		}
	}

    public override void Read(BinaryReader reader, ref object obj)
    {
        // A missing obj is replaced by a new PointMenuControl, which the ref parameter returns to
        // the caller.
        if (obj == null)
            obj = new CalteRia.Menu.Control.PointMenuControl();

        // The base part is read first because Write emits it first; the fields below start where
        // the base stops.
        base.Read(reader, ref obj);

        // A non-null obj of another type throws InvalidCastException here, after the base bytes
        // are already consumed.
        CalteRia.Menu.Control.PointMenuControl myObj = (CalteRia.Menu.Control.PointMenuControl)obj;
        // Under other scopes nothing more is read. Otherwise the stream holds ActiveAnimation,
        // AnimationPath ("" when it was null), ArrowAnimation, ArrowOffset, DrawArrow,
        // GrayedAnimation, MaxValue and PointOffset, whose fixed part is 13 bytes (three Int32
        // values and one Boolean) plus a string and three entries sized by BinaryContentManager.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.ActiveAnimation
        	//...Reading type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
        	myObj.ActiveAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: System.String CalteRia.Menu.Control.PointMenuControl.AnimationPath
            myObj.AnimationPath = reader.ReadString();
            
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.ArrowAnimation
        	//...Reading type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
        	myObj.ArrowAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.ArrowOffset
            myObj.ArrowOffset = reader.ReadInt32();
            //FIELD: System.Boolean CalteRia.Menu.Control.PointMenuControl.DrawArrow
            myObj.DrawArrow = reader.ReadBoolean();
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.GrayedAnimation
        	//...Reading type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
        	myObj.GrayedAnimation = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        	//FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.MaxValue
            myObj.MaxValue = reader.ReadInt32();
            //FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.PointOffset
            myObj.PointOffset = reader.ReadInt32();
        }
    }
    /// <summary>
    /// Writes the base part, then the eight scoped fields in the order Read consumes them;
    /// writeType is passed only to the base.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);

        CalteRia.Menu.Control.PointMenuControl myObj = (CalteRia.Menu.Control.PointMenuControl)obj;
        // Same scope test as Read; a null AnimationPath is written as "" inside because
        // BinaryWriter.Write(string) rejects null, and the animations go through
        // BinaryContentManager.Singleton.Save.
        if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
        {
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.ActiveAnimation
            //...Writing type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.ActiveAnimation);
            //FIELD: System.String CalteRia.Menu.Control.PointMenuControl.AnimationPath
            writer.Write(myObj.AnimationPath == null ? "" : myObj.AnimationPath);
            
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.ArrowAnimation
            //...Writing type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.ArrowAnimation);
            //FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.ArrowOffset
            writer.Write(myObj.ArrowOffset);
            //FIELD: System.Boolean CalteRia.Menu.Control.PointMenuControl.DrawArrow
            writer.Write(myObj.DrawArrow);
            //FIELD: CalteRia.Graphics.Animations.AnimationID CalteRia.Menu.Control.PointMenuControl.GrayedAnimation
            //...Writing type 'CalteRia.Graphics.Animations.AnimationID' using BinaryContentManager.
            CalteRia.BinaryContentManager.Singleton.Save(writer, myObj.GrayedAnimation);
            //FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.MaxValue
            writer.Write(myObj.MaxValue);
            //FIELD: System.Int32 CalteRia.Menu.Control.PointMenuControl.PointOffset
            writer.Write(myObj.PointOffset);
            
        }
    }

    public override List<string> GetDependencies(object obj)
    {
        CalteRia.Menu.Control.PointMenuControl myObj = (CalteRia.Menu.Control.PointMenuControl)obj;

        List<string> deps = base.GetDependencies(obj);
        // Returns the base list with this serializer's own name appended; the AnimationID type is
        // not added.
        deps.Add(typeof(PointMenuControlReadWriter).AssemblyQualifiedName);
        

        return deps;
    }
    
}
