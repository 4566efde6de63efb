/*
 * Lets a KaraiSuperFlyingKick travel through the stream in the exact Projectile format. This
 * handler adds no bytes of its own; what it decides is the type of object created on Read.
 * GetDependencies extends the base list with this handler's name.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Projectile subtype with no fields of its own: its stream is the Projectile layout, read back as a KaraiSuperFlyingKick.
    /// </summary>
    public class KaraiSuperFlyingKickReadWriter : ProjectileReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.KaraiSuperFlyingKick";
        }
        
        public override int VERSION {
            get {
                return -1427754614;
            }
        }
        
        /// <summary>
        /// The object is created before base.Read so that ProjectileReadWriter fills a
        /// KaraiSuperFlyingKick. A caller that passes its own object skips this step.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.KaraiSuperFlyingKick();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.KaraiSuperFlyingKick karaiSuperFlyingKick_TypedObject = ((Paris.Game.Actor.KaraiSuperFlyingKick)(obj));
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            // obj must be a KaraiSuperFlyingKick, or this cast throws InvalidCastException after
            // the base data is written.
            Paris.Game.Actor.KaraiSuperFlyingKick karaiSuperFlyingKick_TypedObject = ((Paris.Game.Actor.KaraiSuperFlyingKick)(obj));
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(KaraiSuperFlyingKickReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
