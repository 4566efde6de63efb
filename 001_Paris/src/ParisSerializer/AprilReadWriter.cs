/*
 * Serializes April's Class-scope super flying kick tuning as a binary layout that follows the
 * bytes PlayerReadWriter reads and writes. Read and Write first defer to the base, then handle the
 * same ten values in the same order, with each shake intensity split into two floats.
 * GetDependencies extends the base list with this type. The two methods must stay in step field
 * for field, because nothing in the stream marks where a value begins.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// April layout after the Player fields: the super flying kick's combo and finisher tuning (Class).
    /// </summary>
    public class AprilReadWriter : PlayerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.April";
        }
        
        public override int VERSION {
            get {
                return -598607729;
            }
        }
        
        /// <summary>
        /// A null obj gets a fresh April before the base read, so the Player fields land on it; the
        /// base runs first because its bytes come before April's.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.April();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.April april_TypedObject = ((Paris.Game.Actor.April)(obj));
            // Under Instance scope nothing more is read here, so the writer must have used the
            // same scope or later bytes are read shifted.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                april_TypedObject.SuperFlyingKickComboMovementSpeed = reader.ReadSingle();
                // The impulse is decoded by BinaryContentManager and must sit between the movement
                // speed and the freeze duration, exactly where Save puts it.
                april_TypedObject.SuperFlyingKickDizzyImpactImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                april_TypedObject.SuperFlyingKickFinisherFreezeDuration = reader.ReadSingle();
                april_TypedObject.SuperFlyingKickFinisherShakeDuration = reader.ReadSingle();
                // Vector2 values are stored as X then Y: an intensity of (3, 1.5) is the floats 3
                // then 1.5.
                float SuperFlyingKickFinisherShakeIntensity_X = reader.ReadSingle();
                float SuperFlyingKickFinisherShakeIntensity_Y = reader.ReadSingle();
                april_TypedObject.SuperFlyingKickFinisherShakeIntensity = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickFinisherShakeIntensity_X, SuperFlyingKickFinisherShakeIntensity_Y);
                april_TypedObject.SuperFlyingKickSmallHitShakeDuration = reader.ReadSingle();
                float SuperFlyingKickSmallHitShakeIntensity_X = reader.ReadSingle();
                float SuperFlyingKickSmallHitShakeIntensity_Y = reader.ReadSingle();
                april_TypedObject.SuperFlyingKickSmallHitShakeIntensity = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickSmallHitShakeIntensity_X, SuperFlyingKickSmallHitShakeIntensity_Y);
                april_TypedObject.SuperFlyingKickStartupVerticalSpeed = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Mirrors Read: base fields, then the same ten values under the same scope test, so a
        /// field added here must be added to Read at the same place.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.April april_TypedObject = ((Paris.Game.Actor.April)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((float)(april_TypedObject.SuperFlyingKickComboMovementSpeed));
                CalteRia.BinaryContentManager.Singleton.Save(writer, april_TypedObject.SuperFlyingKickDizzyImpactImpulse, null);
                writer.Write((float)(april_TypedObject.SuperFlyingKickFinisherFreezeDuration));
                writer.Write((float)(april_TypedObject.SuperFlyingKickFinisherShakeDuration));
                writer.Write(april_TypedObject.SuperFlyingKickFinisherShakeIntensity.X);
                writer.Write(april_TypedObject.SuperFlyingKickFinisherShakeIntensity.Y);
                writer.Write((float)(april_TypedObject.SuperFlyingKickSmallHitShakeDuration));
                writer.Write(april_TypedObject.SuperFlyingKickSmallHitShakeIntensity.X);
                writer.Write(april_TypedObject.SuperFlyingKickSmallHitShakeIntensity.Y);
                writer.Write((float)(april_TypedObject.SuperFlyingKickStartupVerticalSpeed));
            }
        }
        
        /// <summary>
        /// Appends this reader-writer's assembly-qualified name after the entries the base returns.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(AprilReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
