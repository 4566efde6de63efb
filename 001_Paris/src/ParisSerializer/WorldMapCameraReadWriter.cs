/*
 * Serializes WorldMapCamera entirely through GameCamera2dReadWriter. Nothing is added to the
 * camera stream layout. The only type-specific behaviour is creating a WorldMapCamera when Read is
 * given a null obj.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor.Camera;
using Microsoft.Xna.Framework;

namespace ParisSerializer {
    public class WorldMapCameraReadWriter : GameCamera2dReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Camera.WorldMapCamera";
        }
        
        public override int VERSION {
            get {
                return -14423729;
            }
        }
        
        /// <summary>
        /// Creating the object before the base read makes the inherited camera fields land on a
        /// WorldMapCamera instance.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Camera.WorldMapCamera();
            }
            base.Read(reader, ref obj);
            // This cast adds no data. It throws InvalidCastException if obj is of another type.
            Paris.Game.Actor.Camera.WorldMapCamera worldMapCamera_TypedObject = ((Paris.Game.Actor.Camera.WorldMapCamera)(obj));
        }
        
        /// <summary>
        /// Nothing is written after the base camera part.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Camera.WorldMapCamera worldMapCamera_TypedObject = ((Paris.Game.Actor.Camera.WorldMapCamera)(obj));
        }
        
        /// <summary>
        /// Adds this serializer's assembly-qualified name to the base camera dependency list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Camera.WorldMapCamera worldMapCamera_TypedObject = ((Paris.Game.Actor.Camera.WorldMapCamera)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(WorldMapCameraReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
