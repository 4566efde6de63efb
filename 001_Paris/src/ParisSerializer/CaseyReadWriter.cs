/*
 * Serializes Casey by passing everything to PlayerReadWriter. It has no fields of its own, so its
 * stream layout is the same as Player's. The only Casey-specific step is creating a Casey when
 * Read gets a null obj.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor;

namespace ParisSerializer {
    public class CaseyReadWriter : PlayerReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Casey";
        }
        
        public override int VERSION {
            get {
                return -1037234;
            }
        }
        
        /// <summary>
        /// The object is created here, before the base read, so the Player reader fills in a Casey
        /// rather than a plain Player.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Casey();
            }
            base.Read(reader, ref obj);
            // This only checks the type. A non-Casey obj throws InvalidCastException after the
            // base part has been read.
            Paris.Game.Actor.Casey casey_TypedObject = ((Paris.Game.Actor.Casey)(obj));
        }
        
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Casey casey_TypedObject = ((Paris.Game.Actor.Casey)(obj));
        }
        
        /// <summary>
        /// Adds this serializer's assembly-qualified name to the Player dependency list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Casey casey_TypedObject = ((Paris.Game.Actor.Casey)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(CaseyReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
