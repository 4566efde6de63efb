/*
 * Round-trips a KaraiSpecialAttackProjectile using only the Projectile layout. Read creates the
 * object if none is passed and lets ProjectileReadWriter fill it. Write and GetDependencies defer
 * to the base, and GetDependencies also adds this handler's name. No scope test is needed because
 * nothing of its own is read or written.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Projectile subtype with no fields of its own: its stream is the Projectile layout, read back as a KaraiSpecialAttackProjectile.
    /// </summary>
    public class KaraiSpecialAttackProjectileReadWriter : ProjectileReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.KaraiSpecialAttackProjectile";
        }
        
        public override int VERSION {
            get {
                return 1921866186;
            }
        }
        
        /// <summary>
        /// Creating the object here means the base handler gets a KaraiSpecialAttackProjectile to
        /// fill. Without it, the base receives null.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.KaraiSpecialAttackProjectile();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.KaraiSpecialAttackProjectile karaiSpecialAttackProjectile_TypedObject = ((Paris.Game.Actor.KaraiSpecialAttackProjectile)(obj));
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            // The cast throws InvalidCastException for another Projectile type, but only after
            // base.Write has output its fields.
            Paris.Game.Actor.KaraiSpecialAttackProjectile karaiSpecialAttackProjectile_TypedObject = ((Paris.Game.Actor.KaraiSpecialAttackProjectile)(obj));
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(KaraiSpecialAttackProjectileReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
