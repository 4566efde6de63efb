/*
 * Serializes BuzzerDynamite by extending the Buzzer format with one float, AttackTriggerRange.
 * That float is only included when ParisObject.SerializingScope is All or Class. The chain runs
 * from this reader to BuzzerReadWriter, then EnemySpawnGroupWanderReadWriter, with each level
 * writing its own part after its base.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor;

namespace ParisSerializer {
    public class BuzzerDynamiteReadWriter : BuzzerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.BuzzerDynamite";
        }
        
        public override int VERSION {
            get {
                return -1844580385;
            }
        }
        
        /// <summary>
        /// This reader creates the BuzzerDynamite when obj is null. BuzzerReadWriter.Read does not
        /// create an instance, so this step must happen before the base call.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.BuzzerDynamite();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.BuzzerDynamite buzzerDynamite_TypedObject = ((Paris.Game.Actor.BuzzerDynamite)(obj));
            // This is gated on Class scope, not Instance scope. Under Instance scope the stream
            // holds no bytes for this type.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // AttackTriggerRange is a single 4-byte float placed after all Buzzer fields.
                buzzerDynamite_TypedObject.AttackTriggerRange = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Under All or Class scope this adds exactly 4 bytes after the Buzzer part. Under Instance
        /// scope it adds nothing.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.BuzzerDynamite buzzerDynamite_TypedObject = ((Paris.Game.Actor.BuzzerDynamite)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((float)(buzzerDynamite_TypedObject.AttackTriggerRange));
            }
        }
        
        /// <summary>
        /// Appends this serializer's name to the list built by BuzzerReadWriter, which already
        /// contains its own entries.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.BuzzerDynamite buzzerDynamite_TypedObject = ((Paris.Game.Actor.BuzzerDynamite)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BuzzerDynamiteReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
