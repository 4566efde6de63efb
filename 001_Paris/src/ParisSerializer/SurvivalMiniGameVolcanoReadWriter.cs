/*
 * Saves and loads a SurvivalMiniGameVolcano: BreakableReadWriter handles the parent data, and this
 * class adds three shake floats, an effect path string and a shake animation record. Read mirrors
 * Write step by step, and both skip the volcano fields unless SerializingScope is Instance or All.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using CalteRia.Graphics.Animations;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalMiniGameVolcanoReadWriter : BreakableReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalMiniGameVolcano";
    }

    public override int VERSION     
    { 
      get 
      { return -1813024719; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // Made here when obj is null, so base.Read and the cast below both work on a
        // SurvivalMiniGameVolcano.
        obj = new SurvivalMiniGameVolcano();
      }

      base.Read(reader, ref obj);
      SurvivalMiniGameVolcano SurvivalMiniGameVolcanoInstance = (SurvivalMiniGameVolcano)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        SurvivalMiniGameVolcanoInstance.PreShakeAmplitude = reader.ReadSingle();
        SurvivalMiniGameVolcanoInstance.PreShakeDuration = reader.ReadSingle();
        SurvivalMiniGameVolcanoInstance.PreShakeFrequency = reader.ReadSingle();
        // A path saved as null arrives here as an empty string, because Write substitutes an empty
        // string for null.
        SurvivalMiniGameVolcanoInstance.ResetFXPath = reader.ReadString();
        // Read through the shared content manager and cast to AnimationID; the cast fails if the
        // stream is out of step with Write.
        SurvivalMiniGameVolcanoInstance.ShakeAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SurvivalMiniGameVolcano SurvivalMiniGameVolcanoInstance = (SurvivalMiniGameVolcano)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        writer.Write(SurvivalMiniGameVolcanoInstance.PreShakeAmplitude);
        writer.Write(SurvivalMiniGameVolcanoInstance.PreShakeDuration);
        writer.Write(SurvivalMiniGameVolcanoInstance.PreShakeFrequency);
        // BinaryWriter.Write(string) rejects null, hence the empty-string substitute.
        writer.Write((SurvivalMiniGameVolcanoInstance.ResetFXPath == null ? "" : SurvivalMiniGameVolcanoInstance.ResetFXPath));
        // Handed to the content manager so that the animation reference uses the encoding Read
        // expects at this position.
        BinaryContentManager.Singleton.Save(writer, SurvivalMiniGameVolcanoInstance.ShakeAnim);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalMiniGameVolcano SurvivalMiniGameVolcanoInstance = (SurvivalMiniGameVolcano)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries from BreakableReadWriter.
      Dependencies.Add(typeof(SurvivalMiniGameVolcanoReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
