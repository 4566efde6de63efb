/*
 * Reads and writes a Hazard's fields after the Actor2d fields handled by the base. Read creates a
 * Hazard when it is given null and otherwise fills the object it was given, so the same method
 * serves a standalone Hazard and an object that a derived handler has already created. Both
 * directions test the static ParisObject.SerializingScope: the Instance block holds a single flag
 * and the Class block holds everything else. Read and Write must use the same scope and the same
 * field order, since the stream carries no field markers. GetDependencies adds this handler and
 * the one enum stored as a number.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Hazard layout after the Actor2d fields. Manhole appends its own fields after these.
    /// </summary>
    public class HazardReadWriter : Actor2dReadWriter {
        
        /// <summary>
        /// Names the game class this handler covers, as a fully qualified string.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Hazard";
        }
        
        /// <summary>
        /// A fixed number for this handler, distinct from the EnemySpawn and group-wander values.
        /// </summary>
        public override int VERSION {
            get {
                return 1104137427;
            }
        }
        
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // The Hazard is created before base.Read so that the base reads into this object
            // rather than receiving null. A non-null obj, such as one a derived handler created,
            // is reused as it is.
            if (obj == null) {
                obj = new Paris.Game.Actor.Hazard();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Hazard hazard_TypedObject = ((Paris.Game.Actor.Hazard)(obj));
            // The Instance block is only BlockWaveCompletionNonAutoScroll, a single ReadBoolean,
            // and Class scope skips it.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                hazard_TypedObject.BlockWaveCompletionNonAutoScroll = reader.ReadBoolean();
            }
            // Class block, whose order must match Write line for line. Under Instance scope none
            // of these fields are touched, so they keep whatever values the object already had,
            // such as a new Hazard's defaults.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                hazard_TypedObject.ActiveAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // Paths and the Attack name are length-prefixed strings. A null that was written
                // as "" comes back as an empty string.
                hazard_TypedObject.ActiveFXPath = reader.ReadString();
                hazard_TypedObject.Attack = reader.ReadString();
                hazard_TypedObject.AttackRadius = reader.ReadSingle();
                // Vector3 offsets are three floats in X, Y, Z order, 12 bytes. For example, an
                // offset of (0, 16, 0) is read back in that order.
                float AttackRadiusOffset_X = reader.ReadSingle();
                float AttackRadiusOffset_Y = reader.ReadSingle();
                float AttackRadiusOffset_Z = reader.ReadSingle();
                hazard_TypedObject.AttackRadiusOffset = new Microsoft.Xna.Framework.Vector3(AttackRadiusOffset_X, AttackRadiusOffset_Y, AttackRadiusOffset_Z);
                hazard_TypedObject.AttackRadiusPlayer = reader.ReadSingle();
                // AttackTargets is stored as an Int32 and cast back without a check, so any number
                // becomes an AttackTargetType value.
                hazard_TypedObject.AttackTargets = ((Paris.Game.Damage.AttackTargetType)(reader.ReadInt32()));
                hazard_TypedObject.BlinkOnDeath = reader.ReadBoolean();
                hazard_TypedObject.BlockWaveCompletion = reader.ReadBoolean();
                hazard_TypedObject.DeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.DeathFXPath = reader.ReadString();
                // DefaultPalette and HitTargetSound also go through BinaryContentManager, and each
                // is cast to the type that Write saved at that position.
                hazard_TypedObject.DefaultPalette = ((CalteRia.Graphics.Animations.AnimationTextureID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.DespawnAfterDeath = reader.ReadBoolean();
                hazard_TypedObject.DieOnHitTarget = reader.ReadBoolean();
                hazard_TypedObject.DieOnHitTargetDelay = reader.ReadSingle();
                hazard_TypedObject.EditorAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.HasShadow = reader.ReadBoolean();
                hazard_TypedObject.HitTargetSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.IgnoreAutoScroll = reader.ReadBoolean();
                hazard_TypedObject.IsMultihit = reader.ReadBoolean();
                hazard_TypedObject.OffAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // OffTimer, OffTimerInitial and OnTimer are three consecutive floats whose order
                // must match Write.
                hazard_TypedObject.OffTimer = reader.ReadSingle();
                hazard_TypedObject.OffTimerInitial = reader.ReadSingle();
                hazard_TypedObject.OnTimer = reader.ReadSingle();
                hazard_TypedObject.PlayWarningInAutoscroll = reader.ReadBoolean();
                hazard_TypedObject.SpinOffAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.SpinOnAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                hazard_TypedObject.StopAnimationForBlinkOnDeath = reader.ReadBoolean();
                hazard_TypedObject.SurvivalEnabledOutsideArena = reader.ReadBoolean();
                float TeleportOffset_X = reader.ReadSingle();
                float TeleportOffset_Y = reader.ReadSingle();
                float TeleportOffset_Z = reader.ReadSingle();
                hazard_TypedObject.TeleportOffset = new Microsoft.Xna.Framework.Vector3(TeleportOffset_X, TeleportOffset_Y, TeleportOffset_Z);
                hazard_TypedObject.TeleportTargetOnHit = reader.ReadBoolean();
                hazard_TypedObject.TimeLimit = reader.ReadSingle();
                hazard_TypedObject.WaitForAnimationFinishForBlinkOnDeath = reader.ReadBoolean();
                hazard_TypedObject.WaitingAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        /// <summary>
        /// Write creates nothing: obj must already be a Hazard, or the cast throws after the base
        /// has written its fields. writeType only reaches the base.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Hazard hazard_TypedObject = ((Paris.Game.Actor.Hazard)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // A single byte, written only under All or Instance scope, which matches Read's
                // first block.
                writer.Write((bool)(hazard_TypedObject.BlockWaveCompletionNonAutoScroll));
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.ActiveAnimation, null);
                // Null strings are written as empty because BinaryWriter.Write(string) throws on
                // null.
                writer.Write(hazard_TypedObject.ActiveFXPath == null ? "" : hazard_TypedObject.ActiveFXPath);
                writer.Write(hazard_TypedObject.Attack == null ? "" : hazard_TypedObject.Attack);
                writer.Write((float)(hazard_TypedObject.AttackRadius));
                writer.Write(hazard_TypedObject.AttackRadiusOffset.X);
                writer.Write(hazard_TypedObject.AttackRadiusOffset.Y);
                writer.Write(hazard_TypedObject.AttackRadiusOffset.Z);
                writer.Write((float)(hazard_TypedObject.AttackRadiusPlayer));
                // Written as its Int32 value, matching the ReadInt32 in Read.
                writer.Write((int)(hazard_TypedObject.AttackTargets));
                writer.Write((bool)(hazard_TypedObject.BlinkOnDeath));
                writer.Write((bool)(hazard_TypedObject.BlockWaveCompletion));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.DeathAnimation, null);
                writer.Write(hazard_TypedObject.DeathFXPath == null ? "" : hazard_TypedObject.DeathFXPath);
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.DefaultPalette, null);
                writer.Write((bool)(hazard_TypedObject.DespawnAfterDeath));
                writer.Write((bool)(hazard_TypedObject.DieOnHitTarget));
                writer.Write((float)(hazard_TypedObject.DieOnHitTargetDelay));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.EditorAnimation, null);
                writer.Write((bool)(hazard_TypedObject.HasShadow));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.HitTargetSound, null);
                writer.Write((bool)(hazard_TypedObject.IgnoreAutoScroll));
                writer.Write((bool)(hazard_TypedObject.IsMultihit));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.OffAnimation, null);
                writer.Write((float)(hazard_TypedObject.OffTimer));
                writer.Write((float)(hazard_TypedObject.OffTimerInitial));
                writer.Write((float)(hazard_TypedObject.OnTimer));
                writer.Write((bool)(hazard_TypedObject.PlayWarningInAutoscroll));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.SpinOffAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.SpinOnAnimation, null);
                writer.Write((bool)(hazard_TypedObject.StopAnimationForBlinkOnDeath));
                writer.Write((bool)(hazard_TypedObject.SurvivalEnabledOutsideArena));
                // TeleportOffset goes out as X, Y, Z floats, the order Read rebuilds it in.
                writer.Write(hazard_TypedObject.TeleportOffset.X);
                writer.Write(hazard_TypedObject.TeleportOffset.Y);
                writer.Write(hazard_TypedObject.TeleportOffset.Z);
                writer.Write((bool)(hazard_TypedObject.TeleportTargetOnHit));
                writer.Write((float)(hazard_TypedObject.TimeLimit));
                writer.Write((bool)(hazard_TypedObject.WaitForAnimationFinishForBlinkOnDeath));
                CalteRia.BinaryContentManager.Singleton.Save(writer, hazard_TypedObject.WaitingAnimation, null);
            }
        }
        
        /// <summary>
        /// Starts from the base list, then appends this handler's assembly-qualified name and
        /// AttackTargetType. The cast fails before the base is consulted if obj is not a Hazard.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Hazard hazard_TypedObject = ((Paris.Game.Actor.Hazard)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(HazardReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Damage.AttackTargetType).AssemblyQualifiedName);
            return result;
        }
    }
}
