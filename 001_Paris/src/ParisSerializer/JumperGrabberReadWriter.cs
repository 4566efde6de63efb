/*
 * Reads and writes the JumperGrabber jump and bite block of a binary stream. Read and Write each
 * call the EnemySpawn handler first and then handle their own fields, so the inherited fields sit
 * ahead of this block in the stream. The block is present only while the static SerializingScope
 * is All or Class, and both directions test it the same way. GetDependencies adds this handler's
 * assembly-qualified name to the base list.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// JumperGrabber layout after the EnemySpawn fields: the jump and bite tuning (Class). JumperGrabber
    /// is abstract, so the derived handlers (Mouser) create the object.
    /// </summary>
    public class JumperGrabberReadWriter : EnemySpawnReadWriter {
        
        /// <summary>
        /// The game class is named by a string, so renaming that class still compiles; this text
        /// has to be kept in step by hand.
        /// </summary>
        public override string LinkedClass() {
            return "Paris.Game.Actor.JumperGrabber";
        }
        
        public override int VERSION {
            get {
                return 2088812051;
            }
        }
        
        /// <summary>
        /// obj must already be non-null, for example created by MouserReadWriter.Read. With null,
        /// the cast gives null and the first property assignment below throws
        /// NullReferenceException.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.JumperGrabber jumperGrabber_TypedObject = ((Paris.Game.Actor.JumperGrabber)(obj));
            // Scope is read from static state at both ends. If it differs between writing and
            // reading, this block is either skipped or consumed when it should not be, and every
            // later field is read from the wrong bytes.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                jumperGrabber_TypedObject.AttackBiteDistance = reader.ReadSingle();
                // A Range is stored as Min then Max, and it is rebuilt from the two floats in that
                // same order.
                float AttackDistance_Min = reader.ReadSingle();
                float AttackDistance_Max = reader.ReadSingle();
                jumperGrabber_TypedObject.AttackDistance = new CalteRia.Types.Range(AttackDistance_Min, AttackDistance_Max);
                jumperGrabber_TypedObject.BiteGrabDamageDelay = reader.ReadSingle();
                jumperGrabber_TypedObject.BiteGrabDamageRepetitions = reader.ReadInt32();
                // The animation ID uses the content manager's own encoding, so its length is not
                // fixed here. The other six values take 4 bytes each, 28 bytes for the rest of the
                // block.
                jumperGrabber_TypedObject.GrabRecoveryAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                jumperGrabber_TypedObject.JumpDelay = reader.ReadSingle();
                jumperGrabber_TypedObject.JumpPeakRequiredSpeed = reader.ReadSingle();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.JumperGrabber jumperGrabber_TypedObject = ((Paris.Game.Actor.JumperGrabber)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // The casts pick the float and int overloads of BinaryWriter.Write, so each value
                // takes 4 bytes and matches ReadSingle or ReadInt32 in Read. The order must mirror
                // Read field for field.
                writer.Write((float)(jumperGrabber_TypedObject.AttackBiteDistance));
                writer.Write(jumperGrabber_TypedObject.AttackDistance.Min);
                writer.Write(jumperGrabber_TypedObject.AttackDistance.Max);
                writer.Write((float)(jumperGrabber_TypedObject.BiteGrabDamageDelay));
                writer.Write((int)(jumperGrabber_TypedObject.BiteGrabDamageRepetitions));
                CalteRia.BinaryContentManager.Singleton.Save(writer, jumperGrabber_TypedObject.GrabRecoveryAnim, null);
                writer.Write((float)(jumperGrabber_TypedObject.JumpDelay));
                writer.Write((float)(jumperGrabber_TypedObject.JumpPeakRequiredSpeed));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            // The cast throws InvalidCastException when obj is not a JumperGrabber, before the
            // base list is built.
            Paris.Game.Actor.JumperGrabber jumperGrabber_TypedObject = ((Paris.Game.Actor.JumperGrabber)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(JumperGrabberReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
