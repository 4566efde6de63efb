/*
 * Serializes an animation sequence action as its base action fields followed by a single string,
 * Animations.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class PlayAnimationSequenceCutsceneActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.PlayAnimationSequenceCutsceneAction";
    }
    
    public override int VERSION
    {
        get
        {
            return 384318839;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			// Creating the concrete action when obj is null lets the base fill a
			// PlayAnimationSequenceCutsceneAction.
			obj = new PlayAnimationSequenceCutsceneAction();
		}
        base.Read(reader, ref obj);

        PlayAnimationSequenceCutsceneAction myObj = (PlayAnimationSequenceCutsceneAction)obj;
		// The whole sequence is one length-prefixed string, and this code neither splits nor
		// checks its contents.
		myObj.Animations = reader.ReadString();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        PlayAnimationSequenceCutsceneAction myObj = (PlayAnimationSequenceCutsceneAction)obj;
		// A null Animations value is written as "", so Read returns an empty string rather than
		// null.
		writer.Write(myObj.Animations != null ? myObj.Animations : "");
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        PlayAnimationSequenceCutsceneAction myObj = (PlayAnimationSequenceCutsceneAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(PlayAnimationSequenceCutsceneActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
