/*
 * Serializes a Paris.Game.Actor.SplinterSuperFlyingKick: the base ProjectileReadWriter handles the
 * inherited values first, then this writer adds MaxDistance as one Single. That value is in the
 * stream only when the static SerializingScope is All or Class, not Instance as for Splinter's own
 * values. A stream written under Instance scope therefore carries no MaxDistance and must be read
 * back under that same scope.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// SplinterSuperFlyingKick layout after the Projectile fields: the clone's travel distance (Class).
    /// </summary>
    public class SplinterSuperFlyingKickReadWriter : ProjectileReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.SplinterSuperFlyingKick";
        }
        
        public override int VERSION {
            get {
                return 1755497339;
            }
        }
        
        /// <summary>
        /// A null obj is replaced by a new SplinterSuperFlyingKick before the base Read runs, so
        /// the inherited values land on this type.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.SplinterSuperFlyingKick();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.SplinterSuperFlyingKick splinterSuperFlyingKick_TypedObject = ((Paris.Game.Actor.SplinterSuperFlyingKick)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                splinterSuperFlyingKick_TypedObject.MaxDistance = reader.ReadSingle();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.SplinterSuperFlyingKick splinterSuperFlyingKick_TypedObject = ((Paris.Game.Actor.SplinterSuperFlyingKick)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Four bytes, which Read takes back with ReadSingle at the same spot after the
                // base values.
                writer.Write((float)(splinterSuperFlyingKick_TypedObject.MaxDistance));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(SplinterSuperFlyingKickReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
