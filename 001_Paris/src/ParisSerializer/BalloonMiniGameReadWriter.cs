/*
 * Adds a single Instance-scope byte, the balloon index, to the layout BreakableReadWriter
 * produces, reading and writing it after the base fields. Class-scope passes read and write
 * nothing beyond the base.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Adds BalloonIndex, one byte under Instance scope, after the Breakable fields.
    /// </summary>
    public class BalloonMiniGameReadWriter : BreakableReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.BalloonMiniGame";
        }
        
        public override int VERSION {
            get {
                return 1257148891;
            }
        }
        
        /// <summary>
        /// A null obj is filled with a new BalloonMiniGame before the base read, so the base fields
        /// and the index land on the same object.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.BalloonMiniGame();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.BalloonMiniGame balloonMiniGame_TypedObject = ((Paris.Game.Actor.BalloonMiniGame)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // One byte on the wire, so only indices 0 to 255 survive a round trip.
                balloonMiniGame_TypedObject.BalloonIndex = reader.ReadByte();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.BalloonMiniGame balloonMiniGame_TypedObject = ((Paris.Game.Actor.BalloonMiniGame)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Written after the base fields and only under All or Instance scope, matching
                // where Read expects it.
                writer.Write((byte)(balloonMiniGame_TypedObject.BalloonIndex));
            }
        }
        
        /// <summary>
        /// Adds this reader-writer's assembly-qualified name after the base's entries.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.BalloonMiniGame balloonMiniGame_TypedObject = ((Paris.Game.Actor.BalloonMiniGame)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BalloonMiniGameReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
