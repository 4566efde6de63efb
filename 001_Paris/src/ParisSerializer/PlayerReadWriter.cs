/*
 * Holds the largest block in this set: attack names, HUD and revive offsets, sounds, impulses and
 * movement tuning, all guarded by All or Class scope. Read creates a Player only when no object is
 * passed, so a subclass handler such as KaraiReadWriter can create its own type first and have
 * this method fill the shared fields into it. Both directions call the Character handler first and
 * then walk the properties in alphabetical order of name, which is the order the stream holds
 * them. Four encodings appear: length-prefixed strings, one-byte bools, 4-byte floats with vectors
 * split into components, and content-manager entries for sounds and impulses.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Shared layout of the playable characters: the Player tuning properties after the Character fields.
    /// Leonardo, Casey and the other player handlers append their own fields after these.
    /// </summary>
    public class PlayerReadWriter : CharacterReadWriter {
        
        /// <summary>
        /// This string links the handler to the Player class, and nothing checks it at compile
        /// time.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Player";
        }
        
        public override int VERSION {
            get {
                return -1191186318;
            }
        }
        
        /// <summary>
        /// Fills the object in one forward pass over the stream, with no lookahead and no skipping.
        /// Each field is read at the position Write gave it, so any change to the field list has to
        /// be made in both methods at the same index.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // Subclass handlers create their own type and pass it here non-null, so this Player is
            // built only when Player itself is being loaded.
            if (obj == null) {
                obj = new Paris.Game.Actor.Player();
            }
            // The Character fields come first in the stream. Reading this block before base.Read
            // would take Character bytes as attack names.
            base.Read(reader, ref obj);
            Paris.Game.Actor.Player player_TypedObject = ((Paris.Game.Actor.Player)(obj));
            // One test covers the whole block, so a stream holds either all of these fields or
            // none of them.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // ReadString reads a length prefix and then the text. A name that was null when
                // written comes back as an empty string, never as null.
                player_TypedObject.AerialAttack1Name = reader.ReadString();
                player_TypedObject.AerialAttack2Name = reader.ReadString();
                player_TypedObject.AerialAttack3Name = reader.ReadString();
                player_TypedObject.AerialAttackFinisherName = reader.ReadString();
                // Each HUD or reach offset is two 4-byte floats, X then Y, rebuilt into a Vector2.
                float ButtonMashHUDOffset_X = reader.ReadSingle();
                float ButtonMashHUDOffset_Y = reader.ReadSingle();
                player_TypedObject.ButtonMashHUDOffset = new Microsoft.Xna.Framework.Vector2(ButtonMashHUDOffset_X, ButtonMashHUDOffset_Y);
                player_TypedObject.CanDoubleJump = reader.ReadBoolean();
                // Sound IDs come through the content manager as object. The cast fails if the
                // entry at this position is not a SoundID, which typically signals that the stream
                // is misaligned.
                player_TypedObject.ChargeAttackSoundLoop = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.CheerUpPositionOffsetX = reader.ReadSingle();
                float CheerUpReach_X = reader.ReadSingle();
                float CheerUpReach_Y = reader.ReadSingle();
                player_TypedObject.CheerUpReach = new Microsoft.Xna.Framework.Vector2(CheerUpReach_X, CheerUpReach_Y);
                player_TypedObject.DeflectSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.DiveKickAttackName = reader.ReadString();
                player_TypedObject.DiveKickMinHeight = reader.ReadSingle();
                player_TypedObject.FlyingGuillotineMinHeight = reader.ReadSingle();
                // Impulse values use the same content-manager route as sounds, so their byte
                // length depends on that manager and not on this method.
                player_TypedObject.FlyingKickImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.FlyingKickName = reader.ReadString();
                float GrabReactionHUDOffset_X = reader.ReadSingle();
                float GrabReactionHUDOffset_Y = reader.ReadSingle();
                player_TypedObject.GrabReactionHUDOffset = new Microsoft.Xna.Framework.Vector2(GrabReactionHUDOffset_X, GrabReactionHUDOffset_Y);
                player_TypedObject.GrabRecovery = reader.ReadSingle();
                player_TypedObject.HasFlyingGuillotine = reader.ReadBoolean();
                player_TypedObject.HasSuplex = reader.ReadBoolean();
                player_TypedObject.HeavySwingAttackName = reader.ReadString();
                player_TypedObject.HeavySwingChargedAttackName = reader.ReadString();
                player_TypedObject.HeavySwingChargedSecondAttackName = reader.ReadString();
                player_TypedObject.HeavySwingSecondAttackName = reader.ReadString();
                // Height is a plain float whose position comes from the alphabetical order,
                // between the heavy swing names and the homerun name.
                player_TypedObject.Height = reader.ReadSingle();
                player_TypedObject.HomerunAttackName = reader.ReadString();
                float ImpulseFactors_X = reader.ReadSingle();
                float ImpulseFactors_Y = reader.ReadSingle();
                player_TypedObject.ImpulseFactors = new Microsoft.Xna.Framework.Vector2(ImpulseFactors_X, ImpulseFactors_Y);
                player_TypedObject.KOSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.MovingAttack1Name = reader.ReadString();
                player_TypedObject.MovingAttack2Name = reader.ReadString();
                player_TypedObject.MovingAttack3Name = reader.ReadString();
                player_TypedObject.MovingAttack4Name = reader.ReadString();
                player_TypedObject.MovingAttackFinisherName = reader.ReadString();
                player_TypedObject.NinjaPowerBar1FilledSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.NinjaPowerBar2FilledSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.NinjaPowerBar3FilledSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                float PlayerSpawnIDOffset_X = reader.ReadSingle();
                float PlayerSpawnIDOffset_Y = reader.ReadSingle();
                player_TypedObject.PlayerSpawnIDOffset = new Microsoft.Xna.Framework.Vector2(PlayerSpawnIDOffset_X, PlayerSpawnIDOffset_Y);
                // ReviveAnimDelay is a single float sitting between vector fields. Reading it as
                // part of a vector would shift every later field.
                player_TypedObject.ReviveAnimDelay = reader.ReadSingle();
                float ReviveAnimOffset_X = reader.ReadSingle();
                float ReviveAnimOffset_Y = reader.ReadSingle();
                player_TypedObject.ReviveAnimOffset = new Microsoft.Xna.Framework.Vector2(ReviveAnimOffset_X, ReviveAnimOffset_Y);
                // ReviveFXOffset is the only Vector3 in the block: three floats (X, Y, Z), 12
                // bytes. Treating it as a Vector2 would leave 4 bytes unread and misalign
                // everything after it.
                float ReviveFXOffset_X = reader.ReadSingle();
                float ReviveFXOffset_Y = reader.ReadSingle();
                float ReviveFXOffset_Z = reader.ReadSingle();
                player_TypedObject.ReviveFXOffset = new Microsoft.Xna.Framework.Vector3(ReviveFXOffset_X, ReviveFXOffset_Y, ReviveFXOffset_Z);
                float ReviveInstigatorHUDOffset_X = reader.ReadSingle();
                float ReviveInstigatorHUDOffset_Y = reader.ReadSingle();
                player_TypedObject.ReviveInstigatorHUDOffset = new Microsoft.Xna.Framework.Vector2(ReviveInstigatorHUDOffset_X, ReviveInstigatorHUDOffset_Y);
                // RevivePositionOffsetX is one float, like CheerUpPositionOffsetX, not a vector
                // like the reach fields around it.
                player_TypedObject.RevivePositionOffsetX = reader.ReadSingle();
                float ReviveReach_X = reader.ReadSingle();
                float ReviveReach_Y = reader.ReadSingle();
                player_TypedObject.ReviveReach = new Microsoft.Xna.Framework.Vector2(ReviveReach_X, ReviveReach_Y);
                player_TypedObject.RisingKickName = reader.ReadString();
                player_TypedObject.ShoulderBashAttackName = reader.ReadString();
                player_TypedObject.ShoulderThrowAttackName = reader.ReadString();
                player_TypedObject.SlidingKickLoopDuration = reader.ReadSingle();
                player_TypedObject.SlidingKickName = reader.ReadString();
                player_TypedObject.SlidingKickSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.SomersaultAttackName = reader.ReadString();
                player_TypedObject.SpecialAttackMoveAcceleration = reader.ReadSingle();
                player_TypedObject.SpecialAttackMoveSpeed = reader.ReadSingle();
                // This flag is a one-byte bool between two floats and a string, a spot where a
                // size mismatch would be easy to miss.
                player_TypedObject.SpecialAttackMoveSpeedOnlyOnInput = reader.ReadBoolean();
                player_TypedObject.SpecialAttackName = reader.ReadString();
                float SpecialFlashOffset_X = reader.ReadSingle();
                float SpecialFlashOffset_Y = reader.ReadSingle();
                player_TypedObject.SpecialFlashOffset = new Microsoft.Xna.Framework.Vector2(SpecialFlashOffset_X, SpecialFlashOffset_Y);
                // The five reaction sounds are read in a fixed order. Reordering them in only one
                // method would assign each sound to the wrong reaction without any error.
                player_TypedObject.StartBurntReactionSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.StartElectrifiedReactionSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.StartFrozenReactionSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.StartLassoGrabSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.StartSquishedSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.StationaryAttack1Name = reader.ReadString();
                player_TypedObject.StationaryAttack2Name = reader.ReadString();
                player_TypedObject.StationaryAttack3Name = reader.ReadString();
                player_TypedObject.StationaryAttack4Name = reader.ReadString();
                player_TypedObject.StationaryAttackFinisherName = reader.ReadString();
                player_TypedObject.SuperDiveKickAttackName = reader.ReadString();
                player_TypedObject.SuperDiveKickMinHeight = reader.ReadSingle();
                // This is the second Impulse entry, read through the manager like
                // FlyingKickImpulse.
                player_TypedObject.SuperFlyingKickImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                player_TypedObject.SuperFlyingKickName = reader.ReadString();
                // TubularSpinName is the last Player field. A subclass's Read, such as Karai's,
                // continues from the next byte.
                player_TypedObject.TubularSpinName = reader.ReadString();
            }
        }
        
        /// <summary>
        /// Writes the exact mirror of Read under the same scope test, so a stream written here and
        /// read back under the same scope lines up field for field.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            // The Character fields go out first, matching the order Read consumes them.
            base.Write(writer, obj, writeType);
            // The cast throws InvalidCastException if obj is not a Player or subclass, after
            // base.Write has already emitted its fields.
            Paris.Game.Actor.Player player_TypedObject = ((Paris.Game.Actor.Player)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // A null name is replaced by an empty string because BinaryWriter.Write(string)
                // throws ArgumentNullException on null. The empty string costs a single length
                // byte of zero.
                writer.Write(player_TypedObject.AerialAttack1Name == null ? "" : player_TypedObject.AerialAttack1Name);
                writer.Write(player_TypedObject.AerialAttack2Name == null ? "" : player_TypedObject.AerialAttack2Name);
                writer.Write(player_TypedObject.AerialAttack3Name == null ? "" : player_TypedObject.AerialAttack3Name);
                writer.Write(player_TypedObject.AerialAttackFinisherName == null ? "" : player_TypedObject.AerialAttackFinisherName);
                // BinaryWriter has no Vector2 overload, so each component is written as its own
                // 4-byte float.
                writer.Write(player_TypedObject.ButtonMashHUDOffset.X);
                writer.Write(player_TypedObject.ButtonMashHUDOffset.Y);
                // The bool cast selects the one-byte overload that ReadBoolean expects.
                writer.Write((bool)(player_TypedObject.CanDoubleJump));
                // Each sound is handed to the content manager with a null third argument, and
                // Singleton.Read reads it back at the same position.
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.ChargeAttackSoundLoop, null);
                // The float cast keeps this value at 4 bytes so ReadSingle consumes exactly what
                // is written.
                writer.Write((float)(player_TypedObject.CheerUpPositionOffsetX));
                writer.Write(player_TypedObject.CheerUpReach.X);
                writer.Write(player_TypedObject.CheerUpReach.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.DeflectSound, null);
                writer.Write(player_TypedObject.DiveKickAttackName == null ? "" : player_TypedObject.DiveKickAttackName);
                writer.Write((float)(player_TypedObject.DiveKickMinHeight));
                writer.Write((float)(player_TypedObject.FlyingGuillotineMinHeight));
                // Impulses take the same Save route as sounds, mirroring the manager Read in Read.
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.FlyingKickImpulse, null);
                writer.Write(player_TypedObject.FlyingKickName == null ? "" : player_TypedObject.FlyingKickName);
                writer.Write(player_TypedObject.GrabReactionHUDOffset.X);
                writer.Write(player_TypedObject.GrabReactionHUDOffset.Y);
                writer.Write((float)(player_TypedObject.GrabRecovery));
                writer.Write((bool)(player_TypedObject.HasFlyingGuillotine));
                writer.Write((bool)(player_TypedObject.HasSuplex));
                writer.Write(player_TypedObject.HeavySwingAttackName == null ? "" : player_TypedObject.HeavySwingAttackName);
                writer.Write(player_TypedObject.HeavySwingChargedAttackName == null ? "" : player_TypedObject.HeavySwingChargedAttackName);
                writer.Write(player_TypedObject.HeavySwingChargedSecondAttackName == null ? "" : player_TypedObject.HeavySwingChargedSecondAttackName);
                writer.Write(player_TypedObject.HeavySwingSecondAttackName == null ? "" : player_TypedObject.HeavySwingSecondAttackName);
                writer.Write((float)(player_TypedObject.Height));
                writer.Write(player_TypedObject.HomerunAttackName == null ? "" : player_TypedObject.HomerunAttackName);
                writer.Write(player_TypedObject.ImpulseFactors.X);
                writer.Write(player_TypedObject.ImpulseFactors.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.KOSound, null);
                writer.Write(player_TypedObject.MovingAttack1Name == null ? "" : player_TypedObject.MovingAttack1Name);
                writer.Write(player_TypedObject.MovingAttack2Name == null ? "" : player_TypedObject.MovingAttack2Name);
                writer.Write(player_TypedObject.MovingAttack3Name == null ? "" : player_TypedObject.MovingAttack3Name);
                writer.Write(player_TypedObject.MovingAttack4Name == null ? "" : player_TypedObject.MovingAttack4Name);
                writer.Write(player_TypedObject.MovingAttackFinisherName == null ? "" : player_TypedObject.MovingAttackFinisherName);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.NinjaPowerBar1FilledSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.NinjaPowerBar2FilledSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.NinjaPowerBar3FilledSound, null);
                writer.Write(player_TypedObject.PlayerSpawnIDOffset.X);
                writer.Write(player_TypedObject.PlayerSpawnIDOffset.Y);
                writer.Write((float)(player_TypedObject.ReviveAnimDelay));
                writer.Write(player_TypedObject.ReviveAnimOffset.X);
                writer.Write(player_TypedObject.ReviveAnimOffset.Y);
                // The three Vector3 components are written in the order X, Y, Z, the order Read
                // passes them to the constructor.
                writer.Write(player_TypedObject.ReviveFXOffset.X);
                writer.Write(player_TypedObject.ReviveFXOffset.Y);
                writer.Write(player_TypedObject.ReviveFXOffset.Z);
                writer.Write(player_TypedObject.ReviveInstigatorHUDOffset.X);
                writer.Write(player_TypedObject.ReviveInstigatorHUDOffset.Y);
                writer.Write((float)(player_TypedObject.RevivePositionOffsetX));
                writer.Write(player_TypedObject.ReviveReach.X);
                writer.Write(player_TypedObject.ReviveReach.Y);
                writer.Write(player_TypedObject.RisingKickName == null ? "" : player_TypedObject.RisingKickName);
                writer.Write(player_TypedObject.ShoulderBashAttackName == null ? "" : player_TypedObject.ShoulderBashAttackName);
                writer.Write(player_TypedObject.ShoulderThrowAttackName == null ? "" : player_TypedObject.ShoulderThrowAttackName);
                writer.Write((float)(player_TypedObject.SlidingKickLoopDuration));
                writer.Write(player_TypedObject.SlidingKickName == null ? "" : player_TypedObject.SlidingKickName);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.SlidingKickSound, null);
                writer.Write(player_TypedObject.SomersaultAttackName == null ? "" : player_TypedObject.SomersaultAttackName);
                writer.Write((float)(player_TypedObject.SpecialAttackMoveAcceleration));
                writer.Write((float)(player_TypedObject.SpecialAttackMoveSpeed));
                writer.Write((bool)(player_TypedObject.SpecialAttackMoveSpeedOnlyOnInput));
                writer.Write(player_TypedObject.SpecialAttackName == null ? "" : player_TypedObject.SpecialAttackName);
                writer.Write(player_TypedObject.SpecialFlashOffset.X);
                writer.Write(player_TypedObject.SpecialFlashOffset.Y);
                // These five Save calls must keep this order to match the five reads in Read.
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.StartBurntReactionSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.StartElectrifiedReactionSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.StartFrozenReactionSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.StartLassoGrabSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.StartSquishedSound, null);
                writer.Write(player_TypedObject.StationaryAttack1Name == null ? "" : player_TypedObject.StationaryAttack1Name);
                writer.Write(player_TypedObject.StationaryAttack2Name == null ? "" : player_TypedObject.StationaryAttack2Name);
                writer.Write(player_TypedObject.StationaryAttack3Name == null ? "" : player_TypedObject.StationaryAttack3Name);
                writer.Write(player_TypedObject.StationaryAttack4Name == null ? "" : player_TypedObject.StationaryAttack4Name);
                writer.Write(player_TypedObject.StationaryAttackFinisherName == null ? "" : player_TypedObject.StationaryAttackFinisherName);
                writer.Write(player_TypedObject.SuperDiveKickAttackName == null ? "" : player_TypedObject.SuperDiveKickAttackName);
                writer.Write((float)(player_TypedObject.SuperDiveKickMinHeight));
                CalteRia.BinaryContentManager.Singleton.Save(writer, player_TypedObject.SuperFlyingKickImpulse, null);
                writer.Write(player_TypedObject.SuperFlyingKickName == null ? "" : player_TypedObject.SuperFlyingKickName);
                // This is the final write of the block; a derived handler's own fields follow
                // immediately after it.
                writer.Write(player_TypedObject.TubularSpinName == null ? "" : player_TypedObject.TubularSpinName);
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            // The cast throws InvalidCastException for a non-Player before the base list is built.
            Paris.Game.Actor.Player player_TypedObject = ((Paris.Game.Actor.Player)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            // Added after the Character chain's entries, so subclass handlers that call this
            // method append their own names behind this one.
            result.Add(typeof(PlayerReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
