/*
 * Maps the cutscene cast type to a fixed binary layout. After the base reader or writer runs, Id,
 * Name and StartVisible follow in the same order on both sides, so Read and Write must change
 * together. Subclass reader-writers run this Read and Write before handling their own fields.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class CutsceneCastReadWriter : BinaryReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.CutsceneCast";
    }
    
    public override int VERSION
    {
        get
        {
            return 367515309;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
        base.Read(reader, ref obj);

        CutsceneCast myObj = (CutsceneCast)obj;
        
        // The Guid is stored as its string form. Guid.ToString produces the hyphenated form that
        // this constructor parses back, and a malformed string throws FormatException.
        myObj.Id = new System.Guid(reader.ReadString());
        myObj.Name = reader.ReadString();
        myObj.StartVisible = reader.ReadBoolean();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        CutsceneCast myObj = (CutsceneCast)obj;

		writer.Write(myObj.Id.ToString());
		// A null Name is stored as an empty string, so it reads back as "" rather than null.
		writer.Write(myObj.Name != null ? myObj.Name : "");
		writer.Write(myObj.StartVisible);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        CutsceneCast myObj = (CutsceneCast)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(CutsceneCastReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
