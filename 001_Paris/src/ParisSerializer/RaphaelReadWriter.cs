/*
 * Reads and writes Raphael's super flying kick tuning after the fields handled by the Player
 * read-writer base. Read and Write both call the base first. They then handle Raphael's own values
 * only when the static ParisObject.SerializingScope is All or Class, so an Instance-only pass
 * skips them. Both bodies keep the same field order: vectors are split into X and Y floats, the
 * bounce count is an Int32, and impulses pass through BinaryContentManager.Singleton.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Raphael layout after the Player fields: the super flying kick's victim, bounce and finisher tuning (Class).
    /// </summary>
    public class RaphaelReadWriter : PlayerReadWriter {
        
        /// <summary>
        /// Full type name of the class this layout serves, returned as a string.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Raphael";
        }
        
        /// <summary>
        /// A constant fixed in code, not derived from the fields below.
        /// </summary>
        public override int VERSION {
            get {
                return -969739602;
            }
        }
        
        /// <summary>
        /// A null obj gets a new Raphael before base.Read, so the Player read-writer fills that
        /// same instance. A non-null obj of another type fails at the cast after the base fields
        /// have been read.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Raphael();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Raphael raphael_TypedObject = ((Paris.Game.Actor.Raphael)(obj));
            // This layout is read for All or Class, whereas the Projectile layout uses Instance.
            // Reading and writing must use the same scope, or the stream falls out of step.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // A Vector2 is stored as X then Y. For example, an offset of (12, -4) arrives as
                // 12.0f then -4.0f and is rebuilt from these two reads.
                float SuperFlyingKickFinisherEnemyOffset_X = reader.ReadSingle();
                float SuperFlyingKickFinisherEnemyOffset_Y = reader.ReadSingle();
                raphael_TypedObject.SuperFlyingKickFinisherEnemyOffset = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickFinisherEnemyOffset_X, SuperFlyingKickFinisherEnemyOffset_Y);
                raphael_TypedObject.SuperFlyingKickFinisherFreezeDuration = reader.ReadSingle();
                raphael_TypedObject.SuperFlyingKickFinisherShakeDuration = reader.ReadSingle();
                float SuperFlyingKickFinisherShakeIntensity_X = reader.ReadSingle();
                float SuperFlyingKickFinisherShakeIntensity_Y = reader.ReadSingle();
                raphael_TypedObject.SuperFlyingKickFinisherShakeIntensity = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickFinisherShakeIntensity_X, SuperFlyingKickFinisherShakeIntensity_Y);
                raphael_TypedObject.SuperFlyingKickRepositionDuration = reader.ReadSingle();
                // The bounce count is a 4-byte Int32, unlike the float durations around it, so the
                // reader must switch to ReadInt32 here.
                raphael_TypedObject.SuperFlyingKickRollBounceCount = reader.ReadInt32();
                // Impulses come back through the shared content manager and are cast to Impulse,
                // so a value of another type at this position fails at the cast.
                raphael_TypedObject.SuperFlyingKickRollBounceHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                raphael_TypedObject.SuperFlyingKickRollBounceVerticalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                raphael_TypedObject.SuperFlyingKickRollFinisherFreezeDuration = reader.ReadSingle();
                raphael_TypedObject.SuperFlyingKickRollFinisherKnockdownHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                raphael_TypedObject.SuperFlyingKickRollFinisherKnockdownVerticalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                raphael_TypedObject.SuperFlyingKickRollFinisherShakeDuration = reader.ReadSingle();
                float SuperFlyingKickRollFinisherShakeIntensity_X = reader.ReadSingle();
                float SuperFlyingKickRollFinisherShakeIntensity_Y = reader.ReadSingle();
                raphael_TypedObject.SuperFlyingKickRollFinisherShakeIntensity = new Microsoft.Xna.Framework.Vector2(SuperFlyingKickRollFinisherShakeIntensity_X, SuperFlyingKickRollFinisherShakeIntensity_Y);
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            // Base fields go first, with writeType passed through, then Raphael's fields in the
            // order Read consumes them.
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Raphael raphael_TypedObject = ((Paris.Game.Actor.Raphael)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // X then Y, matching the pairs of ReadSingle calls in Read.
                writer.Write(raphael_TypedObject.SuperFlyingKickFinisherEnemyOffset.X);
                writer.Write(raphael_TypedObject.SuperFlyingKickFinisherEnemyOffset.Y);
                writer.Write((float)(raphael_TypedObject.SuperFlyingKickFinisherFreezeDuration));
                writer.Write((float)(raphael_TypedObject.SuperFlyingKickFinisherShakeDuration));
                writer.Write(raphael_TypedObject.SuperFlyingKickFinisherShakeIntensity.X);
                writer.Write(raphael_TypedObject.SuperFlyingKickFinisherShakeIntensity.Y);
                writer.Write((float)(raphael_TypedObject.SuperFlyingKickRepositionDuration));
                // Written as an Int32 to match the ReadInt32 call in Read.
                writer.Write((int)(raphael_TypedObject.SuperFlyingKickRollBounceCount));
                // Saved with null as the third argument, like every content-manager reference
                // here; Read takes only the reader.
                CalteRia.BinaryContentManager.Singleton.Save(writer, raphael_TypedObject.SuperFlyingKickRollBounceHorizontalImpulse, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, raphael_TypedObject.SuperFlyingKickRollBounceVerticalImpulse, null);
                writer.Write((float)(raphael_TypedObject.SuperFlyingKickRollFinisherFreezeDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, raphael_TypedObject.SuperFlyingKickRollFinisherKnockdownHorizontalImpulse, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, raphael_TypedObject.SuperFlyingKickRollFinisherKnockdownVerticalImpulse, null);
                writer.Write((float)(raphael_TypedObject.SuperFlyingKickRollFinisherShakeDuration));
                writer.Write(raphael_TypedObject.SuperFlyingKickRollFinisherShakeIntensity.X);
                writer.Write(raphael_TypedObject.SuperFlyingKickRollFinisherShakeIntensity.Y);
            }
        }
        
        /// <summary>
        /// Adds only this read-writer's own type to the base list, since Raphael's layout stores no
        /// enum fields.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(RaphaelReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
