/*
 * Reads and writes the cutscene player after its GameObject2dReadWriter fields, but its own seven
 * fields are present only when the static ParisObject.SerializingScope is Instance or All. Read
 * and Write both test that same static value. The scope must therefore match when a stream is
 * written and when it is read back; otherwise the reader consumes bytes that were never written,
 * or leaves written bytes unread.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class CutscenePlayerReadWriter : GameObject2dReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.CutscenePlayer";
    }
    
    public override int VERSION
    {
        get
        {
            return -51905237;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new CutscenePlayer();
		}
        base.Read(reader, ref obj);

        CutscenePlayer myObj = (CutscenePlayer)obj;
		// With any other scope none of these fields are read, and the properties keep whatever
		// values the object already had.
		if((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All))
		{
			myObj.CanSendCutsceneLock = reader.ReadBoolean();
			// A null CutscenePath is written as "", so it comes back as an empty string.
			myObj.CutscenePath = reader.ReadString();
			myObj.FadeOutMusicOnStart = reader.ReadBoolean();
			myObj.HostSendCutsceneEnd = reader.ReadBoolean();
			myObj.IsPausingPlayerKO = reader.ReadBoolean();
			myObj.RenderedAsOverlay = reader.ReadBoolean();
			myObj.TakeoverCamera = reader.ReadBoolean();
		}
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        CutscenePlayer myObj = (CutscenePlayer)obj;
		// The order here matches Read field by field: one bool, the path string, then five bools,
		// in alphabetical order of property name.
		if((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All))
		{
			writer.Write(myObj.CanSendCutsceneLock);
			writer.Write(myObj.CutscenePath != null ? myObj.CutscenePath : "");
			writer.Write(myObj.FadeOutMusicOnStart);
			writer.Write(myObj.HostSendCutsceneEnd);
			writer.Write(myObj.IsPausingPlayerKO);
			writer.Write(myObj.RenderedAsOverlay);
			writer.Write(myObj.TakeoverCamera);
		}
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        CutscenePlayer myObj = (CutscenePlayer)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(CutscenePlayerReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
