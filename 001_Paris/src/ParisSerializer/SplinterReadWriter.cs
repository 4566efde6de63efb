/*
 * Reads and writes the Splinter-specific values of a Paris.Game.Actor.Splinter in a binary stream.
 * The base PlayerReadWriter handles the inherited Player values first. Read and Write each call
 * the base, then handle the two clone settings. Those settings are in the stream only when the
 * static SerializingScope is All or Instance at that moment, so writing and reading must run under
 * the same scope.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Splinter layout after the Player fields: the super flying kick's clones (Instance scope, as the class tags them).
    /// </summary>
    public class SplinterReadWriter : PlayerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Splinter";
        }
        
        public override int VERSION {
            get {
                return 219372908;
            }
        }
        
        /// <summary>
        /// Creating the Splinter here when obj is null means the base Read fills this object
        /// instead of making one of a base type.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Splinter();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Splinter splinter_TypedObject = ((Paris.Game.Actor.Splinter)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Read in the same order Write puts them: an Int32 count, then a Single delay, 8
                // bytes in all, with no tags between them.
                splinter_TypedObject.SuperFlyingKickCloneCount = reader.ReadInt32();
                splinter_TypedObject.SuperFlyingKickCloneDelay = reader.ReadSingle();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Splinter splinter_TypedObject = ((Paris.Game.Actor.Splinter)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((int)(splinter_TypedObject.SuperFlyingKickCloneCount));
                writer.Write((float)(splinter_TypedObject.SuperFlyingKickCloneDelay));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(SplinterReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
