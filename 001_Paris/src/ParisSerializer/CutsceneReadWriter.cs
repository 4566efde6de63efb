/*
 * Serializes a cutscene as its cast list, its chapters and a ready flag. Casts and chapter actions
 * go through BinaryContentManager.Singleton one element at a time. Chapters themselves are written
 * inline with no per-chapter type data and are rebuilt with new CutsceneChapter on read.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class CutsceneReadWriter : BinaryReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.Cutscene";
    }
    
    public override int VERSION
    {
        get
        {
            return 1274022155;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new Cutscene();
		}
        base.Read(reader, ref obj);

        // Every list is stored as an Int32 count followed by its items. For two casts and one
        // chapter with three actions, the stream holds 2, two casts, 1, 3, three actions, the
        // chapter name, then the bool.
        Cutscene myObj = (Cutscene)obj;
		{
			int Item1Length = reader.ReadInt32();
			for(int i = 0; i < Item1Length; ++i)
			{
				CutsceneCast value = (CutsceneCast)BinaryContentManager.Singleton.Read(reader);
				// Items are appended with Add, so any casts already in the list stay in front of
				// the loaded ones.
				myObj.Casting.Add(value);
			}
		}
		{
			int Item2Length = reader.ReadInt32();
			for(int k = 0; k < Item2Length; ++k)
			{
				CutsceneChapter value2 = new CutsceneChapter();
				{
					int Item3Length = reader.ReadInt32();
					for(int m = 0; m < Item3Length; ++m)
					{
						// Each element must be a CutsceneAction; anything else makes this cast
						// throw InvalidCastException.
						CutsceneAction value3 = (CutsceneAction)BinaryContentManager.Singleton.Read(reader);
						value2.Actions.Add(value3);
					}
				}
				value2.Name = reader.ReadString();
				myObj.Chapters.Add(value2);
			}
		}
		myObj.WaitUntilPlayersReady = reader.ReadBoolean();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        Cutscene myObj = (Cutscene)obj;
		writer.Write(myObj.Casting.Count);
		for(int i = 0; i < myObj.Casting.Count; ++i)
		{
			BinaryContentManager.Singleton.Save(writer, myObj.Casting[i]);
		}
		writer.Write(myObj.Chapters.Count);
		for(int k = 0; k < myObj.Chapters.Count; ++k)
		{
			writer.Write(myObj.Chapters[k].Actions.Count);
			for(int m = 0; m < myObj.Chapters[k].Actions.Count; ++m)
			{
				BinaryContentManager.Singleton.Save(writer, myObj.Chapters[k].Actions[m]);
			}
			// The name comes after the actions, matching the read order above; a null name is
			// stored as "".
			writer.Write(myObj.Chapters[k].Name != null ? myObj.Chapters[k].Name : "");
		}
		writer.Write(myObj.WaitUntilPlayersReady);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        Cutscene myObj = (Cutscene)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(CutsceneReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
