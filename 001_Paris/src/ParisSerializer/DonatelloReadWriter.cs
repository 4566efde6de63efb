/*
 * Adds Donatello's own Class-scope tuning values after everything PlayerReadWriter stores. Unlike
 * its abstract ancestors, this handler creates the object itself when given null, so it can be the
 * entry point for reading a whole Donatello record. The block holds six floats and one Int32, 28
 * bytes in all.
 */
namespace ParisSerializer {
    
    
    /// <summary>
    /// Donatello layout after the Player fields: the super flying kick's float and hit tuning (Class). Usagi appends its own fields after these.
    /// </summary>
    public class DonatelloReadWriter : PlayerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Donatello";
        }
        
        public override int VERSION {
            get {
                return -1005221480;
            }
        }
        
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            // The object is created before base.Read because the ancestor handlers, such as
            // CharacterReadWriter, cast obj and assign to it immediately. A null reaching them
            // would throw at their first property assignment.
            if (obj == null) {
                obj = new Paris.Game.Actor.Donatello();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Donatello donatello_TypedObject = ((Paris.Game.Actor.Donatello)(obj));
            // There is no Instance block at this level, so scope Instance adds nothing here. Only
            // All or Class read the 28 bytes.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // The hit count is the only Int32 in the block, third in the stream after the
                // float time. Write keeps the same position.
                donatello_TypedObject.SuperFlyingKickEnemyFloatTime = reader.ReadSingle();
                donatello_TypedObject.SuperFlyingKickEnemyHitCount = reader.ReadInt32();
                donatello_TypedObject.SuperFlyingKickEnemyHitDelay = reader.ReadSingle();
                donatello_TypedObject.SuperFlyingKickEnemyShakeAmplitude = reader.ReadSingle();
                donatello_TypedObject.SuperFlyingKickEnemyShakeFrequency = reader.ReadSingle();
                donatello_TypedObject.SuperFlyingKickEnemyVerticalOffset = reader.ReadSingle();
                donatello_TypedObject.SuperFlyingKickFloatSpeed = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// The base writes all the Player and ancestor fields first. This level's scope test must
        /// match the one in Read or the 28 bytes will be missing or unexpected.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Donatello donatello_TypedObject = ((Paris.Game.Actor.Donatello)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickEnemyFloatTime));
                writer.Write((int)(donatello_TypedObject.SuperFlyingKickEnemyHitCount));
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickEnemyHitDelay));
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickEnemyShakeAmplitude));
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickEnemyShakeFrequency));
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickEnemyVerticalOffset));
                writer.Write((float)(donatello_TypedObject.SuperFlyingKickFloatSpeed));
            }
        }
        
        /// <summary>
        /// No enums are stored at this level, so only the handler's own name is added.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(DonatelloReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
