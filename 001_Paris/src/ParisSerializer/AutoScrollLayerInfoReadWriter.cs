/*
 * Serializes AutoScrollLayerInfo records, the elements of AutoScrollController.LayerInfos. The
 * format is four length-prefixed strings, four Vector2 values, two bools, an Int32 enum and a
 * nested RenderPriorityID. There is no SerializingScope check, so the full record is always
 * processed. Null strings are written as "". Priority goes through BinaryContentManager.Singleton,
 * so its bytes depend on the reader registered for that type. GetDependencies also reports the
 * AutoScrollTransitionAxis enum type, whose numeric values are stored in the stream.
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
    public class AutoScrollLayerInfoReadWriter : BinaryReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Camera.AutoScrollLayerInfo";
        }
        
        public override int VERSION {
            get {
                return -984503575;
            }
        }
        
        /// <summary>
        /// Creates the object when obj is null, reads the base part, and then reads the fields in
        /// Write's exact order.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Camera.AutoScrollLayerInfo();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Camera.AutoScrollLayerInfo autoScrollLayerInfo_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerInfo)(obj));
            // Animation, AnimationSetPath and Name are three consecutive strings. Reordering them
            // would load each value into the wrong property without any error.
            autoScrollLayerInfo_TypedObject.Animation = reader.ReadString();
            autoScrollLayerInfo_TypedObject.AnimationSetPath = reader.ReadString();
            autoScrollLayerInfo_TypedObject.Name = reader.ReadString();
            float cameo_temp_22 = reader.ReadSingle();
            float cameo_temp_23 = reader.ReadSingle();
            autoScrollLayerInfo_TypedObject.Offset = new Microsoft.Xna.Framework.Vector2(cameo_temp_22, cameo_temp_23);
            float cameo_temp_24 = reader.ReadSingle();
            float cameo_temp_25 = reader.ReadSingle();
            // ParallaxFactor is two floats, X then Y, like the other Vector2 fields here.
            autoScrollLayerInfo_TypedObject.ParallaxFactor = new Microsoft.Xna.Framework.Vector2(cameo_temp_24, cameo_temp_25);
            // The Priority value sits between ParallaxFactor and RepeatDirection in the stream.
            // Its length is set by the content manager, not by this class.
            autoScrollLayerInfo_TypedObject.Priority = ((CalteRia.Data.RenderPriorityID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            float cameo_temp_26 = reader.ReadSingle();
            float cameo_temp_27 = reader.ReadSingle();
            autoScrollLayerInfo_TypedObject.RepeatDirection = new Microsoft.Xna.Framework.Vector2(cameo_temp_26, cameo_temp_27);
            autoScrollLayerInfo_TypedObject.RepeatEnabled = reader.ReadBoolean();
            float cameo_temp_28 = reader.ReadSingle();
            float cameo_temp_29 = reader.ReadSingle();
            autoScrollLayerInfo_TypedObject.RepeatSpacing = new Microsoft.Xna.Framework.Vector2(cameo_temp_28, cameo_temp_29);
            autoScrollLayerInfo_TypedObject.TransitionAnimation = reader.ReadString();
            // The enum is stored as its Int32 value. The cast accepts any integer, including one
            // with no named member.
            autoScrollLayerInfo_TypedObject.TransitionAxis = ((Paris.Game.Actor.Camera.AutoScrollTransitionAxis)(reader.ReadInt32()));
            autoScrollLayerInfo_TypedObject.Visible = reader.ReadBoolean();
        }
        
        /// <summary>
        /// Null strings become "", and both enum and priority are written at the same position Read
        /// expects. The fixed-size parts are 32 bytes of floats, 2 bool bytes and 4 bytes for
        /// TransitionAxis.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Camera.AutoScrollLayerInfo autoScrollLayerInfo_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerInfo)(obj));
            writer.Write((string)((autoScrollLayerInfo_TypedObject.Animation == null) ? "" : autoScrollLayerInfo_TypedObject.Animation));
            writer.Write((string)((autoScrollLayerInfo_TypedObject.AnimationSetPath == null) ? "" : autoScrollLayerInfo_TypedObject.AnimationSetPath));
            writer.Write((string)((autoScrollLayerInfo_TypedObject.Name == null) ? "" : autoScrollLayerInfo_TypedObject.Name));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.Offset.X));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.Offset.Y));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.ParallaxFactor.X));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.ParallaxFactor.Y));
            CalteRia.BinaryContentManager.Singleton.Save(writer, autoScrollLayerInfo_TypedObject.Priority, null);
            writer.Write((float)(autoScrollLayerInfo_TypedObject.RepeatDirection.X));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.RepeatDirection.Y));
            writer.Write((bool)(autoScrollLayerInfo_TypedObject.RepeatEnabled));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.RepeatSpacing.X));
            writer.Write((float)(autoScrollLayerInfo_TypedObject.RepeatSpacing.Y));
            writer.Write((string)((autoScrollLayerInfo_TypedObject.TransitionAnimation == null) ? "" : autoScrollLayerInfo_TypedObject.TransitionAnimation));
            // Writes the underlying int, so renumbering AutoScrollTransitionAxis members changes
            // how existing data is read back.
            writer.Write((int)(autoScrollLayerInfo_TypedObject.TransitionAxis));
            writer.Write((bool)(autoScrollLayerInfo_TypedObject.Visible));
        }
        
        /// <summary>
        /// Adds this serializer's name and the AutoScrollTransitionAxis type's name to the base
        /// list, two entries at this level.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Camera.AutoScrollLayerInfo autoScrollLayerInfo_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollLayerInfo)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(AutoScrollLayerInfoReadWriter).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Actor.Camera.AutoScrollTransitionAxis).AssemblyQualifiedName);
            return result;
        }
    }
}
