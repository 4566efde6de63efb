/*
 * Adds one string, GameObjectName, to the stream after everything its
 * BasicGameObjectCutsceneCastReadWriter base reads and writes.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class GameObjectCutsceneCastReadWriter : BasicGameObjectCutsceneCastReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.GameObjectCutsceneCast";
    }
    
    public override int VERSION
    {
        get
        {
            return 1368159649;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			// Creating the concrete cast when obj is null lets the base chain fill a
			// GameObjectCutsceneCast.
			obj = new GameObjectCutsceneCast();
		}
        base.Read(reader, ref obj);

        GameObjectCutsceneCast myObj = (GameObjectCutsceneCast)obj;
		myObj.GameObjectName = reader.ReadString();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        GameObjectCutsceneCast myObj = (GameObjectCutsceneCast)obj;
		// A null name is written as "", so after reading, GameObjectName is never null.
		writer.Write(myObj.GameObjectName != null ? myObj.GameObjectName : "");
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        GameObjectCutsceneCast myObj = (GameObjectCutsceneCast)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(GameObjectCutsceneCastReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
