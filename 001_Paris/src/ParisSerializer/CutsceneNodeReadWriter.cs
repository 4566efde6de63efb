/*
 * Serializes the cutscene node type, which has no fields of its own, so its stream layout is
 * exactly what the GameObject2dReadWriter base reads and writes.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class CutsceneNodeReadWriter : GameObject2dReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.CutsceneNode";
    }
    
    public override int VERSION
    {
        get
        {
            return -168900455;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		// When the caller passes null, creating the concrete CutsceneNode before base.Read makes
		// the base fill an object of this type rather than of a base type.
		if(obj == null)
		{
			obj = new CutsceneNode();
		}
        base.Read(reader, ref obj);

        CutsceneNode myObj = (CutsceneNode)obj;
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        CutsceneNode myObj = (CutsceneNode)obj;
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        CutsceneNode myObj = (CutsceneNode)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        // Adds this reader-writer's assembly-qualified name to the list gathered by the base.
        dependendList.Add(typeof(CutsceneNodeReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
