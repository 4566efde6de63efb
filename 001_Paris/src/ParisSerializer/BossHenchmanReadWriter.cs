/*
 * Serializes BossHenchman's fields after those of BossReadWriter: four Instance-scope attack
 * positions, then a long Class-scope block of roaming, grudge, proximity, charge, special and
 * taunt tuning. Read and Write run the base first, then walk the same fields in the same order
 * with the same widths, so each value is found only by its position. Composite values are
 * flattened into their parts: Vector2 into X and Y, Rectangle into four ints, DifficultyFloat into
 * Easy, Normal and Hard, Range into Min and Max, and per-player-count values into six entries.
 * GetDependencies adds this type to the base list.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// BossHenchman layout after the Boss fields: the four attack positions (Instance), then the
    /// roaming, grudge and special attack tuning (Class). Metalhead, SuperShredder and Tempestra follow.
    /// </summary>
    public class BossHenchmanReadWriter : BossReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.BossHenchman";
        }
        
        public override int VERSION {
            get {
                return -1945652696;
            }
        }
        
        /// <summary>
        /// No instance is created here, unlike the April and balloon readers, so obj must hold a
        /// BossHenchman once the base read returns or the typed accesses below throw; the base runs
        /// first because its bytes come before these.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.BossHenchman bossHenchman_TypedObject = ((Paris.Game.Actor.BossHenchman)(obj));
            // Instance-scope block: the four attack positions, eight floats in all, in
            // bottom-left, bottom-right, top-left, top-right order.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Each position is X then Y; a bottom-left of (-40, 10) is read as -40 then 10.
                float AttackPositionBottomLeft_X = reader.ReadSingle();
                float AttackPositionBottomLeft_Y = reader.ReadSingle();
                bossHenchman_TypedObject.AttackPositionBottomLeft = new Microsoft.Xna.Framework.Vector2(AttackPositionBottomLeft_X, AttackPositionBottomLeft_Y);
                float AttackPositionBottomRight_X = reader.ReadSingle();
                float AttackPositionBottomRight_Y = reader.ReadSingle();
                bossHenchman_TypedObject.AttackPositionBottomRight = new Microsoft.Xna.Framework.Vector2(AttackPositionBottomRight_X, AttackPositionBottomRight_Y);
                float AttackPositionTopLeft_X = reader.ReadSingle();
                float AttackPositionTopLeft_Y = reader.ReadSingle();
                bossHenchman_TypedObject.AttackPositionTopLeft = new Microsoft.Xna.Framework.Vector2(AttackPositionTopLeft_X, AttackPositionTopLeft_Y);
                float AttackPositionTopRight_X = reader.ReadSingle();
                float AttackPositionTopRight_Y = reader.ReadSingle();
                bossHenchman_TypedObject.AttackPositionTopRight = new Microsoft.Xna.Framework.Vector2(AttackPositionTopRight_X, AttackPositionTopRight_Y);
            }
            // Class-scope block, tested separately from the one above: under All both blocks are
            // present in this order, under Class only this one, under Instance only the positions.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // A DifficultyFloat comes as three floats, Easy, Normal, Hard, the order Write
                // takes them from the property.
                float ActionInterruptCooldown_Easy = reader.ReadSingle();
                float ActionInterruptCooldown_Normal = reader.ReadSingle();
                float ActionInterruptCooldown_Hard = reader.ReadSingle();
                bossHenchman_TypedObject.ActionInterruptCooldown = new CalteRia.Game.Data.DifficultyFloat(ActionInterruptCooldown_Easy, ActionInterruptCooldown_Normal, ActionInterruptCooldown_Hard);
                // The three super special flags take one byte each, as BinaryReader.ReadBoolean
                // reads them.
                bossHenchman_TypedObject.CanDoSuperSpecialAttackAsGrudgeReaction = reader.ReadBoolean();
                bossHenchman_TypedObject.CanDoSuperSpecialAttackAsPostGrudgeReaction = reader.ReadBoolean();
                bossHenchman_TypedObject.CanPostGrudgeSpecialOverrideSuperSpecial = reader.ReadBoolean();
                bossHenchman_TypedObject.ChargeBackfireStunDuration = reader.ReadSingle();
                // Animation and sound ids are decoded by BinaryContentManager, so their width is
                // not fixed here; each must be read at the same point where Write saves it,
                // between the neighbouring floats.
                bossHenchman_TypedObject.ChargeImpactAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                bossHenchman_TypedObject.ChargeImpactSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                bossHenchman_TypedObject.ChargeMaxAngle = reader.ReadSingle();
                bossHenchman_TypedObject.ChargeRecoveryAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                bossHenchman_TypedObject.ChargeRecoveryLoopDuration = reader.ReadSingle();
                bossHenchman_TypedObject.FriendlyDamageInvulnerabilityDuration = reader.ReadSingle();
                bossHenchman_TypedObject.FriendlyDamageRoamTimeReduction = reader.ReadSingle();
                // Per-player-count values come as six entries; Read stores them at array positions
                // 0 to 5 while Write takes them through Get(1) to Get(6), so the round trip holds
                // only if Get(n) returns the entry built from position n-1.
                int[] GrudgeHitCountEnraged_Values = new int[6];
                for (int i = 0; i < 6; ++i) { GrudgeHitCountEnraged_Values[i] = reader.ReadInt32(); }
                // The six read values rebuild the MultiplayerInt through its array constructor, in
                // the order they were written.
                bossHenchman_TypedObject.GrudgeHitCountEnraged = new CalteRia.Game.Data.MultiplayerInt(GrudgeHitCountEnraged_Values);
                int[] GrudgeHitCountNormal_Values = new int[6];
                for (int i = 0; i < 6; ++i) { GrudgeHitCountNormal_Values[i] = reader.ReadInt32(); }
                bossHenchman_TypedObject.GrudgeHitCountNormal = new CalteRia.Game.Data.MultiplayerInt(GrudgeHitCountNormal_Values);
                bossHenchman_TypedObject.GrudgeReactionSuperSpecialMinPlayers = reader.ReadInt32();
                // Same six-entry layout as the hit counts, but each entry is a four-byte float.
                float[] GrudgeRememberDurationEnraged_Values = new float[6];
                for (int i = 0; i < 6; ++i) { GrudgeRememberDurationEnraged_Values[i] = reader.ReadSingle(); }
                bossHenchman_TypedObject.GrudgeRememberDurationEnraged = new CalteRia.Game.Data.MultiplayerFloat(GrudgeRememberDurationEnraged_Values);
                float[] GrudgeRememberDurationNormal_Values = new float[6];
                for (int i = 0; i < 6; ++i) { GrudgeRememberDurationNormal_Values[i] = reader.ReadSingle(); }
                bossHenchman_TypedObject.GrudgeRememberDurationNormal = new CalteRia.Game.Data.MultiplayerFloat(GrudgeRememberDurationNormal_Values);
                bossHenchman_TypedObject.HopDuration = reader.ReadSingle();
                bossHenchman_TypedObject.HopIntensity = reader.ReadSingle();
                bossHenchman_TypedObject.ProximityClearDelay = reader.ReadSingle();
                bossHenchman_TypedObject.ProximityReactionActivateDelay = reader.ReadSingle();
                // Rectangles are four ints in X, Y, Width, Height order; a zone 20 wide and 30
                // high at (-10, 0) is read as -10, 0, 20, 30.
                int ProximityReactionZone_X = reader.ReadInt32();
                int ProximityReactionZone_Y = reader.ReadInt32();
                int ProximityReactionZone_Width = reader.ReadInt32();
                int ProximityReactionZone_Height = reader.ReadInt32();
                bossHenchman_TypedObject.ProximityReactionZone = new Microsoft.Xna.Framework.Rectangle(ProximityReactionZone_X, ProximityReactionZone_Y, ProximityReactionZone_Width, ProximityReactionZone_Height);
                bossHenchman_TypedObject.ReactionCooldown = reader.ReadSingle();
                bossHenchman_TypedObject.RoamAttackCountBeforeSpecial = reader.ReadInt32();
                bossHenchman_TypedObject.RoamMaxDurationEnraged = reader.ReadSingle();
                bossHenchman_TypedObject.RoamMaxDurationNormal = reader.ReadSingle();
                // The pacing area uses the same four-int rectangle layout as the proximity zone.
                int RoamPacingArea_X = reader.ReadInt32();
                int RoamPacingArea_Y = reader.ReadInt32();
                int RoamPacingArea_Width = reader.ReadInt32();
                int RoamPacingArea_Height = reader.ReadInt32();
                bossHenchman_TypedObject.RoamPacingArea = new Microsoft.Xna.Framework.Rectangle(RoamPacingArea_X, RoamPacingArea_Y, RoamPacingArea_Width, RoamPacingArea_Height);
                bossHenchman_TypedObject.RoamRetargetPlayerDelay = reader.ReadSingle();
                bossHenchman_TypedObject.RoamRetargetPositionDelay = reader.ReadSingle();
                bossHenchman_TypedObject.RoamRetargetSlotDelay = reader.ReadSingle();
                // One-byte flag, read between the retarget delays and the second DifficultyFloat.
                bossHenchman_TypedObject.ShouldFacePlayerWhileRoaming = reader.ReadBoolean();
                // Second DifficultyFloat, again in Easy, Normal, Hard order.
                float SpecialActionRepeatCooldown_Easy = reader.ReadSingle();
                float SpecialActionRepeatCooldown_Normal = reader.ReadSingle();
                float SpecialActionRepeatCooldown_Hard = reader.ReadSingle();
                bossHenchman_TypedObject.SpecialActionRepeatCooldown = new CalteRia.Game.Data.DifficultyFloat(SpecialActionRepeatCooldown_Easy, SpecialActionRepeatCooldown_Normal, SpecialActionRepeatCooldown_Hard);
                // Repeat counts, random weights and requirements are four-byte ints, read in the
                // order Write emits them.
                bossHenchman_TypedObject.SpecialAttackRepeatCountEnraged = reader.ReadInt32();
                bossHenchman_TypedObject.SpecialAttackRepeatCountNormal = reader.ReadInt32();
                bossHenchman_TypedObject.SpecialBlastRandomWeight = reader.ReadInt32();
                bossHenchman_TypedObject.SpecialChargeRandomWeight = reader.ReadInt32();
                bossHenchman_TypedObject.SpecialMaxRandomDuplicates = reader.ReadInt32();
                bossHenchman_TypedObject.SuperSpecialAttackNormalRequirement = reader.ReadInt32();
                bossHenchman_TypedObject.SuperSpecialAttackRequirement = reader.ReadInt32();
                // The random requirement Range is stored as its Min float followed by its Max
                // float.
                float SuperSpecialAttackRequirementRandom_Min = reader.ReadSingle();
                float SuperSpecialAttackRequirementRandom_Max = reader.ReadSingle();
                bossHenchman_TypedObject.SuperSpecialAttackRequirementRandom = new CalteRia.Types.Range(SuperSpecialAttackRequirementRandom_Min, SuperSpecialAttackRequirementRandom_Max);
                // TauntAnim is decoded by BinaryContentManager, like the charge animations.
                bossHenchman_TypedObject.TauntAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                bossHenchman_TypedObject.TauntCooldown = reader.ReadSingle();
                bossHenchman_TypedObject.TauntRememberDuration = reader.ReadSingle();
                // Last Class field; a new field appended after it must also be appended at the end
                // of the Class block in Write, or every later value in the stream is read shifted.
                bossHenchman_TypedObject.TeamUpWaitForPartnerDuration = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Mirrors Read: base fields first, then the Instance and Class blocks under the same scope
        /// tests, since the reader depends on identical order and widths.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.BossHenchman bossHenchman_TypedObject = ((Paris.Game.Actor.BossHenchman)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Components are written X then Y so Read can rebuild each Vector2 from two
                // consecutive floats.
                writer.Write(bossHenchman_TypedObject.AttackPositionBottomLeft.X);
                writer.Write(bossHenchman_TypedObject.AttackPositionBottomLeft.Y);
                writer.Write(bossHenchman_TypedObject.AttackPositionBottomRight.X);
                writer.Write(bossHenchman_TypedObject.AttackPositionBottomRight.Y);
                writer.Write(bossHenchman_TypedObject.AttackPositionTopLeft.X);
                writer.Write(bossHenchman_TypedObject.AttackPositionTopLeft.Y);
                writer.Write(bossHenchman_TypedObject.AttackPositionTopRight.X);
                writer.Write(bossHenchman_TypedObject.AttackPositionTopRight.Y);
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Easy, Normal, Hard, the order Read passes to the DifficultyFloat constructor.
                writer.Write(bossHenchman_TypedObject.ActionInterruptCooldown.Easy);
                writer.Write(bossHenchman_TypedObject.ActionInterruptCooldown.Normal);
                writer.Write(bossHenchman_TypedObject.ActionInterruptCooldown.Hard);
                // Casts pick the BinaryWriter overload and so fix each field's width: one byte for
                // a bool, four for a float or an int, matching the Read call at the same position.
                writer.Write((bool)(bossHenchman_TypedObject.CanDoSuperSpecialAttackAsGrudgeReaction));
                writer.Write((bool)(bossHenchman_TypedObject.CanDoSuperSpecialAttackAsPostGrudgeReaction));
                writer.Write((bool)(bossHenchman_TypedObject.CanPostGrudgeSpecialOverrideSuperSpecial));
                writer.Write((float)(bossHenchman_TypedObject.ChargeBackfireStunDuration));
                // Saved by BinaryContentManager, paired with its Read call at the same place in
                // the Read method.
                CalteRia.BinaryContentManager.Singleton.Save(writer, bossHenchman_TypedObject.ChargeImpactAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, bossHenchman_TypedObject.ChargeImpactSound, null);
                writer.Write((float)(bossHenchman_TypedObject.ChargeMaxAngle));
                CalteRia.BinaryContentManager.Singleton.Save(writer, bossHenchman_TypedObject.ChargeRecoveryAnim, null);
                writer.Write((float)(bossHenchman_TypedObject.ChargeRecoveryLoopDuration));
                writer.Write((float)(bossHenchman_TypedObject.FriendlyDamageInvulnerabilityDuration));
                writer.Write((float)(bossHenchman_TypedObject.FriendlyDamageRoamTimeReduction));
                // Six entries per value, taken by Get(1) through Get(6); Read puts them into
                // positions 0 to 5 of a new array.
                for (int i = 1; i <= 6; ++i) { writer.Write(bossHenchman_TypedObject.GrudgeHitCountEnraged.Get(i)); }
                for (int i = 1; i <= 6; ++i) { writer.Write(bossHenchman_TypedObject.GrudgeHitCountNormal.Get(i)); }
                writer.Write((int)(bossHenchman_TypedObject.GrudgeReactionSuperSpecialMinPlayers));
                // Float counterparts of the hit count loops, again six entries each in the same
                // order as Read.
                for (int i = 1; i <= 6; ++i) { writer.Write(bossHenchman_TypedObject.GrudgeRememberDurationEnraged.Get(i)); }
                for (int i = 1; i <= 6; ++i) { writer.Write(bossHenchman_TypedObject.GrudgeRememberDurationNormal.Get(i)); }
                writer.Write((float)(bossHenchman_TypedObject.HopDuration));
                writer.Write((float)(bossHenchman_TypedObject.HopIntensity));
                writer.Write((float)(bossHenchman_TypedObject.ProximityClearDelay));
                writer.Write((float)(bossHenchman_TypedObject.ProximityReactionActivateDelay));
                // Rectangle written as X, Y, Width, Height, the order Read rebuilds it from.
                writer.Write(bossHenchman_TypedObject.ProximityReactionZone.X);
                writer.Write(bossHenchman_TypedObject.ProximityReactionZone.Y);
                writer.Write(bossHenchman_TypedObject.ProximityReactionZone.Width);
                writer.Write(bossHenchman_TypedObject.ProximityReactionZone.Height);
                writer.Write((float)(bossHenchman_TypedObject.ReactionCooldown));
                writer.Write((int)(bossHenchman_TypedObject.RoamAttackCountBeforeSpecial));
                writer.Write((float)(bossHenchman_TypedObject.RoamMaxDurationEnraged));
                writer.Write((float)(bossHenchman_TypedObject.RoamMaxDurationNormal));
                writer.Write(bossHenchman_TypedObject.RoamPacingArea.X);
                writer.Write(bossHenchman_TypedObject.RoamPacingArea.Y);
                writer.Write(bossHenchman_TypedObject.RoamPacingArea.Width);
                writer.Write(bossHenchman_TypedObject.RoamPacingArea.Height);
                writer.Write((float)(bossHenchman_TypedObject.RoamRetargetPlayerDelay));
                writer.Write((float)(bossHenchman_TypedObject.RoamRetargetPositionDelay));
                writer.Write((float)(bossHenchman_TypedObject.RoamRetargetSlotDelay));
                // Written as one byte, matching ReadBoolean in Read.
                writer.Write((bool)(bossHenchman_TypedObject.ShouldFacePlayerWhileRoaming));
                writer.Write(bossHenchman_TypedObject.SpecialActionRepeatCooldown.Easy);
                writer.Write(bossHenchman_TypedObject.SpecialActionRepeatCooldown.Normal);
                writer.Write(bossHenchman_TypedObject.SpecialActionRepeatCooldown.Hard);
                writer.Write((int)(bossHenchman_TypedObject.SpecialAttackRepeatCountEnraged));
                writer.Write((int)(bossHenchman_TypedObject.SpecialAttackRepeatCountNormal));
                writer.Write((int)(bossHenchman_TypedObject.SpecialBlastRandomWeight));
                writer.Write((int)(bossHenchman_TypedObject.SpecialChargeRandomWeight));
                writer.Write((int)(bossHenchman_TypedObject.SpecialMaxRandomDuplicates));
                writer.Write((int)(bossHenchman_TypedObject.SuperSpecialAttackNormalRequirement));
                writer.Write((int)(bossHenchman_TypedObject.SuperSpecialAttackRequirement));
                // Range written as Min then Max, matching Read.
                writer.Write(bossHenchman_TypedObject.SuperSpecialAttackRequirementRandom.Min);
                writer.Write(bossHenchman_TypedObject.SuperSpecialAttackRequirementRandom.Max);
                CalteRia.BinaryContentManager.Singleton.Save(writer, bossHenchman_TypedObject.TauntAnim, null);
                writer.Write((float)(bossHenchman_TypedObject.TauntCooldown));
                writer.Write((float)(bossHenchman_TypedObject.TauntRememberDuration));
                // Closes the Class block; the order of writes up to here is the order Read must
                // follow.
                writer.Write((float)(bossHenchman_TypedObject.TeamUpWaitForPartnerDuration));
            }
        }
        
        /// <summary>
        /// Adds this reader-writer's assembly-qualified name to the list the base returns.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.BossHenchman bossHenchman_TypedObject = ((Paris.Game.Actor.BossHenchman)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BossHenchmanReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
