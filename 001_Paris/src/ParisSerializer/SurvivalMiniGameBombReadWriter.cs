/*
 * Stores and restores the physics tuning of a SurvivalMiniGameBomb after the data handled by
 * ProjectileReadWriter. Ten floats follow the parent's record, then one Boolean, in a fixed order
 * shared by Read and Write; because the stream has no field tags, that order is the format. All
 * eleven values are skipped on both sides unless SerializingScope is Instance or All.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalMiniGameBombReadWriter : ProjectileReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalMiniGameBomb";
    }

    public override int VERSION     
    { 
      get 
      { return 980960264; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // A null obj is replaced with a new SurvivalMiniGameBomb before base.Read, which lets the
        // cast after it succeed.
        obj = new SurvivalMiniGameBomb();
      }

      base.Read(reader, ref obj);
      SurvivalMiniGameBomb SurvivalMiniGameBombInstance = (SurvivalMiniGameBomb)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Values come in the alphabetical order of their property names rather than in horizontal
        // and vertical pairs; for example, HitSpeedHorizontal is read between the two gain values
        // and the two maximum values.
        SurvivalMiniGameBombInstance.GravityAcceleration = reader.ReadSingle();
        SurvivalMiniGameBombInstance.GravityMaxSpeed = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedGainHorizontal = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedGainVertical = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedHorizontal = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedMaxHorizontal = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedMaxVertical = reader.ReadSingle();
        SurvivalMiniGameBombInstance.HitSpeedVertical = reader.ReadSingle();
        SurvivalMiniGameBombInstance.InitialSpeedHorizontal = reader.ReadSingle();
        SurvivalMiniGameBombInstance.InitialSpeedVertical = reader.ReadSingle();
        // BinaryReader reads a bool as one byte, so this block is ten four-byte floats plus one
        // byte, 41 bytes after the parent's record.
        SurvivalMiniGameBombInstance.UseReticleShadow = reader.ReadBoolean();
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SurvivalMiniGameBomb SurvivalMiniGameBombInstance = (SurvivalMiniGameBomb)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Same order as Read; a new field must be added at the same position in both methods.
        writer.Write(SurvivalMiniGameBombInstance.GravityAcceleration);
        writer.Write(SurvivalMiniGameBombInstance.GravityMaxSpeed);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedGainHorizontal);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedGainVertical);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedHorizontal);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedMaxHorizontal);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedMaxVertical);
        writer.Write(SurvivalMiniGameBombInstance.HitSpeedVertical);
        writer.Write(SurvivalMiniGameBombInstance.InitialSpeedHorizontal);
        writer.Write(SurvivalMiniGameBombInstance.InitialSpeedVertical);
        writer.Write(SurvivalMiniGameBombInstance.UseReticleShadow);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalMiniGameBomb SurvivalMiniGameBombInstance = (SurvivalMiniGameBomb)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries from ProjectileReadWriter.
      Dependencies.Add(typeof(SurvivalMiniGameBombReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
