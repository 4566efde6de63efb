/*
 * Serializes a SurvivalPortal: after the Actor2dReadWriter parent writes or reads its part, this
 * class adds an opened-sound record, a two-float reach vector and a spawn height offset.
 * SurvivalSpawnPortalReadWriter derives from this class, so this layout also sits inside each
 * spawn portal's record.
 */
using CalteRia;
using CalteRia.Audio;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using Paris.Game.Actor;
using Microsoft.Xna.Framework;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SurvivalPortalReadWriter : Actor2dReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SurvivalPortal";
    }

    public override int VERSION     
    { 
      get 
      { return 121275690; }
    }

    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // Created only when obj is null; a subclass reader that passes in its own object keeps
        // that object.
        obj = new SurvivalPortal();
      }

      base.Read(reader, ref obj);
      SurvivalPortal SurvivalPortalInstance = (SurvivalPortal)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Sound references go through the content manager and come back as a SoundID.
        SurvivalPortalInstance.OpenedSound = (SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        // The vector is stored as X then Y floats; a reach of (48, 16) takes eight bytes and is
        // read back into Vector2(48, 16).
        float PortalReachx = reader.ReadSingle();
        float PortalReachy = reader.ReadSingle();
        SurvivalPortalInstance.PortalReach = (Vector2)new Vector2(PortalReachx, PortalReachy);
        SurvivalPortalInstance.SpawnHeightOffset = reader.ReadSingle();
      }
    }

    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SurvivalPortal SurvivalPortalInstance = (SurvivalPortal)obj;
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        BinaryContentManager.Singleton.Save(writer, SurvivalPortalInstance.OpenedSound);
        // X before Y, matching the two ReadSingle calls in Read.
        writer.Write(SurvivalPortalInstance.PortalReach.X);
        writer.Write(SurvivalPortalInstance.PortalReach.Y);
        writer.Write(SurvivalPortalInstance.SpawnHeightOffset);
      }
    }

    public override List<string> GetDependencies(object obj)
    {
      SurvivalPortal SurvivalPortalInstance = (SurvivalPortal)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // Appends this class's name after the entries from Actor2dReadWriter.
      Dependencies.Add(typeof(SurvivalPortalReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
