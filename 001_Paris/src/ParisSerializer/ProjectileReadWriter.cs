/*
 * Reads and writes the binary layout of a Projectile. Read and Write each first hand off to the
 * Actor2d read-writer base for the inherited fields. They then handle the projectile's own
 * properties, but only when the shared static ParisObject.SerializingScope is All or Instance. The
 * stream carries no field names or tags, so the two method bodies must list the properties in
 * exactly the same order and type. Asset references go through BinaryContentManager.Singleton.
 * GetDependencies extends the base list with the types this layout relies on.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Projectile layout after the Actor2d fields. MetalheadMissile and SurvivalMiniGameBomb append
    /// their own fields after these.
    /// </summary>
    public class ProjectileReadWriter : Actor2dReadWriter {
        
        /// <summary>
        /// Returns the full type name of the class this read-writer handles, given as a string
        /// rather than a Type.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Projectile";
        }
        
        /// <summary>
        /// Returns a constant that is fixed in code; it is not computed from the fields read and
        /// written below.
        /// </summary>
        public override int VERSION {
            get {
                return 804849517;
            }
        }
        
        /// <summary>
        /// Fills obj in place through the ref parameter, so a caller can pass null to get a fresh
        /// Projectile or pass an existing instance to overwrite its fields. A non-null obj that is
        /// not a Projectile fails at the cast below, after the base fields have already been
        /// consumed from the stream.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // Creating the instance before base.Read means the base read-writer receives a
            // non-null Projectile to fill, and the cast below sees that same object.
            if (obj == null) {
                obj = new Paris.Game.Actor.Projectile();
            }
            // The inherited fields come first in the stream, so base.Read must run before any
            // projectile field is read.
            base.Read(reader, ref obj);
            Paris.Game.Actor.Projectile projectile_TypedObject = ((Paris.Game.Actor.Projectile)(obj));
            // With any other scope the projectile fields are skipped entirely. The scope in effect
            // while reading must equal the one used while writing, or every later read starts at
            // the wrong byte.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // From here every read must match the matching Write call in both position and
                // type. Inserting, removing or reordering a field on one side only shifts all
                // later values.
                projectile_TypedObject.ActivateDamageOnDeath = reader.ReadBoolean();
                projectile_TypedObject.ActivateDamageOnPostDeath = reader.ReadBoolean();
                // Animation, sound and palette references are read back through the shared content
                // manager and cast to the expected ID type, so a stream holding a value of another
                // type at this position fails at the cast.
                projectile_TypedObject.ActiveAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ActiveAnimationReverseOnFlip = reader.ReadBoolean();
                projectile_TypedObject.ActiveDiagonalDownAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ActiveDiagonalDownAnimationVerticalFlip = reader.ReadBoolean();
                projectile_TypedObject.ActiveDiagonalUpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ActiveVerticalDownAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ActiveVerticalDownAnimationVerticalFlip = reader.ReadBoolean();
                projectile_TypedObject.ActiveVerticalUpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ArmingDelay = reader.ReadSingle();
                // The enum is stored as a plain Int32 and cast back without a range check, so any
                // integer in the stream becomes an AutoScrollTypes value, even one with no named
                // member.
                projectile_TypedObject.AutoScrollStartingType = ((Paris.Game.Actor.Projectile.AutoScrollTypes)(reader.ReadInt32()));
                projectile_TypedObject.BlinkOnDeath = reader.ReadBoolean();
                // A Range is stored as two floats, Min then Max. For example, a BounceCount of 1
                // to 3 arrives as 1.0f then 3.0f and is rebuilt here from those two reads.
                float BounceCount_Min = reader.ReadSingle();
                float BounceCount_Max = reader.ReadSingle();
                projectile_TypedObject.BounceCount = new CalteRia.Types.Range(BounceCount_Min, BounceCount_Max);
                // The eight flags from here through ChangeAnimDynamically take one byte each,
                // eight bytes in all.
                projectile_TypedObject.CanBeAboveScreenWhileDropping = reader.ReadBoolean();
                projectile_TypedObject.CanCollideWithTiles = reader.ReadBoolean();
                projectile_TypedObject.CanFlipHorizontal = reader.ReadBoolean();
                projectile_TypedObject.CanFlipVertical = reader.ReadBoolean();
                projectile_TypedObject.CanHitWallOnX = reader.ReadBoolean();
                projectile_TypedObject.CanHitWallOnY = reader.ReadBoolean();
                projectile_TypedObject.CanHitWallOnZ = reader.ReadBoolean();
                projectile_TypedObject.ChangeAnimDynamically = reader.ReadBoolean();
                // Stored as an Int32 and cast back unchecked, like AutoScrollStartingType above.
                projectile_TypedObject.CustomAttackTarget = ((Paris.Game.Damage.AttackTargetType)(reader.ReadInt32()));
                projectile_TypedObject.DeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.DeathAnimationDuration = reader.ReadSingle();
                projectile_TypedObject.DeathGroundAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // BinaryReader strings are length-prefixed. Because Write stores a null path as an
                // empty string, a projectile saved with no path reads back with an empty string,
                // not null.
                projectile_TypedObject.DeathParticleFXPath = reader.ReadString();
                projectile_TypedObject.DeathSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.DefaultPalette = ((CalteRia.Graphics.Animations.AnimationTextureID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.Deflectable = reader.ReadBoolean();
                projectile_TypedObject.DieOnDeflect = reader.ReadBoolean();
                projectile_TypedObject.DieOnHitTarget = reader.ReadBoolean();
                projectile_TypedObject.DieOnOutsideScene = reader.ReadBoolean();
                projectile_TypedObject.DieOnTimeLimit = reader.ReadBoolean();
                projectile_TypedObject.FlySoundLoop = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.HasAnimatedBoxes = reader.ReadBoolean();
                projectile_TypedObject.HasShadow = reader.ReadBoolean();
                projectile_TypedObject.HitTargetSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.HitWallSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.IsStrictly2D = reader.ReadBoolean();
                projectile_TypedObject.NullifyDamageOnDeath = reader.ReadBoolean();
                projectile_TypedObject.PostDeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PostDeathParticleFXPath = reader.ReadString();
                projectile_TypedObject.PostDeathSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PreActiveAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PreActiveAnimationReverseOnFlip = reader.ReadBoolean();
                projectile_TypedObject.PreActiveDiagonalDownAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PreActiveDiagonalDownAnimationVerticalFlip = reader.ReadBoolean();
                projectile_TypedObject.PreActiveDiagonalUpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PreActiveVerticalDownAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.PreActiveVerticalDownAnimationVerticalFlip = reader.ReadBoolean();
                projectile_TypedObject.PreActiveVerticalUpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.ShadowOverrideAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                projectile_TypedObject.StopAnimationForBlinkOnDeath = reader.ReadBoolean();
                projectile_TypedObject.TimeLimit = reader.ReadSingle();
                projectile_TypedObject.TrailParticleDelay = reader.ReadSingle();
                projectile_TypedObject.TrailParticleSystemPath = reader.ReadString();
                // Rebuilt in the same Min-then-Max order as BounceCount.
                float VulnerabilityBoxDepth_Min = reader.ReadSingle();
                float VulnerabilityBoxDepth_Max = reader.ReadSingle();
                projectile_TypedObject.VulnerabilityBoxDepth = new CalteRia.Types.Range(VulnerabilityBoxDepth_Min, VulnerabilityBoxDepth_Max);
                projectile_TypedObject.WaitForAnimationFinishForBlinkOnDeath = reader.ReadBoolean();
            }
        }
        
        /// <summary>
        /// Writes the base fields first, passing writeType through, then the projectile fields in
        /// Read's order under the same scope test. obj must be a Projectile, or the cast throws
        /// after the base fields have already been written.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Projectile projectile_TypedObject = ((Paris.Game.Actor.Projectile)(obj));
            // The scope decides which fields are emitted, so it must match the scope used when
            // this stream is later read.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((bool)(projectile_TypedObject.ActivateDamageOnDeath));
                writer.Write((bool)(projectile_TypedObject.ActivateDamageOnPostDeath));
                // Every asset reference is saved with null as the third argument, while the
                // matching Read calls take only the reader.
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ActiveAnimation, null);
                writer.Write((bool)(projectile_TypedObject.ActiveAnimationReverseOnFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ActiveDiagonalDownAnimation, null);
                writer.Write((bool)(projectile_TypedObject.ActiveDiagonalDownAnimationVerticalFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ActiveDiagonalUpAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ActiveVerticalDownAnimation, null);
                writer.Write((bool)(projectile_TypedObject.ActiveVerticalDownAnimationVerticalFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ActiveVerticalUpAnimation, null);
                writer.Write((float)(projectile_TypedObject.ArmingDelay));
                writer.Write((int)(projectile_TypedObject.AutoScrollStartingType));
                writer.Write((bool)(projectile_TypedObject.BlinkOnDeath));
                // Min goes first, then Max, the order in which Read rebuilds the Range.
                writer.Write(projectile_TypedObject.BounceCount.Min);
                writer.Write(projectile_TypedObject.BounceCount.Max);
                writer.Write((bool)(projectile_TypedObject.CanBeAboveScreenWhileDropping));
                writer.Write((bool)(projectile_TypedObject.CanCollideWithTiles));
                writer.Write((bool)(projectile_TypedObject.CanFlipHorizontal));
                writer.Write((bool)(projectile_TypedObject.CanFlipVertical));
                writer.Write((bool)(projectile_TypedObject.CanHitWallOnX));
                writer.Write((bool)(projectile_TypedObject.CanHitWallOnY));
                writer.Write((bool)(projectile_TypedObject.CanHitWallOnZ));
                writer.Write((bool)(projectile_TypedObject.ChangeAnimDynamically));
                writer.Write((int)(projectile_TypedObject.CustomAttackTarget));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.DeathAnimation, null);
                writer.Write((float)(projectile_TypedObject.DeathAnimationDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.DeathGroundAnimation, null);
                // A null path is written as an empty string, because BinaryWriter.Write(string)
                // throws on null.
                writer.Write(projectile_TypedObject.DeathParticleFXPath == null ? "" : projectile_TypedObject.DeathParticleFXPath);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.DeathSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.DefaultPalette, null);
                writer.Write((bool)(projectile_TypedObject.Deflectable));
                writer.Write((bool)(projectile_TypedObject.DieOnDeflect));
                writer.Write((bool)(projectile_TypedObject.DieOnHitTarget));
                writer.Write((bool)(projectile_TypedObject.DieOnOutsideScene));
                writer.Write((bool)(projectile_TypedObject.DieOnTimeLimit));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.FlySoundLoop, null);
                writer.Write((bool)(projectile_TypedObject.HasAnimatedBoxes));
                writer.Write((bool)(projectile_TypedObject.HasShadow));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.HitTargetSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.HitWallSound, null);
                writer.Write((bool)(projectile_TypedObject.IsStrictly2D));
                writer.Write((bool)(projectile_TypedObject.NullifyDamageOnDeath));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PostDeathAnimation, null);
                writer.Write(projectile_TypedObject.PostDeathParticleFXPath == null ? "" : projectile_TypedObject.PostDeathParticleFXPath);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PostDeathSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PreActiveAnimation, null);
                writer.Write((bool)(projectile_TypedObject.PreActiveAnimationReverseOnFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PreActiveDiagonalDownAnimation, null);
                writer.Write((bool)(projectile_TypedObject.PreActiveDiagonalDownAnimationVerticalFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PreActiveDiagonalUpAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PreActiveVerticalDownAnimation, null);
                writer.Write((bool)(projectile_TypedObject.PreActiveVerticalDownAnimationVerticalFlip));
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.PreActiveVerticalUpAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, projectile_TypedObject.ShadowOverrideAnimation, null);
                writer.Write((bool)(projectile_TypedObject.StopAnimationForBlinkOnDeath));
                writer.Write((float)(projectile_TypedObject.TimeLimit));
                writer.Write((float)(projectile_TypedObject.TrailParticleDelay));
                writer.Write(projectile_TypedObject.TrailParticleSystemPath == null ? "" : projectile_TypedObject.TrailParticleSystemPath);
                writer.Write(projectile_TypedObject.VulnerabilityBoxDepth.Min);
                writer.Write(projectile_TypedObject.VulnerabilityBoxDepth.Max);
                // This is the last projectile field; a field added to the layout has to go at the
                // same position in Read as well.
                writer.Write((bool)(projectile_TypedObject.WaitForAnimationFinishForBlinkOnDeath));
            }
        }
        
        /// <summary>
        /// Builds on the base list and adds this read-writer's own type plus the two enum types the
        /// layout stores.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Projectile projectile_TypedObject = ((Paris.Game.Actor.Projectile)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            // Assembly-qualified names are used so that each entry identifies one exact type,
            // including its assembly.
            result.Add(typeof(ProjectileReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Actor.Projectile.AutoScrollTypes).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Damage.AttackTargetType).AssemblyQualifiedName);
            return result;
        }
    }
}
