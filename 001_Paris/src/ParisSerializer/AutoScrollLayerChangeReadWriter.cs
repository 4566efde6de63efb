/*
 * Serializes AutoScrollLayerChange records, the elements of AutoScrollArrangement.LayerChanges,
 * directly on BinaryReadWriter. There is no scope check here, so every field is written and read
 * whatever ParisObject.SerializingScope holds. Strings use BinaryWriter's length-prefixed format.
 * A null string is written as an empty string, so after a round trip Animation, Name and
 * TransitionAnimation are "" instead of null.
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
    public class AutoScrollLayerChangeReadWriter : BinaryReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Camera.AutoScrollLayerChange";
        }
        
        public override int VERSION {
            get {
                return -2146095613;
            }
        }
        
        /// <summary>
        /// A null obj is replaced with a new AutoScrollLayerChange. The base read runs first, and
        /// then twelve fields are read in the fixed order Write uses.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Camera.AutoScrollLayerChange();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Camera.AutoScrollLayerChange autoScrollLayerChange_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerChange)(obj));
            // ReadString consumes a length prefix and then the characters. A length that does not
            // match the data corrupts every read that follows.
            autoScrollLayerChange_TypedObject.Animation = reader.ReadString();
            autoScrollLayerChange_TypedObject.AnimationForceImmediately = reader.ReadBoolean();
            autoScrollLayerChange_TypedObject.Name = reader.ReadString();
            // Offset is read as two floats, X then Y.
            float cameo_temp_18 = reader.ReadSingle();
            float cameo_temp_19 = reader.ReadSingle();
            autoScrollLayerChange_TypedObject.Offset = new Microsoft.Xna.Framework.Vector2(cameo_temp_18, cameo_temp_19);
            autoScrollLayerChange_TypedObject.OffsetChange = reader.ReadBoolean();
            autoScrollLayerChange_TypedObject.RepeatActive = reader.ReadBoolean();
            // RepeatDirection uses the same two-float layout as Offset.
            float cameo_temp_20 = reader.ReadSingle();
            float cameo_temp_21 = reader.ReadSingle();
            autoScrollLayerChange_TypedObject.RepeatDirection = new Microsoft.Xna.Framework.Vector2(cameo_temp_20, cameo_temp_21);
            autoScrollLayerChange_TypedObject.RepeatDirectionChange = reader.ReadBoolean();
            autoScrollLayerChange_TypedObject.TransitionAnimation = reader.ReadString();
            // Visible is the last field. After it the stream position is at whatever the enclosing
            // reader reads next.
            autoScrollLayerChange_TypedObject.Visible = reader.ReadBoolean();
        }
        
        /// <summary>
        /// Writes two Vector2 values (16 bytes), five bools (5 bytes) and three length-prefixed
        /// strings after the base part. For example, Animation "run", Name null and
        /// TransitionAnimation "" take 4, 1 and 1 bytes, because each short string has a 1-byte
        /// length prefix.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Camera.AutoScrollLayerChange autoScrollLayerChange_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerChange)(obj));
            // Null is replaced with "" because BinaryWriter.Write(string) throws on null.
            writer.Write((string)((autoScrollLayerChange_TypedObject.Animation == null) ? "" : autoScrollLayerChange_TypedObject.Animation));
            writer.Write((bool)(autoScrollLayerChange_TypedObject.AnimationForceImmediately));
            writer.Write((string)((autoScrollLayerChange_TypedObject.Name == null) ? "" : autoScrollLayerChange_TypedObject.Name));
            writer.Write((float)(autoScrollLayerChange_TypedObject.Offset.X));
            writer.Write((float)(autoScrollLayerChange_TypedObject.Offset.Y));
            writer.Write((bool)(autoScrollLayerChange_TypedObject.OffsetChange));
            writer.Write((bool)(autoScrollLayerChange_TypedObject.RepeatActive));
            writer.Write((float)(autoScrollLayerChange_TypedObject.RepeatDirection.X));
            writer.Write((float)(autoScrollLayerChange_TypedObject.RepeatDirection.Y));
            writer.Write((bool)(autoScrollLayerChange_TypedObject.RepeatDirectionChange));
            writer.Write((string)((autoScrollLayerChange_TypedObject.TransitionAnimation == null) ? "" : autoScrollLayerChange_TypedObject.TransitionAnimation));
            writer.Write((bool)(autoScrollLayerChange_TypedObject.Visible));
        }
        
        /// <summary>
        /// Appends this serializer's assembly-qualified name to the base list.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Camera.AutoScrollLayerChange autoScrollLayerChange_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerChange)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(AutoScrollLayerChangeReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
