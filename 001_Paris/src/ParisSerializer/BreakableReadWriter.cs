/*
 * Reads and writes the Breakable part of a serialized actor as a flat binary record that follows
 * what the Character handler stores. Read creates a Breakable when it receives no object, lets the
 * base chain fill the inherited fields, and then reads its own. Write calls the base method first
 * and then emits the same fields in the same order. Both methods consult the static
 * CalteRia.ParisObject.SerializingScope to decide whether the Instance block, the Class block or
 * both are present, so reader and writer must run under the same scope.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Breakable layout after the Character fields: the Instance properties first, then the Class ones.
    /// MetalheadGroundDud, the survival mini-game breakables and BalloonMiniGame append their own fields.
    /// </summary>
    public class BreakableReadWriter : CharacterReadWriter {
        
        /// <summary>
        /// Names the game type handled here as a full type-name string.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Breakable";
        }
        
        public override int VERSION {
            get {
                return -1956342099;
            }
        }
        
        /// <summary>
        /// When a derived handler passes its own object in, that object is used as it is. It must
        /// be a Breakable, or the cast after base.Read throws InvalidCastException.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // Creating the object before base.Read means the base handlers receive this Breakable
            // through the ref parameter rather than a null reference.
            if (obj == null) {
                obj = new Paris.Game.Actor.Breakable();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Breakable breakable_TypedObject = ((Paris.Game.Actor.Breakable)(obj));
            // Fields here and in the Class block follow ordinal alphabetical order of property
            // name, and Write must list them identically. A stream written with scope Instance
            // holds only these three values after the base fields.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                breakable_TypedObject.InstanceDisableRepulseOnX = reader.ReadBoolean();
                breakable_TypedObject.InstanceDisableRepulseOnY = reader.ReadBoolean();
                // PickupPath comes back as the empty string, never null, when it was null at write
                // time.
                breakable_TypedObject.PickupPath = reader.ReadString();
            }
            // The Class block always follows the Instance block when the scope is All. Under scope
            // Class, it starts right after the base fields.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Enum values are read as Int32 and cast without a range check. An integer with no
                // named member still yields that numeric BreakableDeathState value.
                breakable_TypedObject.AttackEvent = ((Paris.Game.Actor.Breakable.BreakableDeathState)(reader.ReadInt32()));
                breakable_TypedObject.AttackEvent2 = ((Paris.Game.Actor.Breakable.BreakableDeathState)(reader.ReadInt32()));
                breakable_TypedObject.AttackOnDeath = reader.ReadString();
                breakable_TypedObject.AttackOnDeath2 = reader.ReadString();
                breakable_TypedObject.AttackOnDeathShoot = reader.ReadBoolean();
                breakable_TypedObject.AttackRadius = reader.ReadSingle();
                // A Vector3 takes three floats in X, Y, Z order. An offset of (0, 10, 0), for
                // instance, occupies twelve bytes.
                float AttackRadiusOffset_X = reader.ReadSingle();
                float AttackRadiusOffset_Y = reader.ReadSingle();
                float AttackRadiusOffset_Z = reader.ReadSingle();
                breakable_TypedObject.AttackRadiusOffset = new Microsoft.Xna.Framework.Vector3(AttackRadiusOffset_X, AttackRadiusOffset_Y, AttackRadiusOffset_Z);
                breakable_TypedObject.AttackRadiusPlayer = reader.ReadSingle();
                // AttackTargets is an AttackTargetType stored as Int32, the second enum type
                // listed by GetDependencies.
                breakable_TypedObject.AttackTargets = ((Paris.Game.Damage.AttackTargetType)(reader.ReadInt32()));
                breakable_TypedObject.BlinkDuringDeath = reader.ReadBoolean();
                breakable_TypedObject.BlockWaveCompletion = reader.ReadBoolean();
                // Animation, sound and impulse fields are resolved through
                // BinaryContentManager.Singleton.Read and cast to their ID type. Write stores each
                // with Singleton.Save at the same position, so both sides use the manager for that
                // field.
                breakable_TypedObject.BumpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // Each Range is two floats, Min before Max, rebuilt with the Range constructor.
                float BumpBlinkAwayDelay_Min = reader.ReadSingle();
                float BumpBlinkAwayDelay_Max = reader.ReadSingle();
                breakable_TypedObject.BumpBlinkAwayDelay = new CalteRia.Types.Range(BumpBlinkAwayDelay_Min, BumpBlinkAwayDelay_Max);
                float BumpBounceAngleRandomness_Min = reader.ReadSingle();
                float BumpBounceAngleRandomness_Max = reader.ReadSingle();
                breakable_TypedObject.BumpBounceAngleRandomness = new CalteRia.Types.Range(BumpBounceAngleRandomness_Min, BumpBounceAngleRandomness_Max);
                // BumpBounceCount is also stored as a float Range, eight bytes, Min then Max.
                float BumpBounceCount_Min = reader.ReadSingle();
                float BumpBounceCount_Max = reader.ReadSingle();
                breakable_TypedObject.BumpBounceCount = new CalteRia.Types.Range(BumpBounceCount_Min, BumpBounceCount_Max);
                breakable_TypedObject.BumpBounceDecelXY = reader.ReadSingle();
                float BumpBounceHorizontalReboundMultiplier_X = reader.ReadSingle();
                float BumpBounceHorizontalReboundMultiplier_Y = reader.ReadSingle();
                float BumpBounceHorizontalReboundMultiplier_Z = reader.ReadSingle();
                breakable_TypedObject.BumpBounceHorizontalReboundMultiplier = new Microsoft.Xna.Framework.Vector3(BumpBounceHorizontalReboundMultiplier_X, BumpBounceHorizontalReboundMultiplier_Y, BumpBounceHorizontalReboundMultiplier_Z);
                breakable_TypedObject.BumpBounceVerticalReboundExtraFactor = reader.ReadSingle();
                breakable_TypedObject.BumpBounceVerticalReboundMinSpeedX = reader.ReadSingle();
                breakable_TypedObject.BumpBounceVerticalReboundMultiplierXY = reader.ReadSingle();
                float BumpBounceVerticalReboundZ_Min = reader.ReadSingle();
                float BumpBounceVerticalReboundZ_Max = reader.ReadSingle();
                breakable_TypedObject.BumpBounceVerticalReboundZ = new CalteRia.Types.Range(BumpBounceVerticalReboundZ_Min, BumpBounceVerticalReboundZ_Max);
                breakable_TypedObject.BumpDisappearDuration = reader.ReadSingle();
                breakable_TypedObject.BumpEnabled = reader.ReadBoolean();
                breakable_TypedObject.BumpLaunchImpulseXY = reader.ReadSingle();
                breakable_TypedObject.BumpLaunchImpulseZ = reader.ReadSingle();
                // A Rectangle is four Int32 values in X, Y, Width, Height order, sixteen bytes. A
                // zone at (-8, -4) sized 16 by 8 is read back as Rectangle(-8, -4, 16, 8).
                int BumpZone_X = reader.ReadInt32();
                int BumpZone_Y = reader.ReadInt32();
                int BumpZone_Width = reader.ReadInt32();
                int BumpZone_Height = reader.ReadInt32();
                breakable_TypedObject.BumpZone = new Microsoft.Xna.Framework.Rectangle(BumpZone_X, BumpZone_Y, BumpZone_Width, BumpZone_Height);
                breakable_TypedObject.CanOnlyBreakOnGround = reader.ReadBoolean();
                breakable_TypedObject.ClassDisableRepulseOnX = reader.ReadBoolean();
                breakable_TypedObject.ClassDisableRepulseOnY = reader.ReadBoolean();
                breakable_TypedObject.ColorFlashFrequency = reader.ReadSingle();
                // A Color is four single bytes in R, G, B, A order, written by Write from the byte
                // channels of the same Color.
                byte ColorFlashOnDeath_R = reader.ReadByte();
                byte ColorFlashOnDeath_G = reader.ReadByte();
                byte ColorFlashOnDeath_B = reader.ReadByte();
                byte ColorFlashOnDeath_A = reader.ReadByte();
                breakable_TypedObject.ColorFlashOnDeath = new Microsoft.Xna.Framework.Color(ColorFlashOnDeath_R, ColorFlashOnDeath_G, ColorFlashOnDeath_B, ColorFlashOnDeath_A);
                breakable_TypedObject.DeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.DeathAnimationDuration = reader.ReadSingle();
                // DeathHorizontalImpulse also goes through the content manager and is cast to
                // Impulse, rather than being read as raw floats.
                breakable_TypedObject.DeathHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.DeathVerticalSpeed = reader.ReadSingle();
                // DespawnEvent, PickupSpawnEvent, RemoveShadowEvent and both AttackEvent fields
                // share the BreakableDeathState type and the same Int32 encoding.
                breakable_TypedObject.DespawnEvent = ((Paris.Game.Actor.Breakable.BreakableDeathState)(reader.ReadInt32()));
                breakable_TypedObject.FaceHitOnDeath = reader.ReadBoolean();
                breakable_TypedObject.IsPlayfield = reader.ReadBoolean();
                breakable_TypedObject.LandingSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                float ManualAnimationOffset_X = reader.ReadSingle();
                float ManualAnimationOffset_Y = reader.ReadSingle();
                float ManualAnimationOffset_Z = reader.ReadSingle();
                breakable_TypedObject.ManualAnimationOffset = new Microsoft.Xna.Framework.Vector3(ManualAnimationOffset_X, ManualAnimationOffset_Y, ManualAnimationOffset_Z);
                breakable_TypedObject.PickupSpawnEvent = ((Paris.Game.Actor.Breakable.BreakableDeathState)(reader.ReadInt32()));
                breakable_TypedObject.PostDeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.PostDeathAnimationDuration = reader.ReadSingle();
                breakable_TypedObject.PostDeathFXInheritFlip = reader.ReadBoolean();
                // PostDeathFXPath is a plain string, not a content ID, so it is read with
                // ReadString rather than through the manager.
                breakable_TypedObject.PostDeathFXPath = reader.ReadString();
                breakable_TypedObject.PostDeathResetToIdle = reader.ReadBoolean();
                breakable_TypedObject.PostDeathSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.PreDeathAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.PreDeathAnimationDuration = reader.ReadSingle();
                breakable_TypedObject.PreDeathSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                breakable_TypedObject.RemoveShadowEvent = ((Paris.Game.Actor.Breakable.BreakableDeathState)(reader.ReadInt32()));
                // UseGravity is the last Breakable value. Fields appended by a derived handler
                // start right after it.
                breakable_TypedObject.UseGravity = reader.ReadBoolean();
            }
        }
        
        /// <summary>
        /// Write follows Read step for step: base fields, the Instance block, then the Class block,
        /// each under the same scope test.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Breakable breakable_TypedObject = ((Paris.Game.Actor.Breakable)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Each bool is written as one byte, matching ReadBoolean in Read.
                writer.Write((bool)(breakable_TypedObject.InstanceDisableRepulseOnX));
                writer.Write((bool)(breakable_TypedObject.InstanceDisableRepulseOnY));
                // A null PickupPath is written as the empty string because
                // BinaryWriter.Write(string) rejects null.
                writer.Write(breakable_TypedObject.PickupPath == null ? "" : breakable_TypedObject.PickupPath);
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Enums are cast to int so the Int32 overload writes four bytes, matching
                // ReadInt32 in Read.
                writer.Write((int)(breakable_TypedObject.AttackEvent));
                writer.Write((int)(breakable_TypedObject.AttackEvent2));
                writer.Write(breakable_TypedObject.AttackOnDeath == null ? "" : breakable_TypedObject.AttackOnDeath);
                writer.Write(breakable_TypedObject.AttackOnDeath2 == null ? "" : breakable_TypedObject.AttackOnDeath2);
                writer.Write((bool)(breakable_TypedObject.AttackOnDeathShoot));
                writer.Write((float)(breakable_TypedObject.AttackRadius));
                writer.Write(breakable_TypedObject.AttackRadiusOffset.X);
                writer.Write(breakable_TypedObject.AttackRadiusOffset.Y);
                writer.Write(breakable_TypedObject.AttackRadiusOffset.Z);
                writer.Write((float)(breakable_TypedObject.AttackRadiusPlayer));
                writer.Write((int)(breakable_TypedObject.AttackTargets));
                writer.Write((bool)(breakable_TypedObject.BlinkDuringDeath));
                writer.Write((bool)(breakable_TypedObject.BlockWaveCompletion));
                // Save stores the animation ID in the manager's own format. Read recovers it with
                // Singleton.Read at the same position.
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.BumpAnimation, null);
                writer.Write(breakable_TypedObject.BumpBlinkAwayDelay.Min);
                writer.Write(breakable_TypedObject.BumpBlinkAwayDelay.Max);
                writer.Write(breakable_TypedObject.BumpBounceAngleRandomness.Min);
                writer.Write(breakable_TypedObject.BumpBounceAngleRandomness.Max);
                writer.Write(breakable_TypedObject.BumpBounceCount.Min);
                writer.Write(breakable_TypedObject.BumpBounceCount.Max);
                writer.Write((float)(breakable_TypedObject.BumpBounceDecelXY));
                writer.Write(breakable_TypedObject.BumpBounceHorizontalReboundMultiplier.X);
                writer.Write(breakable_TypedObject.BumpBounceHorizontalReboundMultiplier.Y);
                writer.Write(breakable_TypedObject.BumpBounceHorizontalReboundMultiplier.Z);
                writer.Write((float)(breakable_TypedObject.BumpBounceVerticalReboundExtraFactor));
                writer.Write((float)(breakable_TypedObject.BumpBounceVerticalReboundMinSpeedX));
                writer.Write((float)(breakable_TypedObject.BumpBounceVerticalReboundMultiplierXY));
                writer.Write(breakable_TypedObject.BumpBounceVerticalReboundZ.Min);
                writer.Write(breakable_TypedObject.BumpBounceVerticalReboundZ.Max);
                writer.Write((float)(breakable_TypedObject.BumpDisappearDuration));
                writer.Write((bool)(breakable_TypedObject.BumpEnabled));
                writer.Write((float)(breakable_TypedObject.BumpLaunchImpulseXY));
                writer.Write((float)(breakable_TypedObject.BumpLaunchImpulseZ));
                // Rectangle members are Int32, so these four writes reach the four-byte overload
                // without a cast.
                writer.Write(breakable_TypedObject.BumpZone.X);
                writer.Write(breakable_TypedObject.BumpZone.Y);
                writer.Write(breakable_TypedObject.BumpZone.Width);
                writer.Write(breakable_TypedObject.BumpZone.Height);
                writer.Write((bool)(breakable_TypedObject.CanOnlyBreakOnGround));
                writer.Write((bool)(breakable_TypedObject.ClassDisableRepulseOnX));
                writer.Write((bool)(breakable_TypedObject.ClassDisableRepulseOnY));
                writer.Write((float)(breakable_TypedObject.ColorFlashFrequency));
                // Color channels are bytes, so each call emits exactly one byte, matching
                // ReadByte.
                writer.Write(breakable_TypedObject.ColorFlashOnDeath.R);
                writer.Write(breakable_TypedObject.ColorFlashOnDeath.G);
                writer.Write(breakable_TypedObject.ColorFlashOnDeath.B);
                writer.Write(breakable_TypedObject.ColorFlashOnDeath.A);
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.DeathAnimation, null);
                writer.Write((float)(breakable_TypedObject.DeathAnimationDuration));
                // The impulse is saved through the manager as one content value, mirroring the
                // cast to Impulse in Read.
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.DeathHorizontalImpulse, null);
                writer.Write((float)(breakable_TypedObject.DeathVerticalSpeed));
                writer.Write((int)(breakable_TypedObject.DespawnEvent));
                writer.Write((bool)(breakable_TypedObject.FaceHitOnDeath));
                writer.Write((bool)(breakable_TypedObject.IsPlayfield));
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.LandingSound, null);
                writer.Write(breakable_TypedObject.ManualAnimationOffset.X);
                writer.Write(breakable_TypedObject.ManualAnimationOffset.Y);
                writer.Write(breakable_TypedObject.ManualAnimationOffset.Z);
                writer.Write((int)(breakable_TypedObject.PickupSpawnEvent));
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.PostDeathAnimation, null);
                writer.Write((float)(breakable_TypedObject.PostDeathAnimationDuration));
                writer.Write((bool)(breakable_TypedObject.PostDeathFXInheritFlip));
                // PostDeathFXPath gets the same empty-string substitution as the other strings.
                writer.Write(breakable_TypedObject.PostDeathFXPath == null ? "" : breakable_TypedObject.PostDeathFXPath);
                writer.Write((bool)(breakable_TypedObject.PostDeathResetToIdle));
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.PostDeathSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.PreDeathAnimation, null);
                writer.Write((float)(breakable_TypedObject.PreDeathAnimationDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, breakable_TypedObject.PreDeathSound, null);
                // RemoveShadowEvent and UseGravity close the record in the same order Read expects
                // them.
                writer.Write((int)(breakable_TypedObject.RemoveShadowEvent));
                writer.Write((bool)(breakable_TypedObject.UseGravity));
            }
        }
        
        /// <summary>
        /// Starts from the base list, so ancestor entries come first, then this handler, then
        /// BreakableDeathState and AttackTargetType.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Breakable breakable_TypedObject = ((Paris.Game.Actor.Breakable)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BreakableReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Actor.Breakable.BreakableDeathState).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Damage.AttackTargetType).AssemblyQualifiedName);
            return result;
        }
    }
}
