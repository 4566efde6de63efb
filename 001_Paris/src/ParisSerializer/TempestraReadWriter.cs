/*
 * Reads and writes a Tempestra on top of the BossHenchmanReadWriter data: first two object handles
 * stored as GUID strings, then two HP ratio thresholds, a zap delay, an effect path and a zap
 * radius. The handles and the other fields sit in two consecutive scope-checked blocks with the
 * same test, and Read and Write keep that two-block order.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using System;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class TempestraReadWriter : BossHenchmanReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.Tempestra";
    }

    public override int VERSION     
    { 
      get 
      { return 205577207; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        obj = new Tempestra();
      }

      base.Read(reader, ref obj);
      Tempestra TempestraInstance = (Tempestra)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Each handle is stored as the string form of its Id and rebuilt by parsing; Guid.Parse
        // throws FormatException if the stored text is not a valid GUID.
        TempestraInstance.RahzarInstanceHandle = new GameObjectHandle(Guid.Parse(reader.ReadString()));
        TempestraInstance.TokkaInstanceHandle = new GameObjectHandle(Guid.Parse(reader.ReadString()));
      }
      // This uses the same condition as the block above, so both blocks are read or both are
      // skipped, and the handles always come before the numeric fields.
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        TempestraInstance.GoonsHPRatioThreshold1 = reader.ReadSingle();
        TempestraInstance.GoonsHPRatioThreshold2 = reader.ReadSingle();
        TempestraInstance.TimeBeforeZap = reader.ReadSingle();
        // A path saved as null comes back as an empty string, because Write stores an empty string
        // for null.
        TempestraInstance.ZapRingFXPath = reader.ReadString();
        TempestraInstance.ZapRingRadius = reader.ReadSingle();
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      Tempestra TempestraInstance = (Tempestra)obj;
      // Id.ToString() produces the standard hyphenated GUID text, which Guid.Parse in Read
      // accepts.
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        { writer.Write(TempestraInstance.RahzarInstanceHandle.Id.ToString()); }

        { writer.Write(TempestraInstance.TokkaInstanceHandle.Id.ToString()); }

      }
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        writer.Write(TempestraInstance.GoonsHPRatioThreshold1);
        writer.Write(TempestraInstance.GoonsHPRatioThreshold2);
        writer.Write(TempestraInstance.TimeBeforeZap);
        // BinaryWriter.Write(string) rejects null, so a null path is written as an empty string.
        writer.Write((TempestraInstance.ZapRingFXPath == null ? "" : TempestraInstance.ZapRingFXPath));
        writer.Write(TempestraInstance.ZapRingRadius);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      Tempestra TempestraInstance = (Tempestra)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries from BossHenchmanReadWriter.
      Dependencies.Add(typeof(TempestraReadWriter).AssemblyQualifiedName);
      return Dependencies;
    }
  }
}
