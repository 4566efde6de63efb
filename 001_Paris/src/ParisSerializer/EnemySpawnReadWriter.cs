/*
 * Reads and writes the EnemySpawn part of an actor's binary stream, after the base handler has
 * read or written its own fields. Read and Write both test the static
 * ParisObject.SerializingScope. All handles the per-placement block and then the tuning block,
 * Instance handles only the first, and Class handles only the second. Read must run under the same
 * scope as the Write that produced the stream and must take the fields in exactly Write's order,
 * because nothing in the stream marks where a field or block begins. GetDependencies extends the
 * base list with this handler and the enum types stored as numbers.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// EnemySpawn layout after the Enemy fields: spawn settings (Instance), then combat tuning (Class).
    /// EnemySpawn is abstract, so the derived handlers create the object.
    /// </summary>
    public class EnemySpawnReadWriter : EnemyReadWriter {
        
        /// <summary>
        /// Returns the fully qualified name of the game class whose fields this handler covers, as
        /// a string rather than a Type.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.EnemySpawn";
        }
        
        /// <summary>
        /// A fixed number for this handler that differs from the values returned by the Hazard and
        /// group-wander handlers; Read and Write below must change together whenever the layout
        /// does.
        /// </summary>
        public override int VERSION {
            get {
                return -1607819519;
            }
        }
        
        /// <summary>
        /// The base runs first so the Enemy fields are consumed before these. Nothing here creates
        /// an object, so obj must already hold one by the time the cast below runs.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.EnemySpawn enemySpawn_TypedObject = ((Paris.Game.Actor.EnemySpawn)(obj));
            // Per-placement block. Under Class scope it is skipped without consuming any bytes, so
            // the tuning block below starts at the same position where Write began it.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // ReadString reads a length-prefixed string. A null path was written as an empty
                // string, so it comes back as "" rather than null.
                enemySpawn_TypedObject.AnimatedSpawnCoordinatorPath = reader.ReadString();
                enemySpawn_TypedObject.CanBeGrabbedWhenSpawning = reader.ReadBoolean();
                // The Rectangle is stored as four Int32 values in X, Y, Width, Height order, 16
                // bytes in all, and is built only after all four are read. For example, a zone of
                // (10, 20, 300, 40) is written and read back as 10, 20, 300, 40.
                int GroundPoundZone_X = reader.ReadInt32();
                int GroundPoundZone_Y = reader.ReadInt32();
                int GroundPoundZone_Width = reader.ReadInt32();
                int GroundPoundZone_Height = reader.ReadInt32();
                enemySpawn_TypedObject.GroundPoundZone = new Microsoft.Xna.Framework.Rectangle(GroundPoundZone_X, GroundPoundZone_Y, GroundPoundZone_Width, GroundPoundZone_Height);
                enemySpawn_TypedObject.JumpToPositionAngleHorizontal = reader.ReadSingle();
                enemySpawn_TypedObject.JumpToPositionAngleVertical = reader.ReadSingle();
                enemySpawn_TypedObject.JumpToPositionSpeed = reader.ReadSingle();
                // Animation IDs and the render priority are decoded by BinaryContentManager, which
                // decides how many bytes they take. The cast assumes the returned object has the
                // type that Write saved at this position.
                enemySpawn_TypedObject.PostWalkInDownwardsAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.RunInAnimOverride = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.RunInDistanceInstance = reader.ReadSingle();
                enemySpawn_TypedObject.RunInOffscreenDistance = reader.ReadSingle();
                enemySpawn_TypedObject.RunInUseWalkSpeed = reader.ReadBoolean();
                enemySpawn_TypedObject.RunInWaitAnimOverride = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.RunInWaitTime = reader.ReadSingle();
                enemySpawn_TypedObject.SpawnAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.SpawnInstanceRenderPriority = ((CalteRia.Data.RenderPriorityID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // Enum values are stored as Int32 and cast back without any check, so a number
                // with no declared member comes back as that raw value.
                enemySpawn_TypedObject.Strategy = ((Paris.Game.Actor.EnemySpawn.SpawnStrategy)(reader.ReadInt32()));
                enemySpawn_TypedObject.Trigger = ((Paris.Game.Actor.EnemySpawn.SpawnTrigger)(reader.ReadInt32()));
                enemySpawn_TypedObject.WaitAndWalkInDownwardsDistance = reader.ReadSingle();
            }
            // Tuning block. Under Instance scope it is skipped on both sides. A stream written
            // under Instance but read under All would misread whatever follows it as
            // AppearAnimation and every later field.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                enemySpawn_TypedObject.AppearAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // A Range is stored as its Min and then its Max float. For example, Range(0.5,
                // 1.5) becomes the bytes of 0.5 followed by 1.5 and is rebuilt in that order.
                float AttackCooldownMinAfterBuzz_Min = reader.ReadSingle();
                float AttackCooldownMinAfterBuzz_Max = reader.ReadSingle();
                enemySpawn_TypedObject.AttackCooldownMinAfterBuzz = new CalteRia.Types.Range(AttackCooldownMinAfterBuzz_Min, AttackCooldownMinAfterBuzz_Max);
                enemySpawn_TypedObject.BlockEndAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // A DifficultyFloat is stored as three floats, Easy, Normal and Hard, 12 bytes in
                // all. Values (2, 1.5, 1) land back in the same slots only because this order
                // matches Write.
                float BlockingWaitToFaceDuration_Easy = reader.ReadSingle();
                float BlockingWaitToFaceDuration_Normal = reader.ReadSingle();
                float BlockingWaitToFaceDuration_Hard = reader.ReadSingle();
                enemySpawn_TypedObject.BlockingWaitToFaceDuration = new CalteRia.Game.Data.DifficultyFloat(BlockingWaitToFaceDuration_Easy, BlockingWaitToFaceDuration_Normal, BlockingWaitToFaceDuration_Hard);
                enemySpawn_TypedObject.BlockLoopAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.BlockStartAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.CanAcquireGrabSlot = reader.ReadBoolean();
                enemySpawn_TypedObject.CounterAttackChance = reader.ReadSingle();
                enemySpawn_TypedObject.DeathAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                float DistanceCheckTime_Min = reader.ReadSingle();
                float DistanceCheckTime_Max = reader.ReadSingle();
                enemySpawn_TypedObject.DistanceCheckTime = new CalteRia.Types.Range(DistanceCheckTime_Min, DistanceCheckTime_Max);
                enemySpawn_TypedObject.GrabAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.GrabDuration = reader.ReadSingle();
                enemySpawn_TypedObject.GrabOverlayAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The Vector3 overlay offset is three floats in X, Y, Z order, each read into a
                // local before the vector is built.
                float GrabOverlayOffset_X = reader.ReadSingle();
                float GrabOverlayOffset_Y = reader.ReadSingle();
                float GrabOverlayOffset_Z = reader.ReadSingle();
                enemySpawn_TypedObject.GrabOverlayOffset = new Microsoft.Xna.Framework.Vector3(GrabOverlayOffset_X, GrabOverlayOffset_Y, GrabOverlayOffset_Z);
                enemySpawn_TypedObject.GroundPoundAcceleration = reader.ReadSingle();
                enemySpawn_TypedObject.GroundPoundInitialHeight = reader.ReadSingle();
                enemySpawn_TypedObject.GroundPoundInitialSpeed = reader.ReadSingle();
                enemySpawn_TypedObject.GroundPoundMaxSpeed = reader.ReadSingle();
                enemySpawn_TypedObject.JumpKickChance = reader.ReadSingle();
                // Impulse values are read through BinaryContentManager like the animation IDs, so
                // their encoding and size come from that manager, not from this class.
                enemySpawn_TypedObject.JumpKickHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.JumpKickVerticalSpeed = reader.ReadSingle();
                enemySpawn_TypedObject.JumpThroughJumpAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.JumpThroughLandAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.MaxConsecutiveAttacks = reader.ReadInt32();
                float OpportunityAttackChance_Easy = reader.ReadSingle();
                float OpportunityAttackChance_Normal = reader.ReadSingle();
                float OpportunityAttackChance_Hard = reader.ReadSingle();
                enemySpawn_TypedObject.OpportunityAttackChance = new CalteRia.Game.Data.DifficultyFloat(OpportunityAttackChance_Easy, OpportunityAttackChance_Normal, OpportunityAttackChance_Hard);
                enemySpawn_TypedObject.RetreatHorizontalImpulse = ((CalteRia.Game.Data.Impulse)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                enemySpawn_TypedObject.RetreatVerticalSpeed = reader.ReadSingle();
                enemySpawn_TypedObject.RunInDistance = reader.ReadSingle();
                enemySpawn_TypedObject.RunInJumpKickDistance = reader.ReadSingle();
                // SpecificBehavior, like Strategy and Trigger, is an Int32 cast straight to its
                // enum.
                enemySpawn_TypedObject.SpecificBehavior = ((Paris.Game.Actor.EnemySpawn.SpecificBehaviorType)(reader.ReadInt32()));
                enemySpawn_TypedObject.WeightAttack = reader.ReadInt32();
                enemySpawn_TypedObject.WeightGrab = reader.ReadInt32();
            }
        }
        
        /// <summary>
        /// Mirrors Read: base fields first, then the same two scope tests in the same order and the
        /// same field sequence. writeType is only passed to the base; the fields written here are
        /// the same whatever its value.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.EnemySpawn enemySpawn_TypedObject = ((Paris.Game.Actor.EnemySpawn)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // BinaryWriter.Write(string) throws on null, so a null path is written as an empty
                // string, and Read cannot tell the two apart.
                writer.Write(enemySpawn_TypedObject.AnimatedSpawnCoordinatorPath == null ? "" : enemySpawn_TypedObject.AnimatedSpawnCoordinatorPath);
                writer.Write((bool)(enemySpawn_TypedObject.CanBeGrabbedWhenSpawning));
                // The Rectangle goes out as four Int32 values, matching the four ReadInt32 calls
                // in Read.
                writer.Write(enemySpawn_TypedObject.GroundPoundZone.X);
                writer.Write(enemySpawn_TypedObject.GroundPoundZone.Y);
                writer.Write(enemySpawn_TypedObject.GroundPoundZone.Width);
                writer.Write(enemySpawn_TypedObject.GroundPoundZone.Height);
                writer.Write((float)(enemySpawn_TypedObject.JumpToPositionAngleHorizontal));
                writer.Write((float)(enemySpawn_TypedObject.JumpToPositionAngleVertical));
                writer.Write((float)(enemySpawn_TypedObject.JumpToPositionSpeed));
                // Content references go through BinaryContentManager.Save with a null third
                // argument. The matching Singleton.Read in Read must sit at the same position in
                // the sequence.
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.PostWalkInDownwardsAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.RunInAnimOverride, null);
                writer.Write((float)(enemySpawn_TypedObject.RunInDistanceInstance));
                writer.Write((float)(enemySpawn_TypedObject.RunInOffscreenDistance));
                writer.Write((bool)(enemySpawn_TypedObject.RunInUseWalkSpeed));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.RunInWaitAnimOverride, null);
                writer.Write((float)(enemySpawn_TypedObject.RunInWaitTime));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.SpawnAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.SpawnInstanceRenderPriority, null);
                // Strategy and Trigger are written as their Int32 values, which Read casts back to
                // the enums.
                writer.Write((int)(enemySpawn_TypedObject.Strategy));
                writer.Write((int)(enemySpawn_TypedObject.Trigger));
                writer.Write((float)(enemySpawn_TypedObject.WaitAndWalkInDownwardsDistance));
            }
            // Same scope test as Read's second block. Changing either condition on only one side
            // shifts every later field in the stream.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.AppearAnimation, null);
                // A Range is written Min then Max, a DifficultyFloat Easy, Normal, Hard, and a
                // Vector3 X, Y, Z, each as plain floats with no marker between them.
                writer.Write(enemySpawn_TypedObject.AttackCooldownMinAfterBuzz.Min);
                writer.Write(enemySpawn_TypedObject.AttackCooldownMinAfterBuzz.Max);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.BlockEndAnim, null);
                writer.Write(enemySpawn_TypedObject.BlockingWaitToFaceDuration.Easy);
                writer.Write(enemySpawn_TypedObject.BlockingWaitToFaceDuration.Normal);
                writer.Write(enemySpawn_TypedObject.BlockingWaitToFaceDuration.Hard);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.BlockLoopAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.BlockStartAnim, null);
                writer.Write((bool)(enemySpawn_TypedObject.CanAcquireGrabSlot));
                writer.Write((float)(enemySpawn_TypedObject.CounterAttackChance));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.DeathAnim, null);
                writer.Write(enemySpawn_TypedObject.DistanceCheckTime.Min);
                writer.Write(enemySpawn_TypedObject.DistanceCheckTime.Max);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.GrabAnim, null);
                writer.Write((float)(enemySpawn_TypedObject.GrabDuration));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.GrabOverlayAnim, null);
                writer.Write(enemySpawn_TypedObject.GrabOverlayOffset.X);
                writer.Write(enemySpawn_TypedObject.GrabOverlayOffset.Y);
                writer.Write(enemySpawn_TypedObject.GrabOverlayOffset.Z);
                writer.Write((float)(enemySpawn_TypedObject.GroundPoundAcceleration));
                writer.Write((float)(enemySpawn_TypedObject.GroundPoundInitialHeight));
                writer.Write((float)(enemySpawn_TypedObject.GroundPoundInitialSpeed));
                writer.Write((float)(enemySpawn_TypedObject.GroundPoundMaxSpeed));
                writer.Write((float)(enemySpawn_TypedObject.JumpKickChance));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.JumpKickHorizontalImpulse, null);
                writer.Write((float)(enemySpawn_TypedObject.JumpKickVerticalSpeed));
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.JumpThroughJumpAnimation, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.JumpThroughLandAnimation, null);
                // MaxConsecutiveAttacks, WeightAttack and WeightGrab are written as Int32 values,
                // matching the ReadInt32 calls in Read.
                writer.Write((int)(enemySpawn_TypedObject.MaxConsecutiveAttacks));
                writer.Write(enemySpawn_TypedObject.OpportunityAttackChance.Easy);
                writer.Write(enemySpawn_TypedObject.OpportunityAttackChance.Normal);
                writer.Write(enemySpawn_TypedObject.OpportunityAttackChance.Hard);
                CalteRia.BinaryContentManager.Singleton.Save(writer, enemySpawn_TypedObject.RetreatHorizontalImpulse, null);
                writer.Write((float)(enemySpawn_TypedObject.RetreatVerticalSpeed));
                writer.Write((float)(enemySpawn_TypedObject.RunInDistance));
                writer.Write((float)(enemySpawn_TypedObject.RunInJumpKickDistance));
                writer.Write((int)(enemySpawn_TypedObject.SpecificBehavior));
                writer.Write((int)(enemySpawn_TypedObject.WeightAttack));
                writer.Write((int)(enemySpawn_TypedObject.WeightGrab));
            }
        }
        
        /// <summary>
        /// Takes the base handler's list and appends this handler's assembly-qualified name and
        /// then the three enum types after whatever the base returned. The cast throws
        /// InvalidCastException before the base is called if obj is not an EnemySpawn.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.EnemySpawn enemySpawn_TypedObject = ((Paris.Game.Actor.EnemySpawn)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(EnemySpawnReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Actor.EnemySpawn.SpawnStrategy).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Actor.EnemySpawn.SpawnTrigger).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Actor.EnemySpawn.SpecificBehaviorType).AssemblyQualifiedName);
            return result;
        }
    }
}
