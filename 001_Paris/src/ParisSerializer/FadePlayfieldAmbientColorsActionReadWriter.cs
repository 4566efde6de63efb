/*
 * Serializes a colour fade action after its base action fields. Background and foreground each
 * have an end colour, a flag for starting from the current colour, and a start colour, with the
 * duration between the two groups. Every colour is four bytes R, G, B, A, so the fixed part after
 * the base is 22 bytes: 4+1+4 for the background, 4 for the duration and 4+1+4 for the foreground.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class FadePlayfieldAmbientColorsActionReadWriter : CutsceneActionReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.FadePlayfieldAmbientColorsAction";
    }
    
    public override int VERSION
    {
        get
        {
            return -1437233909;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new FadePlayfieldAmbientColorsAction();
		}
        base.Read(reader, ref obj);

        FadePlayfieldAmbientColorsAction myObj = (FadePlayfieldAmbientColorsAction)obj;
		// Fields follow alphabetical order of property name, so End comes before FromCurrent and
		// Start here; Write uses the same sequence.
		byte BackgroundColorEndR = reader.ReadByte();
		byte BackgroundColorEndG = reader.ReadByte();
		byte BackgroundColorEndB = reader.ReadByte();
		byte BackgroundColorEndA = reader.ReadByte();
		myObj.BackgroundColorEnd = new Microsoft.Xna.Framework.Color(BackgroundColorEndR, BackgroundColorEndG, BackgroundColorEndB, BackgroundColorEndA);
		// The start colour is stored even when this flag is set, so the layout never depends on
		// the flag.
		myObj.BackgroundColorFromCurrent = reader.ReadBoolean();
		byte BackgroundColorStartR = reader.ReadByte();
		byte BackgroundColorStartG = reader.ReadByte();
		byte BackgroundColorStartB = reader.ReadByte();
		byte BackgroundColorStartA = reader.ReadByte();
		myObj.BackgroundColorStart = new Microsoft.Xna.Framework.Color(BackgroundColorStartR, BackgroundColorStartG, BackgroundColorStartB, BackgroundColorStartA);
		// Duration is a single 4-byte float placed between the background and foreground groups.
		myObj.Duration = reader.ReadSingle();
		byte ForegroundColorEndR = reader.ReadByte();
		byte ForegroundColorEndG = reader.ReadByte();
		byte ForegroundColorEndB = reader.ReadByte();
		byte ForegroundColorEndA = reader.ReadByte();
		myObj.ForegroundColorEnd = new Microsoft.Xna.Framework.Color(ForegroundColorEndR, ForegroundColorEndG, ForegroundColorEndB, ForegroundColorEndA);
		// As with the background, the foreground start colour follows its flag whether or not the
		// flag is set.
		myObj.ForegroundColorFromCurrent = reader.ReadBoolean();
		byte ForegroundColorStartR = reader.ReadByte();
		byte ForegroundColorStartG = reader.ReadByte();
		byte ForegroundColorStartB = reader.ReadByte();
		byte ForegroundColorStartA = reader.ReadByte();
		myObj.ForegroundColorStart = new Microsoft.Xna.Framework.Color(ForegroundColorStartR, ForegroundColorStartG, ForegroundColorStartB, ForegroundColorStartA);
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        FadePlayfieldAmbientColorsAction myObj = (FadePlayfieldAmbientColorsAction)obj;
		// Each channel byte is written separately in R, G, B, A order, matching the four ReadByte
		// calls in Read.
		writer.Write(myObj.BackgroundColorEnd.R);
		writer.Write(myObj.BackgroundColorEnd.G);
		writer.Write(myObj.BackgroundColorEnd.B);
		writer.Write(myObj.BackgroundColorEnd.A);
		writer.Write(myObj.BackgroundColorFromCurrent);
		writer.Write(myObj.BackgroundColorStart.R);
		writer.Write(myObj.BackgroundColorStart.G);
		writer.Write(myObj.BackgroundColorStart.B);
		writer.Write(myObj.BackgroundColorStart.A);
		writer.Write(myObj.Duration);
		writer.Write(myObj.ForegroundColorEnd.R);
		writer.Write(myObj.ForegroundColorEnd.G);
		writer.Write(myObj.ForegroundColorEnd.B);
		writer.Write(myObj.ForegroundColorEnd.A);
		writer.Write(myObj.ForegroundColorFromCurrent);
		writer.Write(myObj.ForegroundColorStart.R);
		writer.Write(myObj.ForegroundColorStart.G);
		writer.Write(myObj.ForegroundColorStart.B);
		writer.Write(myObj.ForegroundColorStart.A);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        FadePlayfieldAmbientColorsAction myObj = (FadePlayfieldAmbientColorsAction)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(FadePlayfieldAmbientColorsActionReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
