/*
 * Round-trips four integer thresholds of a SurvivalMiniGameBreakable on top of the data that
 * BreakableReadWriter handles. Read and Write call the parent first and then handle the four Int32
 * values in the same fixed order, but only when SerializingScope is Instance or All.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalMiniGameBreakableReadWriter : BreakableReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalMiniGameBreakable";
    }

    public override int VERSION     
    { 
      get 
      { return -2135271237; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // Creating the derived object before base.Read means the parent fills a
        // SurvivalMiniGameBreakable, so the cast below holds.
        obj = new SurvivalMiniGameBreakable();
      }

      base.Read(reader, ref obj);
      SurvivalMiniGameBreakable SurvivalMiniGameBreakableInstance = (SurvivalMiniGameBreakable)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Each value takes four bytes, so the block is sixteen bytes; changing any of these
        // properties to a float on one side only would shift the values that follow.
        SurvivalMiniGameBreakableInstance.HPThresholdCrystalShardToGain = reader.ReadInt32();
        SurvivalMiniGameBreakableInstance.HPThresholdInitial = reader.ReadInt32();
        SurvivalMiniGameBreakableInstance.HPThresholdPerAdditionalPlayer = reader.ReadInt32();
        SurvivalMiniGameBreakableInstance.MaxHPGainPerAdditionalPlayer = reader.ReadInt32();
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SurvivalMiniGameBreakable SurvivalMiniGameBreakableInstance = (SurvivalMiniGameBreakable)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // The order must match the four ReadInt32 calls in Read: crystal-shard threshold, initial
        // threshold, per-player threshold, then per-player max HP gain.
        writer.Write(SurvivalMiniGameBreakableInstance.HPThresholdCrystalShardToGain);
        writer.Write(SurvivalMiniGameBreakableInstance.HPThresholdInitial);
        writer.Write(SurvivalMiniGameBreakableInstance.HPThresholdPerAdditionalPlayer);
        writer.Write(SurvivalMiniGameBreakableInstance.MaxHPGainPerAdditionalPlayer);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalMiniGameBreakable SurvivalMiniGameBreakableInstance = (SurvivalMiniGameBreakable)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries from BreakableReadWriter.
      Dependencies.Add(typeof(SurvivalMiniGameBreakableReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
