/*
 * Serializes a play animation action after its base action fields. The stream holds an animation
 * id handled by BinaryContentManager, an animation name string and a loop count, in alphabetical
 * order of property name.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class PlayAnimationCutsceneActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.PlayAnimationCutsceneAction";
    }
    
    public override int VERSION
    {
        get
        {
            return 1227125773;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new PlayAnimationCutsceneAction();
		}
        base.Read(reader, ref obj);

        PlayAnimationCutsceneAction myObj = (PlayAnimationCutsceneAction)obj;
		// The animation id is read through the content manager, and the cast throws
		// InvalidCastException if the object read there is not an AnimationID.
		myObj.Animation = (CalteRia.Graphics.Animations.AnimationID)BinaryContentManager.Singleton.Read(reader);
		myObj.AnimationName = reader.ReadString();
		// Loop is a signed Int32 stored as four bytes, and nothing here limits its range.
		myObj.Loop = reader.ReadInt32();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        PlayAnimationCutsceneAction myObj = (PlayAnimationCutsceneAction)obj;
		BinaryContentManager.Singleton.Save(writer, myObj.Animation);
		// A null AnimationName is written as "", so it comes back empty.
		writer.Write(myObj.AnimationName != null ? myObj.AnimationName : "");
		writer.Write(myObj.Loop);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        PlayAnimationCutsceneAction myObj = (PlayAnimationCutsceneAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(PlayAnimationCutsceneActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
