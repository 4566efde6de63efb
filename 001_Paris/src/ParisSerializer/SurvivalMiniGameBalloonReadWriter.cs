/*
 * Adds one float, HPLossRate, after the record that BalloonMiniGameReadWriter writes for a
 * SurvivalMiniGameBalloon, and reads it back after the parent's data. The float is present only
 * when SerializingScope is Instance or All, and that must hold on both sides.
 */
using CalteRia;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalMiniGameBalloonReadWriter : BalloonMiniGameReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalMiniGameBalloon";
    }

    public override int VERSION     
    { 
      get 
      { return 2052429398; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // The object is created here when the caller passes null, so base.Read fills an object
        // that is already of this type.
        obj = new SurvivalMiniGameBalloon();
      }

      base.Read(reader, ref obj);
      SurvivalMiniGameBalloon SurvivalMiniGameBalloonInstance = (SurvivalMiniGameBalloon)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // These four bytes follow the parent's record; reading them before base.Read would take
        // the parent's first bytes instead.
        SurvivalMiniGameBalloonInstance.HPLossRate = reader.ReadSingle();
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SurvivalMiniGameBalloon SurvivalMiniGameBalloonInstance = (SurvivalMiniGameBalloon)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        writer.Write(SurvivalMiniGameBalloonInstance.HPLossRate);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalMiniGameBalloon SurvivalMiniGameBalloonInstance = (SurvivalMiniGameBalloon)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries the parent built.
      Dependencies.Add(typeof(SurvivalMiniGameBalloonReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
