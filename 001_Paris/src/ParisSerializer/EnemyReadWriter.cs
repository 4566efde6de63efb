/*
 * Reads and writes Enemy tuning after everything CharacterReadWriter stores. All of it sits in one
 * block guarded by the static SerializingScope, read only under All or Class. The block mixes raw
 * reader values with BinaryContentManager records for animations, sounds and impulses. Read and
 * Write must list the same fields in the same order and with the same widths, because nothing in
 * the stream marks where one field ends. Handlers for derived enemies read their own data after
 * this block, so its size affects where theirs begins.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Enemy layout after the Character fields: AI, rank, reward and reaction animation tuning (Class).
    /// NonPlayerCharacter, between Character and Enemy, tags no properties. Enemy is abstract, so the
    /// derived handlers (EnemySpawn, Boss) create the object.
    /// </summary>
    public class EnemyReadWriter : CharacterReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Enemy";
        }
        
        public override int VERSION {
            get {
                return 1013576293;
            }
        }
        
        /// <summary>
        /// The base call reads the whole Character record first, including its scope-dependent
        /// blocks. The Enemy cast then requires a derived handler to have created the object
        /// already; this method does not create it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.Enemy enemy_TypedObject = ((Paris.Game.Actor.Enemy)(obj));
            // Enemy has no Instance block. Under scope Instance this method reads nothing past the
            // Character data.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // AlwaysFaceTargetDist is a raw float and the first value of the Enemy block;
                // Write emits it first as well.
                enemy_TypedObject.AlwaysFaceTargetDist = reader.ReadSingle();
                // A DifficultyFloat is stored as three floats in Easy, Normal, Hard order. For
                // example, an AttackCooldown of (1.5, 1.0, 0.5) is written as those three values
                // in that sequence, 12 bytes, and goes back into the constructor in the same
                // order.
                float AttackCooldown_Easy = reader.ReadSingle();
                float AttackCooldown_Normal = reader.ReadSingle();
                float AttackCooldown_Hard = reader.ReadSingle();
                enemy_TypedObject.AttackCooldown = new CalteRia.Game.Data.DifficultyFloat(AttackCooldown_Easy, AttackCooldown_Normal, AttackCooldown_Hard);
                float AttackCooldownInitial_Easy = reader.ReadSingle();
                float AttackCooldownInitial_Normal = reader.ReadSingle();
                float AttackCooldownInitial_Hard = reader.ReadSingle();
                enemy_TypedObject.AttackCooldownInitial = new CalteRia.Game.Data.DifficultyFloat(AttackCooldownInitial_Easy, AttackCooldownInitial_Normal, AttackCooldownInitial_Hard);
                enemy_TypedObject.AttackReachExtensionX = reader.ReadSingle();
                // Ranges are stored as Min then Max and rebuilt without any check that Min is not
                // above Max.
                float AvoidCounterIgnoreDelayRange_Min = reader.ReadSingle();
                float AvoidCounterIgnoreDelayRange_Max = reader.ReadSingle();
                enemy_TypedObject.AvoidCounterIgnoreDelayRange = new CalteRia.Types.Range(AvoidCounterIgnoreDelayRange_Min, AvoidCounterIgnoreDelayRange_Max);
                enemy_TypedObject.AvoidCounterIgnoreRangeMinDistanceX = reader.ReadSingle();
                float AvoidCounterNoticeDelayRange_Min = reader.ReadSingle();
                float AvoidCounterNoticeDelayRange_Max = reader.ReadSingle();
                enemy_TypedObject.AvoidCounterNoticeDelayRange = new CalteRia.Types.Range(AvoidCounterNoticeDelayRange_Min, AvoidCounterNoticeDelayRange_Max);
                enemy_TypedObject.AvoidCounterVsArmoredIgnoreDamageThreshold = reader.ReadSingle();
                // CanKnockdownBounce is a single byte. A read that drifts here by a few bytes goes
                // on decoding later fields from the wrong offsets without raising an error.
                enemy_TypedObject.CanKnockdownBounce = reader.ReadBoolean();
                enemy_TypedObject.CustomModeAggressiveEnemiesAttackCooldownFactor = reader.ReadSingle();
                enemy_TypedObject.CustomModeFasterEnemiesSpeedFactor = reader.ReadSingle();
                // Animation and sound IDs are manager records, not fixed-width values. Their size
                // depends on how BinaryContentManager saved them, and each cast fails with
                // InvalidCastException if the record type does not match.
                enemy_TypedObject.DownAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.DownSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.FlingSlammedAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // Each displacement Vector3 is three floats in X, Y, Z order, the same layout
                // CharacterReadWriter uses for SnapRewardOffset.
                float FlingSlammedDisplacement_X = reader.ReadSingle();
                float FlingSlammedDisplacement_Y = reader.ReadSingle();
                float FlingSlammedDisplacement_Z = reader.ReadSingle();
                enemy_TypedObject.FlingSlammedDisplacement = new Microsoft.Xna.Framework.Vector3(FlingSlammedDisplacement_X, FlingSlammedDisplacement_Y, FlingSlammedDisplacement_Z);
                enemy_TypedObject.FlingTossedAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.GetUpAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.GetUpDelay = reader.ReadSingle();
                enemy_TypedObject.GrabReactionPushAwayAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // GrabWeaknessHPThreshold is an Int32 copied without a range check, like the MaxHP
                // values read further on.
                enemy_TypedObject.GrabWeaknessHPThreshold = reader.ReadInt32();
                enemy_TypedObject.HasBigDust = reader.ReadBoolean();
                enemy_TypedObject.HeldAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.HitstunAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.JuggleImpulseZ = reader.ReadSingle();
                enemy_TypedObject.JumpAnticAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.JumpFallAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // JumpHorizontalImpulse is an Impulse record, placed between two animation records
                // in the stream, so its position in Write has to match exactly.
                enemy_TypedObject.JumpHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.JumpPeakAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.JumpUpAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.JumpVerticalSpeed = reader.ReadSingle();
                enemy_TypedObject.KnockdownAscendingAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.KnockdownBounceAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.KnockdownDescendingAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.KOAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.LandAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.LandSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The rank 2 and rank 3 groups have the same eight-field layout: float, float,
                // bool, int, string, int, int, float. Their shared width is 4+4+1+4+4+4+4 = 25
                // bytes plus the length-prefixed string.
                enemy_TypedObject.Rank2CooldownFactor = reader.ReadSingle();
                enemy_TypedObject.Rank2DamageMulti = reader.ReadSingle();
                enemy_TypedObject.Rank2IsAggressive = reader.ReadBoolean();
                enemy_TypedObject.Rank2MaxHP = reader.ReadInt32();
                // Overlay set names are length-prefixed strings. Write stores null as "", so a
                // missing name reads back as an empty string.
                enemy_TypedObject.Rank2OverlayAnimationSet = reader.ReadString();
                enemy_TypedObject.Rank2OverlayShaderPaletteIndex = reader.ReadInt32();
                enemy_TypedObject.Rank2ShaderPaletteIndex = reader.ReadInt32();
                enemy_TypedObject.Rank2SpeedFactor = reader.ReadSingle();
                // The rank 3 group starts right after Rank2SpeedFactor, in the same field order as
                // rank 2.
                enemy_TypedObject.Rank3CooldownFactor = reader.ReadSingle();
                enemy_TypedObject.Rank3DamageMulti = reader.ReadSingle();
                enemy_TypedObject.Rank3IsAggressive = reader.ReadBoolean();
                enemy_TypedObject.Rank3MaxHP = reader.ReadInt32();
                enemy_TypedObject.Rank3OverlayAnimationSet = reader.ReadString();
                enemy_TypedObject.Rank3OverlayShaderPaletteIndex = reader.ReadInt32();
                enemy_TypedObject.Rank3ShaderPaletteIndex = reader.ReadInt32();
                enemy_TypedObject.Rank3SpeedFactor = reader.ReadSingle();
                // ScoreReward is a raw Int32, read just before the RewardType enum stored in the
                // same width.
                enemy_TypedObject.ScoreReward = reader.ReadInt32();
                // RewardType comes back as a cast of the stored Int32, which is why
                // GetDependencies lists this enum. An out-of-range number becomes an unnamed enum
                // value without error.
                enemy_TypedObject.ScoreRewardType = ((Paris.Game.Actor.RewardType)(reader.ReadInt32()));
                enemy_TypedObject.ShaderPaletteIndex = reader.ReadInt32();
                enemy_TypedObject.ShoulderThrownAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The shoulder-throw displacement uses the same three-float layout as
                // FlingSlammedDisplacement.
                float ShoulderThrownDisplacement_X = reader.ReadSingle();
                float ShoulderThrownDisplacement_Y = reader.ReadSingle();
                float ShoulderThrownDisplacement_Z = reader.ReadSingle();
                enemy_TypedObject.ShoulderThrownDisplacement = new Microsoft.Xna.Framework.Vector3(ShoulderThrownDisplacement_X, ShoulderThrownDisplacement_Y, ShoulderThrownDisplacement_Z);
                enemy_TypedObject.SlipAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.SuckInPortalAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.SuplexedAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                float SuplexedDisplacement_X = reader.ReadSingle();
                float SuplexedDisplacement_Y = reader.ReadSingle();
                float SuplexedDisplacement_Z = reader.ReadSingle();
                enemy_TypedObject.SuplexedDisplacement = new Microsoft.Xna.Framework.Vector3(SuplexedDisplacement_X, SuplexedDisplacement_Y, SuplexedDisplacement_Z);
                // WalkAnim, WallSplatAnim and WallSplatSound close the block. A subclass handler's
                // fields begin right after WallSplatSound.
                enemy_TypedObject.WalkAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.WallSplatAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemy_TypedObject.WallSplatSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        /// <summary>
        /// Write emits the whole Character record through the base first, then the Enemy fields,
        /// mirroring Read. The scope test must be the same expression Read uses.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Enemy enemy_TypedObject = ((Paris.Game.Actor.Enemy)(obj));
            // The condition here must stay the same as the one in Read. If Write emitted the block
            // under a scope where Read skips it, a derived handler would start reading its fields
            // from Enemy data.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((float)(enemy_TypedObject.AlwaysFaceTargetDist));
                // The difficulty values are written without casts because DifficultyFloat members
                // are already the type ReadSingle expects. Easy, Normal, Hard order matches the
                // constructor call in Read.
                writer.Write(enemy_TypedObject.AttackCooldown.Easy);
                writer.Write(enemy_TypedObject.AttackCooldown.Normal);
                writer.Write(enemy_TypedObject.AttackCooldown.Hard);
                writer.Write(enemy_TypedObject.AttackCooldownInitial.Easy);
                writer.Write(enemy_TypedObject.AttackCooldownInitial.Normal);
                writer.Write(enemy_TypedObject.AttackCooldownInitial.Hard);
                writer.Write((float)(enemy_TypedObject.AttackReachExtensionX));
                // Min then Max, the order passed to the Range constructor in Read.
                writer.Write(enemy_TypedObject.AvoidCounterIgnoreDelayRange.Min);
                writer.Write(enemy_TypedObject.AvoidCounterIgnoreDelayRange.Max);
                writer.Write((float)(enemy_TypedObject.AvoidCounterIgnoreRangeMinDistanceX));
                writer.Write(enemy_TypedObject.AvoidCounterNoticeDelayRange.Min);
                writer.Write(enemy_TypedObject.AvoidCounterNoticeDelayRange.Max);
                writer.Write((float)(enemy_TypedObject.AvoidCounterVsArmoredIgnoreDamageThreshold));
                writer.Write((bool)(enemy_TypedObject.CanKnockdownBounce));
                writer.Write((float)(enemy_TypedObject.CustomModeAggressiveEnemiesAttackCooldownFactor));
                writer.Write((float)(enemy_TypedObject.CustomModeFasterEnemiesSpeedFactor));
                // Each Save passes the property value as it is, leaving its encoding to
                // BinaryContentManager.
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.DownAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.DownSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.FlingSlammedAnim, null);
                writer.Write(enemy_TypedObject.FlingSlammedDisplacement.X);
                writer.Write(enemy_TypedObject.FlingSlammedDisplacement.Y);
                writer.Write(enemy_TypedObject.FlingSlammedDisplacement.Z);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.FlingTossedAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.GetUpAnim, null);
                writer.Write((float)(enemy_TypedObject.GetUpDelay));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.GrabReactionPushAwayAnim, null);
                writer.Write((int)(enemy_TypedObject.GrabWeaknessHPThreshold));
                writer.Write((bool)(enemy_TypedObject.HasBigDust));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.HeldAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.HitstunAnim, null);
                writer.Write((float)(enemy_TypedObject.JuggleImpulseZ));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.JumpAnticAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.JumpFallAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.JumpHorizontalImpulse, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.JumpPeakAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.JumpUpAnim, null);
                writer.Write((float)(enemy_TypedObject.JumpVerticalSpeed));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.KnockdownAscendingAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.KnockdownBounceAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.KnockdownDescendingAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.KOAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.LandAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.LandSound, null);
                // The explicit casts pick the BinaryWriter overloads, fixing each field at 4, 1 or
                // 4 bytes to match ReadSingle, ReadBoolean and ReadInt32 in Read.
                writer.Write((float)(enemy_TypedObject.Rank2CooldownFactor));
                writer.Write((float)(enemy_TypedObject.Rank2DamageMulti));
                writer.Write((bool)(enemy_TypedObject.Rank2IsAggressive));
                writer.Write((int)(enemy_TypedObject.Rank2MaxHP));
                // Replacing null with "" keeps BinaryWriter.Write(string) from throwing
                // ArgumentNullException on a missing overlay set name.
                writer.Write(enemy_TypedObject.Rank2OverlayAnimationSet == null ? "" : enemy_TypedObject.Rank2OverlayAnimationSet);
                writer.Write((int)(enemy_TypedObject.Rank2OverlayShaderPaletteIndex));
                writer.Write((int)(enemy_TypedObject.Rank2ShaderPaletteIndex));
                writer.Write((float)(enemy_TypedObject.Rank2SpeedFactor));
                writer.Write((float)(enemy_TypedObject.Rank3CooldownFactor));
                writer.Write((float)(enemy_TypedObject.Rank3DamageMulti));
                writer.Write((bool)(enemy_TypedObject.Rank3IsAggressive));
                writer.Write((int)(enemy_TypedObject.Rank3MaxHP));
                writer.Write(enemy_TypedObject.Rank3OverlayAnimationSet == null ? "" : enemy_TypedObject.Rank3OverlayAnimationSet);
                writer.Write((int)(enemy_TypedObject.Rank3OverlayShaderPaletteIndex));
                writer.Write((int)(enemy_TypedObject.Rank3ShaderPaletteIndex));
                writer.Write((float)(enemy_TypedObject.Rank3SpeedFactor));
                // ScoreReward, ScoreRewardType and ShaderPaletteIndex are three consecutive Int32
                // values, 12 bytes, in the order Read casts them.
                writer.Write((int)(enemy_TypedObject.ScoreReward));
                // The enum is written as its underlying number. Reordering RewardType members
                // changes the meaning of existing data.
                writer.Write((int)(enemy_TypedObject.ScoreRewardType));
                writer.Write((int)(enemy_TypedObject.ShaderPaletteIndex));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.ShoulderThrownAnim, null);
                writer.Write(enemy_TypedObject.ShoulderThrownDisplacement.X);
                writer.Write(enemy_TypedObject.ShoulderThrownDisplacement.Y);
                writer.Write(enemy_TypedObject.ShoulderThrownDisplacement.Z);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.SlipAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.SuckInPortalAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.SuplexedAnim, null);
                // The suplex displacement is written X, Y, Z, the same order Read rebuilds the
                // Vector3 in.
                writer.Write(enemy_TypedObject.SuplexedDisplacement.X);
                writer.Write(enemy_TypedObject.SuplexedDisplacement.Y);
                writer.Write(enemy_TypedObject.SuplexedDisplacement.Z);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.WalkAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.WallSplatAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemy_TypedObject.WallSplatSound, null);
            }
        }
        
        /// <summary>
        /// The base list already covers the Character level. This adds the Enemy handler; the
        /// comment below explains the extra RewardType entry.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Enemy enemy_TypedObject = ((Paris.Game.Actor.Enemy)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(EnemyReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Actor.RewardType).AssemblyQualifiedName);
            return result;
        }
    }
}
