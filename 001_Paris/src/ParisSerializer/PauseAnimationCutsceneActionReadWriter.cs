/*
 * Serializes the pause animation cutscene action, which has no fields of its own, so its stream
 * layout is only what the CutsceneActionReadWriter base reads and writes.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class PauseAnimationCutsceneActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.PauseAnimationCutsceneAction";
    }
    
    public override int VERSION
    {
        get
        {
            return -172283959;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			// When obj is null, creating the concrete action before base.Read makes the base
			// populate a PauseAnimationCutsceneAction.
			obj = new PauseAnimationCutsceneAction();
		}
        base.Read(reader, ref obj);

        PauseAnimationCutsceneAction myObj = (PauseAnimationCutsceneAction)obj;
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        PauseAnimationCutsceneAction myObj = (PauseAnimationCutsceneAction)obj;
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        PauseAnimationCutsceneAction myObj = (PauseAnimationCutsceneAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        // Adds this reader-writer's assembly-qualified name to the list gathered by the base.
        dependendList.Add(typeof(PauseAnimationCutsceneActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
