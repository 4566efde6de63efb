/*
 * Serializes a Paris.Game.Actor.StaticHazard on top of the values the AnimatedGameObjectReadWriter
 * base handles. Read and Write go through the same sixteen values in the same order, each guarded
 * by the same check that the static SerializingScope is All or Class. There are no field tags, so
 * any change to the order or the scope test on one side must be made on the other, or every later
 * value is misread. Plain values go straight through BinaryReader and BinaryWriter, while
 * animation, sound and palette IDs are handed to BinaryContentManager.Singleton, whose Save and
 * Read decide their bytes.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// StaticHazard layout after the AnimatedGameObject fields: attack and animation settings, all
    /// Class scope. Laser appends BeamAngle and BeamRadius.
    /// </summary>
    public class StaticHazardReadWriter : AnimatedGameObjectReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.StaticHazard";
        }
        
        public override int VERSION {
            get {
                return 689408381;
            }
        }
        
        /// <summary>
        /// When obj is null a new StaticHazard is made first, so the base Read fills the hazard
        /// rather than an object of a base type.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.StaticHazard();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.StaticHazard staticHazard_TypedObject = ((Paris.Game.Actor.StaticHazard)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // One byte for AlwaysHurt, then Attack as a length-prefixed string; an Attack that
                // was null when written comes back as an empty string.
                staticHazard_TypedObject.AlwaysHurt = reader.ReadBoolean();
                staticHazard_TypedObject.Attack = reader.ReadString();
                // The cast holds only if the value at this spot was written by Save from an
                // AnimationID field, as Write does for AttackAnimation.
                staticHazard_TypedObject.AttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.AttackDelay = reader.ReadSingle();
                staticHazard_TypedObject.AttackDuration = reader.ReadSingle();
                staticHazard_TypedObject.AttackSoundLoop = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The enum is stored as its Int32 value, so renumbering AttackTargetType members
                // would change what existing data reads back as.
                staticHazard_TypedObject.AttackTargets = ((Paris.Game.Damage.AttackTargetType)(reader.ReadInt32()));
                staticHazard_TypedObject.DefaultPalette = ((CalteRia.Graphics.Animations.AnimationTextureID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.IdleAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.OverlayAttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.OverlayIdleAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.OverlayPostAttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.OverlayPreAttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.PostAttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.PreAttackAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                staticHazard_TypedObject.WaitingAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.StaticHazard staticHazard_TypedObject = ((Paris.Game.Actor.StaticHazard)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((bool)(staticHazard_TypedObject.AlwaysHurt));
                // BinaryWriter.Write(string) throws on null, so a null Attack is written as an
                // empty string; after a round trip the two cannot be told apart.
                writer.Write(staticHazard_TypedObject.Attack == null ? "" : staticHazard_TypedObject.Attack);
                // Each content ID in this writer is saved with a null third argument; the content
                // manager decides the bytes written for each ID.
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.AttackAnimation, null);
                // AttackDelay and AttackDuration follow as two 4-byte Singles, e.g. 0.5 then 1.25
                // take 8 bytes here, read back in the same order.
                writer.Write((float)(staticHazard_TypedObject.AttackDelay));
                writer.Write((float)(staticHazard_TypedObject.AttackDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.AttackSoundLoop, null);
                writer.Write((int)(staticHazard_TypedObject.AttackTargets));
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.DefaultPalette, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.IdleAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.OverlayAttackAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.OverlayIdleAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.OverlayPostAttackAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.OverlayPreAttackAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.PostAttackAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.PreAttackAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, staticHazard_TypedObject.WaitingAnimation, null);
            }
        }
        
        /// <summary>
        /// Returns the base list with this writer's assembly-qualified name and then the
        /// AttackTargetType enum's appended at the end.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.StaticHazard staticHazard_TypedObject = ((Paris.Game.Actor.StaticHazard)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(StaticHazardReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Damage.AttackTargetType).AssemblyQualifiedName);
            return result;
        }
    }
}
