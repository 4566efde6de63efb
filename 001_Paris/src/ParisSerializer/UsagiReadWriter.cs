/*
 * Serializes a Paris.Game.Actor.Usagi after the values DonatelloReadWriter handles, so a Usagi
 * stream holds the whole Donatello layout first. Its own six Singles, one pair of which is a
 * Vector2, are present only while the static SerializingScope is All or Instance. Read takes them
 * in exactly Write's order: bash horizontal speed, bash vertical speed, impact freeze, reach X,
 * reach Y, initial vertical speed. Any reordering on one side shifts every later value on the
 * other.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Usagi layout after the Donatello fields: super dive kick and shoulder bash tuning (Instance scope, as the class tags them).
    /// </summary>
    public class UsagiReadWriter : DonatelloReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Usagi";
        }
        
        public override int VERSION {
            get {
                return -1425169909;
            }
        }
        
        /// <summary>
        /// A null obj becomes a new Usagi before base.Read, so the Donatello values are read into
        /// the Usagi itself.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Usagi();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Usagi usagi_TypedObject = ((Paris.Game.Actor.Usagi)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                usagi_TypedObject.ShoulderBashJumpHorizontalSpeed = reader.ReadSingle();
                usagi_TypedObject.ShoulderBashJumpVerticalSpeed = reader.ReadSingle();
                usagi_TypedObject.SuperDiveKickGroundImpactFreeze = reader.ReadSingle();
                // The Vector2 was written as X then Y; both are read into locals and a new Vector2
                // is built, e.g. stored 3.5 and -2 give (3.5, -2).
                float SuperDiveKickGroundImpactReach_X = reader.ReadSingle();
                float SuperDiveKickGroundImpactReach_Y = reader.ReadSingle();
                usagi_TypedObject.SuperDiveKickGroundImpactReach = new Microsoft.Xna.Framework.Vector2(SuperDiveKickGroundImpactReach_X, SuperDiveKickGroundImpactReach_Y);
                usagi_TypedObject.SuperDiveKickInitialVerticalSpeed = reader.ReadSingle();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Usagi usagi_TypedObject = ((Paris.Game.Actor.Usagi)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((float)(usagi_TypedObject.ShoulderBashJumpHorizontalSpeed));
                writer.Write((float)(usagi_TypedObject.ShoulderBashJumpVerticalSpeed));
                writer.Write((float)(usagi_TypedObject.SuperDiveKickGroundImpactFreeze));
                // The Vector2 components go out separately, X before Y, 8 bytes together, matching
                // the two ReadSingle calls in Read.
                writer.Write(usagi_TypedObject.SuperDiveKickGroundImpactReach.X);
                writer.Write(usagi_TypedObject.SuperDiveKickGroundImpactReach.Y);
                writer.Write((float)(usagi_TypedObject.SuperDiveKickInitialVerticalSpeed));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(UsagiReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
