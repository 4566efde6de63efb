/*
 * Serializes Karai's own tuning after the fields that PlayerReadWriter handles. Read creates the
 * Karai when none is passed in, so the whole Player chain fills inherited fields into an object of
 * the right type. Then, under All or Class scope, it reads this block. Write emits the same
 * sequence: base fields first, then these fields in alphabetical order of property name.
 * GetDependencies puts this handler's name after everything the Player chain adds.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Karai layout after the Player fields: slam, super flying kick, super dive kick and special attack tuning (Class).
    /// </summary>
    public class KaraiReadWriter : PlayerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Karai";
        }
        
        public override int VERSION {
            get {
                return -956846509;
            }
        }
        
        /// <summary>
        /// The Karai must be created before base.Read. PlayerReadWriter.Read creates a plain Player
        /// when it sees null, and the Karai cast below would then throw InvalidCastException.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Karai();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Karai karai_TypedObject = ((Paris.Game.Actor.Karai)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // The bool takes one byte and the other fixed fields take 4 or 8 bytes each, 61
                // bytes for the block plus the two animation entries.
                karai_TypedObject.IsSlamVictimHittingOthers = reader.ReadBoolean();
                karai_TypedObject.RunLightningModeAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                karai_TypedObject.RunLightningModeMaxAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                karai_TypedObject.SlamGroundImpactFreeze = reader.ReadSingle();
                // Vector2 values are stored as X then Y and rebuilt in that order. Swapping the
                // two writes in Write would swap the axes on load without any error.
                float SlamGroundImpactReach_X = reader.ReadSingle();
                float SlamGroundImpactReach_Y = reader.ReadSingle();
                karai_TypedObject.SlamGroundImpactReach = new Microsoft.Xna.Framework.Vector2(SlamGroundImpactReach_X, SlamGroundImpactReach_Y);
                karai_TypedObject.SlamUpwardAcceleration = reader.ReadSingle();
                karai_TypedObject.SlamUpwardDuration = reader.ReadSingle();
                karai_TypedObject.SlamUpwardMaxSpeed = reader.ReadSingle();
                // Counts are stored as Int32. If Write emitted one of them as a float, it would
                // still take 4 bytes, but ReadInt32 would read those bits as an unrelated integer.
                karai_TypedObject.SpecialAttackProjectileSpawnCount = reader.ReadInt32();
                karai_TypedObject.SpecialAttackProjectileSpawnDelay = reader.ReadSingle();
                karai_TypedObject.SuperDiveKickInitialVerticalSpeed = reader.ReadSingle();
                float SuperFlyingKickJumpSpeed_X = reader.ReadSingle();
                float SuperFlyingKickJumpSpeed_Y = reader.ReadSingle();
                karai_TypedObject.SuperFlyingKickJumpSpeed = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickJumpSpeed_X, SuperFlyingKickJumpSpeed_Y);
                karai_TypedObject.SuperFlyingKickProjectileCount = reader.ReadInt32();
                karai_TypedObject.SuperFlyingKickProjectileDelay = reader.ReadSingle();
                karai_TypedObject.SuperFlyingKickProjectileSpacing = reader.ReadSingle();
                karai_TypedObject.SuperFlyingKickProjectileSpacingInitial = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Write has no creation step, so obj must be a Karai. Otherwise the cast throws after
        /// base.Write has already put the inherited fields on the stream, leaving it half written.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Karai karai_TypedObject = ((Paris.Game.Actor.Karai)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write(karai_TypedObject.IsSlamVictimHittingOthers);
                // Both animation IDs go to the content manager with a null third argument, at the
                // same positions where Read calls Singleton.Read.
                CalteRia.BinaryContentManager.Singleton.Save(writer, karai_TypedObject.RunLightningModeAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, karai_TypedObject.RunLightningModeMaxAnim, null);
                writer.Write((float)(karai_TypedObject.SlamGroundImpactFreeze));
                writer.Write(karai_TypedObject.SlamGroundImpactReach.X);
                writer.Write(karai_TypedObject.SlamGroundImpactReach.Y);
                writer.Write((float)(karai_TypedObject.SlamUpwardAcceleration));
                writer.Write((float)(karai_TypedObject.SlamUpwardDuration));
                writer.Write((float)(karai_TypedObject.SlamUpwardMaxSpeed));
                writer.Write((int)(karai_TypedObject.SpecialAttackProjectileSpawnCount));
                writer.Write((float)(karai_TypedObject.SpecialAttackProjectileSpawnDelay));
                writer.Write((float)(karai_TypedObject.SuperDiveKickInitialVerticalSpeed));
                // The jump speed is split into components like the slam reach: X, then Y, 8 bytes.
                writer.Write(karai_TypedObject.SuperFlyingKickJumpSpeed.X);
                writer.Write(karai_TypedObject.SuperFlyingKickJumpSpeed.Y);
                writer.Write((int)(karai_TypedObject.SuperFlyingKickProjectileCount));
                writer.Write((float)(karai_TypedObject.SuperFlyingKickProjectileDelay));
                writer.Write((float)(karai_TypedObject.SuperFlyingKickProjectileSpacing));
                writer.Write((float)(karai_TypedObject.SuperFlyingKickProjectileSpacingInitial));
            }
        }
        
        /// <summary>
        /// base.GetDependencies runs first, so this handler's name lands at the end of the list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(KaraiReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
