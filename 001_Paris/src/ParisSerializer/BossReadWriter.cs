/*
 * Reads and writes the Boss part of a serialized actor as a flat binary record that follows the
 * Enemy part handled by the base class. Read and Write each run the base method first, then handle
 * two blocks gated by the static CalteRia.ParisObject.SerializingScope: the Instance block when
 * the scope is All or Instance, then the Class block when it is All or Class. The stream does not
 * record which blocks it holds, so reading must run under the same scope as writing.
 * GetDependencies adds this handler's type name to the base list.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Boss layout after the Enemy fields. Boss is abstract, so this handler creates no object;
    /// the derived handlers (Leatherhead, BossHenchman) create theirs before calling it.
    /// </summary>
    public class BossReadWriter : EnemyReadWriter {
        
        /// <summary>
        /// Returns the full name of the game type this handler serializes, as a plain string rather
        /// than a Type.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.Boss";
        }
        
        public override int VERSION {
            get {
                return 921798554;
            }
        }
        
        /// <summary>
        /// Expects obj to hold a Boss once base.Read returns. Any other object makes the cast throw
        /// InvalidCastException, and a null obj fails at the first property set inside either
        /// block.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // The base fields come first in the stream, so this call must run before any Boss
            // field is read.
            base.Read(reader, ref obj);
            Paris.Game.Actor.Boss boss_TypedObject = ((Paris.Game.Actor.Boss)(obj));
            // In this block and the Class block, fields appear in ordinal alphabetical order of
            // property name, matching Write field for field. A field added to one method must go
            // at the same position in the other, or every later value is misread.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // A Range is stored as two floats, Min then Max. For example, Min 2 and Max 5 take
                // eight bytes and come back as Range(2, 5).
                float InitialSummonCooldown_Min = reader.ReadSingle();
                float InitialSummonCooldown_Max = reader.ReadSingle();
                boss_TypedObject.InitialSummonCooldown = new CalteRia.Types.Range(InitialSummonCooldown_Min, InitialSummonCooldown_Max);
                // Strings never come back null, because Write stores a null string as the empty
                // string.
                boss_TypedObject.IntroCutsceneObjectName = reader.ReadString();
                boss_TypedObject.MaxHPGainPerAdditionalPlayer = reader.ReadInt32();
                boss_TypedObject.MaxHPGainRank2PerAdditionalPlayer = reader.ReadInt32();
                boss_TypedObject.MaxHPGainRank3PerAdditionalPlayer = reader.ReadInt32();
                boss_TypedObject.MidBoss = reader.ReadBoolean();
                boss_TypedObject.Music = reader.ReadString();
                boss_TypedObject.MusicIntro = reader.ReadString();
                boss_TypedObject.MusicLow = reader.ReadString();
                boss_TypedObject.MusicLowIntro = reader.ReadString();
                boss_TypedObject.OutroCutsceneObjectName = reader.ReadString();
                boss_TypedObject.PostCreditCutsceneObjectName = reader.ReadString();
                boss_TypedObject.SummonMaxCount = reader.ReadInt32();
                // The element count comes before the elements. A count of zero or below reads no
                // elements.
                int sequenceSize_Summons = reader.ReadInt32();
                for (int i = 0; i < sequenceSize_Summons; ++i) {
                    // Each element is five values: HPRatio, the two SpawnCooldown floats, a
                    // SpawnGroup read through BinaryContentManager, and SummonOnce. With a count
                    // of 2, the loop consumes two groups of three floats, one content ID and one
                    // bool.
                    Paris.Game.Actor.BossSummonInfo item = new Paris.Game.Actor.BossSummonInfo();
                    item.HPRatio = reader.ReadSingle();
                    float SpawnCooldown_Min = reader.ReadSingle();
                    float SpawnCooldown_Max = reader.ReadSingle();
                    item.SpawnCooldown = new CalteRia.Types.Range(SpawnCooldown_Min, SpawnCooldown_Max);
                    item.SpawnGroup = ((CalteRia.Scene.GroupID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                    item.SummonOnce = reader.ReadBoolean();
                    // Elements are appended to the Summons list the object already holds. Read
                    // neither creates nor clears that list.
                    boss_TypedObject.Summons.Add(item);
                }
            }
            // The Class block is read after the Instance block even when both are present, since
            // Write emits them in that order.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                boss_TypedObject.BossDeathBounceCount = reader.ReadInt32();
                boss_TypedObject.BossDeathBounceDecelX = reader.ReadSingle();
                // A Vector3 is stored as three floats in X, Y, Z order.
                float BossDeathBounceHorizontalReboundMultiplier_X = reader.ReadSingle();
                float BossDeathBounceHorizontalReboundMultiplier_Y = reader.ReadSingle();
                float BossDeathBounceHorizontalReboundMultiplier_Z = reader.ReadSingle();
                boss_TypedObject.BossDeathBounceHorizontalReboundMultiplier = new Microsoft.Xna.Framework.Vector3(BossDeathBounceHorizontalReboundMultiplier_X, BossDeathBounceHorizontalReboundMultiplier_Y, BossDeathBounceHorizontalReboundMultiplier_Z);
                boss_TypedObject.BossDeathBounceVerticalReboundExtraFactor = reader.ReadSingle();
                boss_TypedObject.BossDeathBounceVerticalReboundMinSpeedX = reader.ReadSingle();
                boss_TypedObject.BossDeathBounceVerticalReboundMultiplierX = reader.ReadSingle();
                boss_TypedObject.BossDeathBounceVerticalReboundZ = reader.ReadSingle();
                boss_TypedObject.BossDeathCameraBoundsOffsetHorizontal = reader.ReadInt32();
                boss_TypedObject.BossDeathFallImpulseX = reader.ReadSingle();
                boss_TypedObject.BossDeathFallImpulseZ = reader.ReadSingle();
                boss_TypedObject.BossDeathShakeAmplitude = reader.ReadSingle();
                boss_TypedObject.BossDeathShakeDuration = reader.ReadSingle();
                boss_TypedObject.BossDeathShakeFrequency = reader.ReadSingle();
                // Content IDs go through BinaryContentManager.Singleton.Read, which returns an
                // object that is cast to the expected ID type. Write stores the same field with
                // Singleton.Save, so the two calls must stay paired at the same position.
                boss_TypedObject.BossDeathStaggerStartSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                boss_TypedObject.EnragedHPRatio = reader.ReadSingle();
                boss_TypedObject.EnragedMovementSpeedFactor = reader.ReadSingle();
                // The HUD name arrives as the bare ID string that Write takes from the value
                // viewed as a CollectionID. It is rebuilt by passing that string to the LocID
                // constructor.
                boss_TypedObject.HUDName = new CalteRia.System.Localisation.LocID(reader.ReadString());
                boss_TypedObject.KOFallAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                boss_TypedObject.KOSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                boss_TypedObject.KOVOSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            // Write mirrors Read step for step: base fields, then the Instance block, then the
            // Class block, each under the same SerializingScope test.
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Boss boss_TypedObject = ((Paris.Game.Actor.Boss)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write(boss_TypedObject.InitialSummonCooldown.Min);
                writer.Write(boss_TypedObject.InitialSummonCooldown.Max);
                // BinaryWriter.Write(string) throws ArgumentNullException on null, hence the
                // empty-string substitution on every string property.
                writer.Write(boss_TypedObject.IntroCutsceneObjectName == null ? "" : boss_TypedObject.IntroCutsceneObjectName);
                // The casts select the Int32, Boolean and Single overloads, so each field takes
                // the width that the matching ReadInt32, ReadBoolean or ReadSingle call in Read
                // consumes.
                writer.Write((int)(boss_TypedObject.MaxHPGainPerAdditionalPlayer));
                writer.Write((int)(boss_TypedObject.MaxHPGainRank2PerAdditionalPlayer));
                writer.Write((int)(boss_TypedObject.MaxHPGainRank3PerAdditionalPlayer));
                writer.Write((bool)(boss_TypedObject.MidBoss));
                writer.Write(boss_TypedObject.Music == null ? "" : boss_TypedObject.Music);
                writer.Write(boss_TypedObject.MusicIntro == null ? "" : boss_TypedObject.MusicIntro);
                writer.Write(boss_TypedObject.MusicLow == null ? "" : boss_TypedObject.MusicLow);
                writer.Write(boss_TypedObject.MusicLowIntro == null ? "" : boss_TypedObject.MusicLowIntro);
                writer.Write(boss_TypedObject.OutroCutsceneObjectName == null ? "" : boss_TypedObject.OutroCutsceneObjectName);
                writer.Write(boss_TypedObject.PostCreditCutsceneObjectName == null ? "" : boss_TypedObject.PostCreditCutsceneObjectName);
                writer.Write((int)(boss_TypedObject.SummonMaxCount));
                // The count is written before the loop so Read knows how many five-value elements
                // follow.
                writer.Write(boss_TypedObject.Summons.Count);
                for (int i = 0; i < boss_TypedObject.Summons.Count; ++i) {
                    Paris.Game.Actor.BossSummonInfo item = boss_TypedObject.Summons[i];
                    writer.Write(item.HPRatio);
                    writer.Write(item.SpawnCooldown.Min);
                    writer.Write(item.SpawnCooldown.Max);
                    CalteRia.BinaryContentManager.Singleton.Save(writer, item.SpawnGroup, null);
                    writer.Write(item.SummonOnce);
                }
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((int)(boss_TypedObject.BossDeathBounceCount));
                writer.Write((float)(boss_TypedObject.BossDeathBounceDecelX));
                writer.Write(boss_TypedObject.BossDeathBounceHorizontalReboundMultiplier.X);
                writer.Write(boss_TypedObject.BossDeathBounceHorizontalReboundMultiplier.Y);
                writer.Write(boss_TypedObject.BossDeathBounceHorizontalReboundMultiplier.Z);
                writer.Write((float)(boss_TypedObject.BossDeathBounceVerticalReboundExtraFactor));
                writer.Write((float)(boss_TypedObject.BossDeathBounceVerticalReboundMinSpeedX));
                writer.Write((float)(boss_TypedObject.BossDeathBounceVerticalReboundMultiplierX));
                writer.Write((float)(boss_TypedObject.BossDeathBounceVerticalReboundZ));
                writer.Write((int)(boss_TypedObject.BossDeathCameraBoundsOffsetHorizontal));
                writer.Write((float)(boss_TypedObject.BossDeathFallImpulseX));
                writer.Write((float)(boss_TypedObject.BossDeathFallImpulseZ));
                writer.Write((float)(boss_TypedObject.BossDeathShakeAmplitude));
                writer.Write((float)(boss_TypedObject.BossDeathShakeDuration));
                writer.Write((float)(boss_TypedObject.BossDeathShakeFrequency));
                CalteRia.BinaryContentManager.Singleton.Save(writer, boss_TypedObject.BossDeathStaggerStartSound, null);
                writer.Write((float)(boss_TypedObject.EnragedHPRatio));
                writer.Write((float)(boss_TypedObject.EnragedMovementSpeedFactor));
                // HUDName is written as a plain length-prefixed string, not through
                // BinaryContentManager, to match the ReadString and LocID construction in Read.
                writer.Write((string)(((CalteRia.System.CollectionID)(boss_TypedObject.HUDName)).ID));
                CalteRia.BinaryContentManager.Singleton.Save(writer, boss_TypedObject.KOFallAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, boss_TypedObject.KOSound, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, boss_TypedObject.KOVOSound, null);
            }
        }
        
        /// <summary>
        /// Starts from the base list, so entries from the base handlers come before this handler's
        /// assembly-qualified name.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Boss boss_TypedObject = ((Paris.Game.Actor.Boss)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BossReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
