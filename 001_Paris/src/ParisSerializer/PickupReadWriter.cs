/*
 * Serializes Pickup's collection and display settings after the Actor2d fields. Unlike the actor
 * handlers beside it, this handler guards its block with Instance rather than Class scope. A
 * Class-only pass therefore writes none of these fields, while an Instance or All pass writes all
 * of them. Read creates a Pickup only when none is supplied, and Write keeps the same field order.
 * GetDependencies adds both this handler and the PickupVO enum type.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Pickup layout after the Actor2d fields, all Instance scope. CameoPickup appends its own fields.
    /// </summary>
    public class PickupReadWriter : Actor2dReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Pickup";
        }
        
        public override int VERSION {
            get {
                return 240317035;
            }
        }
        
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // A derived handler such as CameoPickup can pass its own object in; this branch runs
            // only when Read receives null.
            if (obj == null) {
                obj = new Paris.Game.Actor.Pickup();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Pickup pickup_TypedObject = ((Paris.Game.Actor.Pickup)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // The block holds two bools (2 bytes), a Range (8), a Rectangle (16), FlashPalette
                // (4), KillOnPickup (1), PickupVO (4) and UseGravity (1). That makes 36 bytes plus
                // the sound entry.
                pickup_TypedObject.CanFlashDuringCollect = reader.ReadBoolean();
                pickup_TypedObject.CanFlashDuringIdle = reader.ReadBoolean();
                float ClassPickupDepth_Min = reader.ReadSingle();
                float ClassPickupDepth_Max = reader.ReadSingle();
                pickup_TypedObject.ClassPickupDepth = new CalteRia.Types.Range(ClassPickupDepth_Min, ClassPickupDepth_Max);
                // The Rectangle is four Int32 values in constructor order. A zone of 10, 20, 30,
                // 40 is stored as X=10, Y=20, Width=30, Height=40.
                int ClassPickupZone_X = reader.ReadInt32();
                int ClassPickupZone_Y = reader.ReadInt32();
                int ClassPickupZone_Width = reader.ReadInt32();
                int ClassPickupZone_Height = reader.ReadInt32();
                pickup_TypedObject.ClassPickupZone = new Microsoft.Xna.Framework.Rectangle(ClassPickupZone_X, ClassPickupZone_Y, ClassPickupZone_Width, ClassPickupZone_Height);
                pickup_TypedObject.FlashPalette = reader.ReadInt32();
                pickup_TypedObject.KillOnPickup = reader.ReadBoolean();
                pickup_TypedObject.PickupSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // Casting an int to an enum accepts any value, including ones with no named
                // member, so whatever integer was written comes back unchanged.
                pickup_TypedObject.PickupVO = ((Paris.Game.Data.CharacterInfo.PickupVO)(reader.ReadInt32()));
                pickup_TypedObject.UseGravity = reader.ReadBoolean();
            }
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Pickup pickup_TypedObject = ((Paris.Game.Actor.Pickup)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((bool)(pickup_TypedObject.CanFlashDuringCollect));
                writer.Write((bool)(pickup_TypedObject.CanFlashDuringIdle));
                writer.Write(pickup_TypedObject.ClassPickupDepth.Min);
                writer.Write(pickup_TypedObject.ClassPickupDepth.Max);
                writer.Write(pickup_TypedObject.ClassPickupZone.X);
                writer.Write(pickup_TypedObject.ClassPickupZone.Y);
                writer.Write(pickup_TypedObject.ClassPickupZone.Width);
                writer.Write(pickup_TypedObject.ClassPickupZone.Height);
                writer.Write((int)(pickup_TypedObject.FlashPalette));
                writer.Write((bool)(pickup_TypedObject.KillOnPickup));
                CalteRia.BinaryContentManager.Singleton.Save(writer, pickup_TypedObject.PickupSound, null);
                // The enum is stored as its underlying int. Renumbering PickupVO members would
                // change what existing streams decode to.
                writer.Write((int)(pickup_TypedObject.PickupVO));
                writer.Write((bool)(pickup_TypedObject.UseGravity));
            }
        }
        
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            // The cast throws InvalidCastException for a non-Pickup before the base list is built.
            // The entries added here come after those of Actor2dReadWriter.
            Paris.Game.Actor.Pickup pickup_TypedObject = ((Paris.Game.Actor.Pickup)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(PickupReadWriter).AssemblyQualifiedName);
            // The enums are listed because their values are stored as plain Int32.
            result.Add(typeof(Paris.Game.Data.CharacterInfo.PickupVO).AssemblyQualifiedName);
            return result;
        }
    }
}
