/*
 * Extends the cutscene cast layout with the look and behaviour of a dialog box. The base
 * CutsceneCastReadWriter handles Id, Name and StartVisible first; this class then reads and writes
 * its own fields in alphabetical order of property name. Vectors are split into float components
 * and colours into four bytes R, G, B, A, while the font and text sound go through
 * BinaryContentManager. A new field must be inserted at the same place in both Read and Write, or
 * every later field shifts.
 */
using CalteRia;
using CalteRia.Cutscenes;
using CalteRia.System;

namespace ParisSerializer;

public class DialogCutsceneCastReadWriter : CutsceneCastReadWriter
{
    public override string LinkedClass()
    {
        return "CalteRia.Cutscenes.DialogCutsceneCast";
    }
    
    public override int VERSION
    {
        get
        {
            return -838406875;
        }
    }
    
    public override void Read(System.IO.BinaryReader reader, ref object obj)
    {
		if(obj == null)
		{
			obj = new DialogCutsceneCast();
		}
        base.Read(reader, ref obj);

        DialogCutsceneCast myObj = (DialogCutsceneCast)obj;
		// Each Vector2 takes two 4-byte floats, X then Y, so BoxSize uses 8 bytes.
		float BoxSizeX = reader.ReadSingle();
		float BoxSizeY = reader.ReadSingle();
		myObj.BoxSize = new Microsoft.Xna.Framework.Vector2(BoxSizeX, BoxSizeY);
		myObj.BoxTexturePath = reader.ReadString();
		myObj.CenterText = reader.ReadBoolean();
		// Colours take one byte per channel, so a drop shadow of R 0, G 0, B 0, A 128 is stored as
		// the four bytes 0, 0, 0, 128.
		byte DropShadowColorR = reader.ReadByte();
		byte DropShadowColorG = reader.ReadByte();
		byte DropShadowColorB = reader.ReadByte();
		byte DropShadowColorA = reader.ReadByte();
		myObj.DropShadowColor = new Microsoft.Xna.Framework.Color(DropShadowColorR, DropShadowColorG, DropShadowColorB, DropShadowColorA);
		float DropShadowOffsetX = reader.ReadSingle();
		float DropShadowOffsetY = reader.ReadSingle();
		myObj.DropShadowOffset = new Microsoft.Xna.Framework.Vector2(DropShadowOffsetX, DropShadowOffsetY);
		myObj.IsInteractive = reader.ReadBoolean();
		float LineOffsetX = reader.ReadSingle();
		float LineOffsetY = reader.ReadSingle();
		myObj.LineOffset = new Microsoft.Xna.Framework.Vector2(LineOffsetX, LineOffsetY);
		myObj.MoreArrowPath = reader.ReadString();
		// Position is a Vector3 of three floats, 12 bytes. It is set through a cast to
		// CutsceneCast, so the Position member as seen on CutsceneCast is used even if the
		// subclass declares one with the same name.
		float PositionX = reader.ReadSingle();
		float PositionY = reader.ReadSingle();
		float PositionZ = reader.ReadSingle();
		((CutsceneCast)myObj).Position = new Microsoft.Xna.Framework.Vector3(PositionX, PositionY, PositionZ);
		byte TextColorR = reader.ReadByte();
		byte TextColorG = reader.ReadByte();
		byte TextColorB = reader.ReadByte();
		byte TextColorA = reader.ReadByte();
		myObj.TextColor = new Microsoft.Xna.Framework.Color(TextColorR, TextColorG, TextColorB, TextColorA);
		// The font id is read through the content manager at this point, between TextColor and
		// TextOffset, matching the Save call in Write.
		myObj.TextFont = (CalteRia.Graphics.Font.FontID)BinaryContentManager.Singleton.Read(reader);
		float TextOffsetX = reader.ReadSingle();
		float TextOffsetY = reader.ReadSingle();
		myObj.TextOffset = new Microsoft.Xna.Framework.Vector2(TextOffsetX, TextOffsetY);
		myObj.TextSound = (CalteRia.Audio.SoundID)BinaryContentManager.Singleton.Read(reader);
		myObj.TextSoundEnabled = reader.ReadBoolean();
		myObj.TextSpeed = reader.ReadSingle();
    }

    public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
    {
        base.Write(writer, obj, writeType);
        
        DialogCutsceneCast myObj = (DialogCutsceneCast)obj;
		writer.Write(myObj.BoxSize.X);
		writer.Write(myObj.BoxSize.Y);
		// A null texture path is stored as "", so it comes back as an empty string, as does
		// MoreArrowPath below.
		writer.Write(myObj.BoxTexturePath != null ? myObj.BoxTexturePath : "");
		writer.Write(myObj.CenterText);
		writer.Write(myObj.DropShadowColor.R);
		writer.Write(myObj.DropShadowColor.G);
		writer.Write(myObj.DropShadowColor.B);
		writer.Write(myObj.DropShadowColor.A);
		writer.Write(myObj.DropShadowOffset.X);
		writer.Write(myObj.DropShadowOffset.Y);
		writer.Write(myObj.IsInteractive);
		writer.Write(myObj.LineOffset.X);
		writer.Write(myObj.LineOffset.Y);
		writer.Write(myObj.MoreArrowPath != null ? myObj.MoreArrowPath : "");
		// The same CutsceneCast cast as in Read, so both sides use the same Position member.
		writer.Write(((CutsceneCast)myObj).Position.X);
		writer.Write(((CutsceneCast)myObj).Position.Y);
		writer.Write(((CutsceneCast)myObj).Position.Z);
		writer.Write(myObj.TextColor.R);
		writer.Write(myObj.TextColor.G);
		writer.Write(myObj.TextColor.B);
		writer.Write(myObj.TextColor.A);
		BinaryContentManager.Singleton.Save(writer, myObj.TextFont);
		writer.Write(myObj.TextOffset.X);
		writer.Write(myObj.TextOffset.Y);
		BinaryContentManager.Singleton.Save(writer, myObj.TextSound);
		writer.Write(myObj.TextSoundEnabled);
		writer.Write(myObj.TextSpeed);
    }
    
    public override System.Collections.Generic.List<string> GetDependencies(object obj)
    {
        DialogCutsceneCast myObj = (DialogCutsceneCast)obj;
        System.Collections.Generic.List<string> dependendList = base.GetDependencies(obj);

        dependendList.Add(typeof(DialogCutsceneCastReadWriter).AssemblyQualifiedName);
        return dependendList;
	}
}
