/*
 * Reads and writes the Character part of an actor's binary record, after Actor2dReadWriter has
 * handled its own part. Two blocks follow, each guarded by the static
 * CalteRia.ParisObject.SerializingScope: an Instance block and then a Class block. Scope All
 * stores both blocks, while Instance or Class stores only the matching one. No marker records
 * which blocks are present, so the scope must be the same when a record is read as when it was
 * written. Read must also mirror Write field for field. Subclass handlers such as EnemyReadWriter
 * call this Read first and then read their own fields, so any size change here moves their data
 * too.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Character layout after the Actor2d fields: reward and vehicle settings (Instance), then the
    /// combat, movement, animation, sound and VFX tuning shared by players and enemies (Class).
    /// Position is stored by GameObject2dReadWriter. Character is abstract, so the derived handlers
    /// (Player, Enemy, Breakable) create the object.
    /// </summary>
    public class CharacterReadWriter : Actor2dReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Character";
        }
        
        public override int VERSION {
            get {
                return 1998199804;
            }
        }
        
        /// <summary>
        /// The base call has to come first because the parent fields come earlier in the stream. It
        /// may also be where the derived handler's object reaches this level. The cast then
        /// requires obj to be a Character; the abstract type cannot be created here.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.Character character_TypedObject = ((Paris.Game.Actor.Character)(obj));
            // The scope is read again for every block and at every level of the hierarchy. If it
            // changes while one object is being read, the blocks fall out of step with what Write
            // produced.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Handles are stored as Guid text and rebuilt with new Guid(string). That
                // constructor throws FormatException on an empty or malformed string, so a record
                // holding "" here fails the whole read. With the common 36-character Guid text,
                // each handle costs 37 bytes: one length byte plus 36 UTF-8 bytes.
                character_TypedObject.DeathTriggerHandle = new CalteRia.GameObject.GameObjectHandle(new System.Guid(reader.ReadString()));
                character_TypedObject.PickupToDropHandle = new CalteRia.GameObject.GameObjectHandle(new System.Guid(reader.ReadString()));
                // The Vector3 is stored as three raw floats in X, Y, Z order with no length or
                // tag. With 37-byte handle strings, the whole Instance block is 37 + 37 + 12 + 1 +
                // 4 = 91 bytes.
                float SnapRewardOffset_X = reader.ReadSingle();
                float SnapRewardOffset_Y = reader.ReadSingle();
                float SnapRewardOffset_Z = reader.ReadSingle();
                character_TypedObject.SnapRewardOffset = new Microsoft.Xna.Framework.Vector3(SnapRewardOffset_X, SnapRewardOffset_Y, SnapRewardOffset_Z);
                character_TypedObject.SnapRewardToLocation = reader.ReadBoolean();
                // The enum comes back as a plain cast of the Int32. Any stored number is accepted,
                // including one with no named VehicleType member, and no error is raised.
                character_TypedObject.VehicleStartingType = ((Paris.Game.VehicleType)(reader.ReadInt32()));
            }
            // The Class block follows the Instance block whenever both are present. Under scope
            // Class alone, the reader goes straight here after the Actor2d fields.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                character_TypedObject.ApplyPushbackOnKO = reader.ReadBoolean();
                // Sounds, animations, impulses and string pairs go through BinaryContentManager
                // rather than raw reader calls. This handler therefore does not know their byte
                // size, and each one must be read with the same manager that saved it.
                character_TypedObject.BlockSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.BounceSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.CanBeGrabbed = reader.ReadBoolean();
                character_TypedObject.CanCollideWithCamera = reader.ReadBoolean();
                character_TypedObject.CanGrab = reader.ReadBoolean();
                character_TypedObject.CanKnockdown = reader.ReadBoolean();
                // The shadow type is stored as an Int32 cast, the same way as VehicleStartingType.
                // That is why GetDependencies names the ShadowTypes enum.
                character_TypedObject.ClassShadowType = ((Paris.Game.Effects.ShadowRenderer.ShadowTypes)(reader.ReadInt32()));
                character_TypedObject.DeathFXInheritFlip = reader.ReadBoolean();
                // BinaryReader.ReadString reads a length-prefixed UTF-8 string. A null path is
                // written as "", so it comes back as an empty string rather than null.
                character_TypedObject.DeathFXPath = reader.ReadString();
                character_TypedObject.DeathSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The pair list is stored as an Int32 count followed by that many manager records.
                // A count of 0 writes only the four count bytes and reads back with the loop
                // skipped.
                int sequenceSize_EquipmentAnimationPairs = reader.ReadInt32();
                for (int i = 0; i < sequenceSize_EquipmentAnimationPairs; ++i) {
                    // Items are added to the list the object already holds; this read neither
                    // clears nor replaces it. EquipmentAnimationPairs must therefore be non-null
                    // before Read reaches this point.
                    character_TypedObject.EquipmentAnimationPairs.Add(((CalteRia.Game.Data.StringPair)(CalteRia.BinaryContentManager.Singleton.Read(reader))));
                }
                character_TypedObject.EquipmentAnimationSet = reader.ReadString();
                character_TypedObject.FlashOnHurt = reader.ReadBoolean();
                // Each Vector2 is stored as X then Y, two floats, so GrabReach, GrabVictimOffset
                // and GrabZone together take 24 bytes.
                float GrabReach_X = reader.ReadSingle();
                float GrabReach_Y = reader.ReadSingle();
                character_TypedObject.GrabReach = new Microsoft.Xna.Framework.Vector2(GrabReach_X, GrabReach_Y);
                float GrabVictimOffset_X = reader.ReadSingle();
                float GrabVictimOffset_Y = reader.ReadSingle();
                character_TypedObject.GrabVictimOffset = new Microsoft.Xna.Framework.Vector2(GrabVictimOffset_X, GrabVictimOffset_Y);
                float GrabZone_X = reader.ReadSingle();
                float GrabZone_Y = reader.ReadSingle();
                character_TypedObject.GrabZone = new Microsoft.Xna.Framework.Vector2(GrabZone_X, GrabZone_Y);
                character_TypedObject.GroundHorizontalBounce = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.GroundVerticalBounce = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.HasPermanentArmor = reader.ReadBoolean();
                character_TypedObject.HasShadow = reader.ReadBoolean();
                character_TypedObject.HitSparkWallOffsetZ = reader.ReadSingle();
                character_TypedObject.HurtDurationFactor = reader.ReadSingle();
                character_TypedObject.HurtSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.IdleAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.IgnoreAutoScrollWithoutVehicle = reader.ReadBoolean();
                character_TypedObject.JuggleHitLimit = reader.ReadInt32();
                character_TypedObject.KnockdownGrantInvulnerability = reader.ReadBoolean();
                character_TypedObject.KnockdownImpulseScale = reader.ReadSingle();
                character_TypedObject.KnockdownPostRecoveryIgnoreDuration = reader.ReadSingle();
                character_TypedObject.KnockdownSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.KnockdownThreshold = reader.ReadInt32();
                // Integers such as JuggleHitLimit, KnockdownThreshold and MaxHP are copied exactly
                // as stored. This code applies no range check, so a negative or zero value reaches
                // the object unchanged.
                character_TypedObject.MaxHP = reader.ReadInt32();
                character_TypedObject.PreDeathDuration = reader.ReadSingle();
                character_TypedObject.PreDeathFXInheritFlip = reader.ReadBoolean();
                character_TypedObject.PreDeathFXPath = reader.ReadString();
                character_TypedObject.PushbackSpeedFactor = reader.ReadSingle();
                character_TypedObject.RunAcceleration = reader.ReadSingle();
                character_TypedObject.RunAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.RunSpeed = reader.ReadSingle();
                character_TypedObject.ShakeOnHurt = reader.ReadBoolean();
                character_TypedObject.ThrownBounceHorizontalBounce = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.ThrownBounceVerticalBounce = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                float TossedScalePivotOffset_X = reader.ReadSingle();
                float TossedScalePivotOffset_Y = reader.ReadSingle();
                character_TypedObject.TossedScalePivotOffset = new Microsoft.Xna.Framework.Vector2(TossedScalePivotOffset_X, TossedScalePivotOffset_Y);
                character_TypedObject.TurnAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.VehicleRunAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.VehicleRunStartAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                character_TypedObject.VehicleRunToIdleAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // A Range is stored as Min then Max. The two floats go to the constructor in that
                // order, with no check here that Min is not above Max.
                float VulnerabilityBoxDepth_Min = reader.ReadSingle();
                float VulnerabilityBoxDepth_Max = reader.ReadSingle();
                character_TypedObject.VulnerabilityBoxDepth = new CalteRia.Types.Range(VulnerabilityBoxDepth_Min, VulnerabilityBoxDepth_Max);
                character_TypedObject.WalkAcceleration = reader.ReadSingle();
                character_TypedObject.WalkSpeed = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Write runs the base first so the parent fields come before this level's, matching the
        /// order Read consumes them. The same scope tests decide which blocks are emitted.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Character character_TypedObject = ((Paris.Game.Actor.Character)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Only the handle's Id is saved, as text, so Read can rebuild the handle with new
                // Guid(string).
                writer.Write(character_TypedObject.DeathTriggerHandle.Id.ToString());
                writer.Write(character_TypedObject.PickupToDropHandle.Id.ToString());
                writer.Write(character_TypedObject.SnapRewardOffset.X);
                writer.Write(character_TypedObject.SnapRewardOffset.Y);
                writer.Write(character_TypedObject.SnapRewardOffset.Z);
                // The explicit bool, int and float casts choose the BinaryWriter.Write overload.
                // That fixes each field's byte width at 1, 4 and 4, the widths ReadBoolean,
                // ReadInt32 and ReadSingle expect.
                writer.Write((bool)(character_TypedObject.SnapRewardToLocation));
                // The enum is written as its underlying Int32. Reordering or renumbering
                // VehicleType members changes what existing records mean when they are read back.
                writer.Write((int)(character_TypedObject.VehicleStartingType));
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((bool)(character_TypedObject.ApplyPushbackOnKO));
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.BlockSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.BounceSound, null);
                writer.Write((bool)(character_TypedObject.CanBeGrabbed));
                writer.Write((bool)(character_TypedObject.CanCollideWithCamera));
                writer.Write((bool)(character_TypedObject.CanGrab));
                writer.Write((bool)(character_TypedObject.CanKnockdown));
                writer.Write((int)(character_TypedObject.ClassShadowType));
                writer.Write((bool)(character_TypedObject.DeathFXInheritFlip));
                // Null strings are replaced with "" because BinaryWriter.Write(string) throws
                // ArgumentNullException on null. This null-to-empty replacement is also why a path
                // never reads back as null.
                writer.Write(character_TypedObject.DeathFXPath == null ? "" : character_TypedObject.DeathFXPath);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.DeathSound, null);
                // The count is written before the items so Read knows how many manager records to
                // take. It comes from the same Count the loop uses, so the two always agree within
                // one call.
                writer.Write(character_TypedObject.EquipmentAnimationPairs.Count);
                for (int i = 0; i < character_TypedObject.EquipmentAnimationPairs.Count; ++i) {
                    CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.EquipmentAnimationPairs[i], null);
                }
                writer.Write(character_TypedObject.EquipmentAnimationSet == null ? "" : character_TypedObject.EquipmentAnimationSet);
                writer.Write((bool)(character_TypedObject.FlashOnHurt));
                writer.Write(character_TypedObject.GrabReach.X);
                writer.Write(character_TypedObject.GrabReach.Y);
                writer.Write(character_TypedObject.GrabVictimOffset.X);
                writer.Write(character_TypedObject.GrabVictimOffset.Y);
                writer.Write(character_TypedObject.GrabZone.X);
                writer.Write(character_TypedObject.GrabZone.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.GroundHorizontalBounce, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.GroundVerticalBounce, null);
                writer.Write((bool)(character_TypedObject.HasPermanentArmor));
                writer.Write((bool)(character_TypedObject.HasShadow));
                writer.Write((float)(character_TypedObject.HitSparkWallOffsetZ));
                writer.Write((float)(character_TypedObject.HurtDurationFactor));
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.HurtSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.IdleAnim, null);
                writer.Write((bool)(character_TypedObject.IgnoreAutoScrollWithoutVehicle));
                writer.Write((int)(character_TypedObject.JuggleHitLimit));
                writer.Write((bool)(character_TypedObject.KnockdownGrantInvulnerability));
                writer.Write((float)(character_TypedObject.KnockdownImpulseScale));
                writer.Write((float)(character_TypedObject.KnockdownPostRecoveryIgnoreDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.KnockdownSound, null);
                writer.Write((int)(character_TypedObject.KnockdownThreshold));
                writer.Write((int)(character_TypedObject.MaxHP));
                writer.Write((float)(character_TypedObject.PreDeathDuration));
                writer.Write((bool)(character_TypedObject.PreDeathFXInheritFlip));
                writer.Write(character_TypedObject.PreDeathFXPath == null ? "" : character_TypedObject.PreDeathFXPath);
                writer.Write((float)(character_TypedObject.PushbackSpeedFactor));
                writer.Write((float)(character_TypedObject.RunAcceleration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.RunAnim, null);
                writer.Write((float)(character_TypedObject.RunSpeed));
                writer.Write((bool)(character_TypedObject.ShakeOnHurt));
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.ThrownBounceHorizontalBounce, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.ThrownBounceVerticalBounce, null);
                writer.Write(character_TypedObject.TossedScalePivotOffset.X);
                writer.Write(character_TypedObject.TossedScalePivotOffset.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.TurnAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.VehicleRunAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.VehicleRunStartAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, character_TypedObject.VehicleRunToIdleAnim, null);
                // Min then Max, the same order the Range constructor receives them in Read.
                writer.Write(character_TypedObject.VulnerabilityBoxDepth.Min);
                writer.Write(character_TypedObject.VulnerabilityBoxDepth.Max);
                writer.Write((float)(character_TypedObject.WalkAcceleration));
                writer.Write((float)(character_TypedObject.WalkSpeed));
            }
        }
        
        /// <summary>
        /// The Character cast result is not read; the list depends only on the base result and
        /// fixed types.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Character character_TypedObject = ((Paris.Game.Actor.Character)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(CharacterReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.VehicleType).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Effects.ShadowRenderer.ShadowTypes).AssemblyQualifiedName);
            return result;
        }
    }
}
