/*
 * Serializes a hop action after its base action fields. The stream holds five animation names, a
 * duration, an intensity, a 3D target point and a target cast id. Because these follow
 * alphabetical order of property name, the float and string fields interleave.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class HopCutsceneActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.HopCutsceneAction";
    }
    
    public override int VERSION
    {
        get
        {
            return -1543450671;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new HopCutsceneAction();
		}
        base.Read(reader, ref obj);

        HopCutsceneAction myObj = (HopCutsceneAction)obj;
		myObj.AnticAnim = reader.ReadString();
		// Duration and Intensity are 4-byte floats sitting between the animation strings, so Read
		// and Write must keep this exact interleaving.
		myObj.Duration = reader.ReadSingle();
		myObj.FallAnim = reader.ReadString();
		myObj.Intensity = reader.ReadSingle();
		myObj.JumpAnim = reader.ReadString();
		myObj.LandAnim = reader.ReadString();
		myObj.PeakAnim = reader.ReadString();
		// Target is three floats in X, Y, Z order, 12 bytes.
		float TargetX = reader.ReadSingle();
		float TargetY = reader.ReadSingle();
		float TargetZ = reader.ReadSingle();
		myObj.Target = new Microsoft.Xna.Framework.Vector3(TargetX, TargetY, TargetZ);
		// The Guid is stored in string form, and a malformed string throws FormatException here.
		myObj.TargetCastID = new System.Guid(reader.ReadString());
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        HopCutsceneAction myObj = (HopCutsceneAction)obj;
		// Each null animation name is stored as "", so it reads back as an empty string rather
		// than null.
		writer.Write(myObj.AnticAnim != null ? myObj.AnticAnim : "");
		writer.Write(myObj.Duration);
		writer.Write(myObj.FallAnim != null ? myObj.FallAnim : "");
		writer.Write(myObj.Intensity);
		writer.Write(myObj.JumpAnim != null ? myObj.JumpAnim : "");
		writer.Write(myObj.LandAnim != null ? myObj.LandAnim : "");
		writer.Write(myObj.PeakAnim != null ? myObj.PeakAnim : "");
		writer.Write(myObj.Target.X);
		writer.Write(myObj.Target.Y);
		writer.Write(myObj.Target.Z);
		writer.Write(myObj.TargetCastID.ToString());
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        HopCutsceneAction myObj = (HopCutsceneAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(HopCutsceneActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
