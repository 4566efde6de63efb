/*
 * Mouser is where the JumperGrabber chain gets a concrete object. Read creates a Mouser when given
 * null, then base.Read lets JumperGrabberReadWriter and EnemySpawnReadWriter fill the inherited
 * fields before this handler reads its own. Write follows the same order, so a Mouser stream runs
 * EnemySpawn fields, JumperGrabber fields, then this block. GetDependencies extends the base list
 * with this handler's name.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Adds the charge bite tuning, three floats under Class scope, after the JumperGrabber fields.
    /// MotherMouser appends its spawn settings after these.
    /// </summary>
    public class MouserReadWriter : JumperGrabberReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Mouser";
        }
        
        public override int VERSION {
            get {
                return -1845719592;
            }
        }
        
        /// <summary>
        /// JumperGrabberReadWriter.Read has no creation step of its own, so the Mouser must exist
        /// before base.Read runs.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Mouser();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Mouser mouser_TypedObject = ((Paris.Game.Actor.Mouser)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Three ReadSingle calls make a 12-byte block, in the order Write emits it. A
                // MotherMouser stream continues right after the twelfth byte.
                mouser_TypedObject.ChargeBiteJumpDistance = reader.ReadSingle();
                mouser_TypedObject.ChargeBiteJumpVerticalSpeed = reader.ReadSingle();
                mouser_TypedObject.ChargeMinimumDistance = reader.ReadSingle();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Mouser mouser_TypedObject = ((Paris.Game.Actor.Mouser)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // The float casts select the 4-byte overload, keeping each value the same size
                // that ReadSingle consumes.
                writer.Write((float)(mouser_TypedObject.ChargeBiteJumpDistance));
                writer.Write((float)(mouser_TypedObject.ChargeBiteJumpVerticalSpeed));
                writer.Write((float)(mouser_TypedObject.ChargeMinimumDistance));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            // The cast throws InvalidCastException for a non-Mouser before the base list is built.
            Paris.Game.Actor.Mouser mouser_TypedObject = ((Paris.Game.Actor.Mouser)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(MouserReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
