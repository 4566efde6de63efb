/*
 * Serializes an eased translation action after its base action fields. The stream holds a
 * duration, the easing direction and type, a 3D target point, and the id of a target cast, in
 * alphabetical order of property name.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class EasingTranslationActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.EasingTranslationAction";
    }
    
    public override int VERSION
    {
        get
        {
            return 1066106269;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new EasingTranslationAction();
		}
        base.Read(reader, ref obj);

        EasingTranslationAction myObj = (EasingTranslationAction)obj;
		myObj.Duration = reader.ReadSingle();
		// Enums are stored as their Int32 values, so renumbering EasingDirection or EasingType
		// changes the meaning of saved data. Values without a named member still cast without
		// error.
		myObj.EaseDirection = (Paris.System.Helper.EasingDirection)reader.ReadInt32();
		myObj.EaseType = (Paris.System.Helper.EasingType)reader.ReadInt32();
		// Target is three 4-byte floats in X, Y, Z order, 12 bytes in all.
		float TargetX = reader.ReadSingle();
		float TargetY = reader.ReadSingle();
		float TargetZ = reader.ReadSingle();
		myObj.Target = new Microsoft.Xna.Framework.Vector3(TargetX, TargetY, TargetZ);
		// The cast id is a Guid in string form, the same encoding CutsceneCast uses for Id; a
		// malformed string throws FormatException.
		myObj.TargetCastID = new System.Guid(reader.ReadString());
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        EasingTranslationAction myObj = (EasingTranslationAction)obj;
		writer.Write(myObj.Duration);
		writer.Write((int)myObj.EaseDirection);
		writer.Write((int)myObj.EaseType);
		writer.Write(myObj.Target.X);
		writer.Write(myObj.Target.Y);
		writer.Write(myObj.Target.Z);
		writer.Write(myObj.TargetCastID.ToString());
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        EasingTranslationAction myObj = (EasingTranslationAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(EasingTranslationActionReadWriter).AssemblyQualifiedName);
		// Besides this reader-writer, the two enum types whose Int32 values are stored above are
		// listed as dependencies.
		dependendList.Add(typeof(Paris.System.Helper.EasingDirection).AssemblyQualifiedName);
		dependendList.Add(typeof(Paris.System.Helper.EasingType).AssemblyQualifiedName);
        return dependendList;
	}
}
