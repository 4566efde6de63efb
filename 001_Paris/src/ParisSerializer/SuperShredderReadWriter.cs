/*
 * Converts a SuperShredder actor to and from a flat binary stream and reports which reader-writer
 * types it relies on. Read and Write each hand off to the BossHenchmanReadWriter parent first, so
 * the parent's data comes before this class's fields, and then handle a long fixed sequence of
 * floats, strings, ranges, a rectangle and content-manager records. The stream carries no field
 * names or tags, so the order of calls in Read must match Write exactly; inserting, removing or
 * reordering one field shifts every later value. Both methods skip their own fields unless the
 * shared ParisObject.SerializingScope is Instance or All.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using static CalteRia.GameObjectAttributes;
using CalteRia.Graphics.Animations;
using CalteRia.Types;
using Paris.Game.Actor;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
  public class SuperShredderReadWriter : BossHenchmanReadWriter
  {
    /// <summary>
    /// The name of the class this ReadWriter is linked with
    /// </summary>
    /// <returns>String that holds the fully qualified class name</returns>
    public override string LinkedClass()
    {
      return "Paris.Game.Actor.SuperShredder";
    }

    public override int VERSION     
    { 
      get 
      { return 918027204; }
    }

    /// <summary>
    /// Fills obj from reader and creates it when the caller passes null; the ref parameter is how a
    /// newly made SuperShredder gets back to the caller.
    /// </summary>
    public override void Read(BinaryReader reader, ref object obj)
    {
      if (obj == null)
      {
        // Building the most derived type here, before base.Read runs, means the parent reader
        // receives an object that is already a SuperShredder, so the cast after base.Read can
        // succeed.
        obj = new SuperShredder();
      }

      // Write put the parent's fields first, so they must be consumed first; reading this class's
      // fields before this call would treat the parent's bytes as SuperShredder data.
      base.Read(reader, ref obj);
      SuperShredder SuperShredderInstance = (SuperShredder)obj;
      // The scope is read from a shared static rather than passed in, so writer and reader must
      // run under the same SerializingScope; if the writer used Instance and the reader some other
      // scope, this block would be skipped and every following value in the stream would be
      // misaligned.
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // Write replaces a null string with an empty one, so a property that was null before
        // saving comes back as an empty string rather than null.
        SuperShredderInstance.AfterImageFX = reader.ReadString();
        SuperShredderInstance.BurstDelayBeforeFirstAttack = reader.ReadSingle();
        SuperShredderInstance.BurstDelayBetweenWaves = reader.ReadSingle();
        // Animation references are stored as content-manager records rather than raw bytes; if the
        // record read here is not an AnimationID the cast fails, which shows that the field order
        // has drifted from Write.
        SuperShredderInstance.BurstEndAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        // A Range is stored as two consecutive floats, minimum then maximum; for example a
        // threshold of 50 to 80 is written as 50.0 and 80.0, eight bytes, and rebuilt here as
        // Range(50, 80).
        float BurstInterruptDamageThresholdmin = reader.ReadSingle();
        float BurstInterruptDamageThresholdmax = reader.ReadSingle();
        SuperShredderInstance.BurstInterruptDamageThreshold = new Range(BurstInterruptDamageThresholdmin, BurstInterruptDamageThresholdmax);
        SuperShredderInstance.BurstLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.BurstStartAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.BurstStartFXAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        float BurstWavesToSpawnmin = reader.ReadSingle();
        float BurstWavesToSpawnmax = reader.ReadSingle();
        SuperShredderInstance.BurstWavesToSpawn = new Range(BurstWavesToSpawnmin, BurstWavesToSpawnmax);
        SuperShredderInstance.FaceGrabAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FaceGrabChargeLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FaceGrabChargeMissAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FaceGrabChargeStartAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        float FireTrailChargeCountmin = reader.ReadSingle();
        float FireTrailChargeCountmax = reader.ReadSingle();
        SuperShredderInstance.FireTrailChargeCount = new Range(FireTrailChargeCountmin, FireTrailChargeCountmax);
        SuperShredderInstance.FireTrailDelayBetweenFlames = reader.ReadSingle();
        SuperShredderInstance.FireTrailEndAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FireTrailLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FireTrailSpeed = reader.ReadSingle();
        SuperShredderInstance.FireTrailStartAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.FireTrailTurnAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        float GrabCooldownAfterRandomTeleportmin = reader.ReadSingle();
        float GrabCooldownAfterRandomTeleportmax = reader.ReadSingle();
        SuperShredderInstance.GrabCooldownAfterRandomTeleport = new Range(GrabCooldownAfterRandomTeleportmin, GrabCooldownAfterRandomTeleportmax);
        float GrabCooldownAfterUsemin = reader.ReadSingle();
        float GrabCooldownAfterUsemax = reader.ReadSingle();
        SuperShredderInstance.GrabCooldownAfterUse = new Range(GrabCooldownAfterUsemin, GrabCooldownAfterUsemax);
        // Unlike the animation fields around it, this record is cast to Impulse, matching the Save
        // of GrabDashImpulse at the same position in Write.
        SuperShredderInstance.GrabDashImpulse = (Impulse)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.KOLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        float MutagenDamageDepthRangemin = reader.ReadSingle();
        float MutagenDamageDepthRangemax = reader.ReadSingle();
        SuperShredderInstance.MutagenDamageDepthRange = new Range(MutagenDamageDepthRangemin, MutagenDamageDepthRangemax);
        SuperShredderInstance.MutagenDamageRadius = reader.ReadSingle();
        SuperShredderInstance.MutagenDefectEndAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.MutagenDefectLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.MutagenDefectLoopDuration = reader.ReadSingle();
        SuperShredderInstance.MutagenDefectStartAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.MutagenStunDuration = reader.ReadSingle();
        // The rectangle is stored as four Int32 values in X, Y, Width, Height order, sixteen bytes
        // in all; a reach of (-20, 0, 60, 30) is read as -20, 0, 60, 30 and passed straight to the
        // Rectangle constructor.
        int ShadowCounterReachx = reader.ReadInt32();
        int ShadowCounterReachy = reader.ReadInt32();
        int ShadowCounterReachwidth = reader.ReadInt32();
        int ShadowCounterReachheight = reader.ReadInt32();
        SuperShredderInstance.ShadowCounterReach = new Rectangle(ShadowCounterReachx, ShadowCounterReachy, ShadowCounterReachwidth, ShadowCounterReachheight);
        SuperShredderInstance.ShadowLinkActivateCooldown = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkBarrierEndAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.ShadowLinkBarrierLoopAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.ShadowLinkBarrierStartAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.ShadowLinkParticleEffectInitialDelay = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkParticleEffectInterval = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkProjectileInitialDelay = reader.ReadSingle();
        float ShadowLinkProjectileRepeatDelaymin = reader.ReadSingle();
        float ShadowLinkProjectileRepeatDelaymax = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkProjectileRepeatDelay = new Range(ShadowLinkProjectileRepeatDelaymin, ShadowLinkProjectileRepeatDelaymax);
        // The fields follow the alphabetical order of their property names, which is why the regen
        // values come as four-player, single-player, two-player rather than by player count; Write
        // keeps the same sequence.
        SuperShredderInstance.ShadowLinkRegenFourPlayer = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkRegenSinglePlayer = reader.ReadSingle();
        SuperShredderInstance.ShadowLinkRegenTwoPlayer = reader.ReadSingle();
        SuperShredderInstance.StunnedAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.StunnedEndAnim = (AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
        SuperShredderInstance.TeleportBackInDelay = reader.ReadSingle();
      }
    }

    /// <summary>
    /// Writes the parent's record and then this class's fields; writeType is only forwarded to
    /// base.Write and is not used here.
    /// </summary>
    public override void Write(BinaryWriter writer, object obj, bool writeType)
    {
      base.Write(writer, obj, writeType);
      SuperShredder SuperShredderInstance = (SuperShredder)obj;
      // Must use the same scope test as Read, so that both sides agree on whether this block is
      // present in the stream.
      if (ParisObject.SerializingScope == PropertyScope.Instance ||
        ParisObject.SerializingScope == PropertyScope.All)
      {
        // BinaryWriter.Write(string) rejects null, so a missing value is written as an empty
        // string, which the length-prefixed encoding stores as a single zero byte.
        writer.Write((SuperShredderInstance.AfterImageFX == null ? "" : SuperShredderInstance.AfterImageFX));
        writer.Write(SuperShredderInstance.BurstDelayBeforeFirstAttack);
        writer.Write(SuperShredderInstance.BurstDelayBetweenWaves);
        // Each Save must sit at the same position as its matching content-manager Read in Read;
        // the content manager decides how the animation reference is encoded.
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.BurstEndAnim);
        // Min is written before Max to match the two ReadSingle calls that rebuild the Range.
        writer.Write(SuperShredderInstance.BurstInterruptDamageThreshold.Min);
        writer.Write(SuperShredderInstance.BurstInterruptDamageThreshold.Max);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.BurstLoopAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.BurstStartAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.BurstStartFXAnim);
        writer.Write(SuperShredderInstance.BurstWavesToSpawn.Min);
        writer.Write(SuperShredderInstance.BurstWavesToSpawn.Max);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FaceGrabAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FaceGrabChargeLoopAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FaceGrabChargeMissAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FaceGrabChargeStartAnim);
        writer.Write(SuperShredderInstance.FireTrailChargeCount.Min);
        writer.Write(SuperShredderInstance.FireTrailChargeCount.Max);
        writer.Write(SuperShredderInstance.FireTrailDelayBetweenFlames);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FireTrailEndAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FireTrailLoopAnim);
        writer.Write(SuperShredderInstance.FireTrailSpeed);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FireTrailStartAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.FireTrailTurnAnim);
        writer.Write(SuperShredderInstance.GrabCooldownAfterRandomTeleport.Min);
        writer.Write(SuperShredderInstance.GrabCooldownAfterRandomTeleport.Max);
        writer.Write(SuperShredderInstance.GrabCooldownAfterUse.Min);
        writer.Write(SuperShredderInstance.GrabCooldownAfterUse.Max);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.GrabDashImpulse);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.KOLoopAnim);
        writer.Write(SuperShredderInstance.MutagenDamageDepthRange.Min);
        writer.Write(SuperShredderInstance.MutagenDamageDepthRange.Max);
        writer.Write(SuperShredderInstance.MutagenDamageRadius);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.MutagenDefectEndAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.MutagenDefectLoopAnim);
        writer.Write(SuperShredderInstance.MutagenDefectLoopDuration);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.MutagenDefectStartAnim);
        writer.Write(SuperShredderInstance.MutagenStunDuration);
        // X, Y, Width, Height as four Int32 values, the order the Rectangle constructor in Read
        // expects.
        writer.Write(SuperShredderInstance.ShadowCounterReach.X);
        writer.Write(SuperShredderInstance.ShadowCounterReach.Y);
        writer.Write(SuperShredderInstance.ShadowCounterReach.Width);
        writer.Write(SuperShredderInstance.ShadowCounterReach.Height);
        writer.Write(SuperShredderInstance.ShadowLinkActivateCooldown);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.ShadowLinkBarrierEndAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.ShadowLinkBarrierLoopAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.ShadowLinkBarrierStartAnim);
        writer.Write(SuperShredderInstance.ShadowLinkParticleEffectInitialDelay);
        writer.Write(SuperShredderInstance.ShadowLinkParticleEffectInterval);
        writer.Write(SuperShredderInstance.ShadowLinkProjectileInitialDelay);
        writer.Write(SuperShredderInstance.ShadowLinkProjectileRepeatDelay.Min);
        writer.Write(SuperShredderInstance.ShadowLinkProjectileRepeatDelay.Max);
        writer.Write(SuperShredderInstance.ShadowLinkRegenFourPlayer);
        writer.Write(SuperShredderInstance.ShadowLinkRegenSinglePlayer);
        writer.Write(SuperShredderInstance.ShadowLinkRegenTwoPlayer);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.StunnedAnim);
        BinaryContentManager.Singleton.Save(writer, SuperShredderInstance.StunnedEndAnim);
        writer.Write(SuperShredderInstance.TeleportBackInDelay);
      }
    }

    /// <summary>
    /// Returns the parent's dependency list with this reader-writer's assembly-qualified name
    /// appended, so the list runs from the base class down to the most derived one along the
    /// inheritance chain.
    /// </summary>
    public override List<string> GetDependencies(object obj)
    {
      SuperShredder SuperShredderInstance = (SuperShredder)obj;

      List<string> Dependencies = base.GetDependencies(obj);
      // The list returned by base is extended in place and returned, not copied.
      Dependencies.Add(typeof(SuperShredderReadWriter).AssemblyQualifiedName);

      return Dependencies;
    }
  }
}
