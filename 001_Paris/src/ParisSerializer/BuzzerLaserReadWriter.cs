/*
 * Serializes BuzzerLaser on top of the Buzzer format. When ParisObject.SerializingScope is All or
 * Class, it adds an Int32 projectile count, a float delay and a nested SoundID saved through
 * BinaryContentManager.Singleton. Under Instance scope only the inherited parts are processed.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor;

namespace ParisSerializer {
    public class BuzzerLaserReadWriter : BuzzerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.BuzzerLaser";
        }
        
        public override int VERSION {
            get {
                return 213921642;
            }
        }
        
        /// <summary>
        /// A null obj is replaced with a new BuzzerLaser before the base read, because
        /// BuzzerReadWriter.Read does not create one.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.BuzzerLaser();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.BuzzerLaser buzzerLaser_TypedObject = ((Paris.Game.Actor.BuzzerLaser)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // ProjectileCount is read as a plain Int32. Negative or zero values are accepted
                // as they are.
                buzzerLaser_TypedObject.ProjectileCount = reader.ReadInt32();
                buzzerLaser_TypedObject.ProjectileDelay = reader.ReadSingle();
                // The shoot sound's bytes are defined by the content manager's reader for SoundID.
                // It must be read last because Write saves it last.
                buzzerLaser_TypedObject.ShootSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        /// <summary>
        /// Under All or Class scope this adds 8 fixed bytes (an int and a float) plus the
        /// serialized SoundID after the Buzzer part.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.BuzzerLaser buzzerLaser_TypedObject = ((Paris.Game.Actor.BuzzerLaser)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((int)(buzzerLaser_TypedObject.ProjectileCount));
                writer.Write((float)(buzzerLaser_TypedObject.ProjectileDelay));
                CalteRia.BinaryContentManager.Singleton.Save(writer, buzzerLaser_TypedObject.ShootSound, null);
            }
        }
        
        /// <summary>
        /// Adds this serializer's assembly-qualified name to the list built by the Buzzer chain.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.BuzzerLaser buzzerLaser_TypedObject = ((Paris.Game.Actor.BuzzerLaser)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BuzzerLaserReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
