/*
 * Serializes a dialog action after its base action fields. The stream holds the sound flag, the
 * sound id through BinaryContentManager, a float duration, and the text's localisation id as a
 * string, in alphabetical order of property name.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class DialogActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.DialogAction";
    }
    
    public override int VERSION
    {
        get
        {
            return 1961707202;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new DialogAction();
		}
        base.Read(reader, ref obj);

        DialogAction myObj = (DialogAction)obj;
		myObj.DialogSoundEnabled = reader.ReadBoolean();
		// The sound id is read through the content manager at this exact position, matching the
		// Save call in Write. The cast throws InvalidCastException if the object read there is not
		// a SoundID.
		myObj.DialogSoundID = (CalteRia.Audio.SoundID)BinaryContentManager.Singleton.Read(reader);
		myObj.Duration = reader.ReadSingle();
		myObj.TextID = new CalteRia.System.Localisation.LocID(reader.ReadString());
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        DialogAction myObj = (DialogAction)obj;
		writer.Write(myObj.DialogSoundEnabled);
		BinaryContentManager.Singleton.Save(writer, myObj.DialogSoundID);
		writer.Write(myObj.Duration);
		// Only the ID string of TextID, taken through its CollectionID view, is written; Read
		// rebuilds a LocID from that string.
		writer.Write(((CollectionID)myObj.TextID).ID);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        DialogAction myObj = (DialogAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(DialogActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
