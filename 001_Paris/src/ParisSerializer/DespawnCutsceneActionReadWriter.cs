/*
 * Serializes the despawn cutscene action, which adds no fields beyond those its
 * CutsceneActionReadWriter base handles. Write therefore emits nothing after the base, and Read
 * reads nothing more.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class DespawnCutsceneActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.DespawnCutsceneAction";
    }
    
    public override int VERSION
    {
        get
        {
            return -251249739;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		// Creating the concrete action here when obj is null means the base fills a
		// DespawnCutsceneAction rather than some other type.
		if(obj == null)
		{
			obj = new DespawnCutsceneAction();
		}
        base.Read(reader, ref obj);

        DespawnCutsceneAction myObj = (DespawnCutsceneAction)obj;
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        DespawnCutsceneAction myObj = (DespawnCutsceneAction)obj;
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        DespawnCutsceneAction myObj = (DespawnCutsceneAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        // Only this reader-writer's own name is added to the base dependency list.
        dependendList.Add(typeof(DespawnCutsceneActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
