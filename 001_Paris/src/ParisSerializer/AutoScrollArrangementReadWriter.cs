/*
 * Converts AutoScrollArrangement objects to and from a binary stream, one field at a time. Read
 * and Write first hand the object to the GameObject2dReadWriter base, which handles the inherited
 * part. They then process this type's own fields in one fixed order. Both methods check the static
 * ParisObject.SerializingScope. The fields here are only included when the scope is All or
 * Instance, so the scope during loading must match the scope used when saving. The nested
 * LayerChanges list is handed element by element to BinaryContentManager.Singleton, which picks
 * the serializer for each element.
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
    /// <summary>
    /// LinkedClass names the game type this serializer handles, and GetDependencies adds this
    /// class's assembly-qualified name to the list built by the base class.
    /// </summary>
    public class AutoScrollArrangementReadWriter : GameObject2dReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Camera.AutoScrollArrangement";
        }
        
        public override int VERSION {
            get {
                return -1433011745;
            }
        }
        
        /// <summary>
        /// Fills obj from the stream, or first creates it if the caller passed null. Every read
        /// must mirror the matching write in Write, in type and in order. Reading one field too
        /// many or too few shifts every later value.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Camera.AutoScrollArrangement();
            }
            // The base fields come first in the stream, so the base read must finish before this
            // type's own fields are read.
            base.Read(reader, ref obj);
            Paris.Game.Actor.Camera.AutoScrollArrangement autoScrollArrangement_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollArrangement)(obj));
            // Under Class scope this whole block is skipped on both read and write. Under that
            // scope the stream has no arrangement fields at all.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // A Vector2 is stored as two 4-byte floats, X then Y. For example, Acceleration
                // (3, -1.5) takes 8 bytes.
                float cameo_temp_1 = reader.ReadSingle();
                float cameo_temp_2 = reader.ReadSingle();
                autoScrollArrangement_TypedObject.Acceleration = new Microsoft.Xna.Framework.Vector2(cameo_temp_1, cameo_temp_2);
                // A Color is stored as four single bytes in R, G, B, A order, matching the order
                // Write uses.
                byte cameo_temp_3 = reader.ReadByte();
                byte cameo_temp_4 = reader.ReadByte();
                byte cameo_temp_5 = reader.ReadByte();
                byte cameo_temp_6 = reader.ReadByte();
                autoScrollArrangement_TypedObject.CameraFadeColor = new Microsoft.Xna.Framework.Color(cameo_temp_3, cameo_temp_4, cameo_temp_5, cameo_temp_6);
                autoScrollArrangement_TypedObject.CameraFadeEnabled = reader.ReadBoolean();
                autoScrollArrangement_TypedObject.CameraFadeHoldDuration = reader.ReadSingle();
                autoScrollArrangement_TypedObject.CameraFadeInDuration = reader.ReadSingle();
                autoScrollArrangement_TypedObject.CameraFadeOutDuration = reader.ReadSingle();
                autoScrollArrangement_TypedObject.ColorFlashAlpha = reader.ReadSingle();
                autoScrollArrangement_TypedObject.ColorFlashColorBlendDuration = reader.ReadSingle();
                autoScrollArrangement_TypedObject.ColorFlashEnabled = reader.ReadBoolean();
                // ColorFlashEndColor comes before ColorFlashStartColor in the stream. Swapping
                // these two reads would load each color into the other property without any error.
                byte cameo_temp_7 = reader.ReadByte();
                byte cameo_temp_8 = reader.ReadByte();
                byte cameo_temp_9 = reader.ReadByte();
                byte cameo_temp_10 = reader.ReadByte();
                autoScrollArrangement_TypedObject.ColorFlashEndColor = new Microsoft.Xna.Framework.Color(cameo_temp_7, cameo_temp_8, cameo_temp_9, cameo_temp_10);
                byte cameo_temp_11 = reader.ReadByte();
                byte cameo_temp_12 = reader.ReadByte();
                byte cameo_temp_13 = reader.ReadByte();
                byte cameo_temp_14 = reader.ReadByte();
                autoScrollArrangement_TypedObject.ColorFlashStartColor = new Microsoft.Xna.Framework.Color(cameo_temp_11, cameo_temp_12, cameo_temp_13, cameo_temp_14);
                autoScrollArrangement_TypedObject.ColorFlashTotalDuration = reader.ReadSingle();
                int cameo_temp_15;
                {
                    // The Int32 count must be read before any element. A count of 0 reads no
                    // elements. New elements are appended to whatever LayerChanges already holds,
                    // and the list is not cleared first.
                    cameo_temp_15 = reader.ReadInt32();
                    for (int AutoScrollArrangement_LayersIndex = 0; (AutoScrollArrangement_LayersIndex < cameo_temp_15); AutoScrollArrangement_LayersIndex = (AutoScrollArrangement_LayersIndex + 1)) {
                        // The content manager decides how each element is decoded. The result is
                        // cast to AutoScrollLayerChange, so an element of another type throws
                        // InvalidCastException.
                        Paris.Game.Actor.Camera.AutoScrollLayerChange AutoScrollArrangement_LayersVar = ((Paris.Game.Actor.Camera.AutoScrollLayerChange)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                        autoScrollArrangement_TypedObject.LayerChanges.Add(AutoScrollArrangement_LayersVar);
                    }
                }
                float cameo_temp_16 = reader.ReadSingle();
                float cameo_temp_17 = reader.ReadSingle();
                autoScrollArrangement_TypedObject.MaxSpeed = new Microsoft.Xna.Framework.Vector2(cameo_temp_16, cameo_temp_17);
                autoScrollArrangement_TypedObject.PostWaitDuration = reader.ReadSingle();
                autoScrollArrangement_TypedObject.SpeedChangeEnabled = reader.ReadBoolean();
            }
        }
        
        /// <summary>
        /// The writeType flag is only passed on to the base class. Under All or Instance scope the
        /// fixed part of this block is 63 bytes: 8 for Acceleration, 4 per Color (12 for three), 1
        /// per bool (3), 4 per float (28 for seven), 8 for MaxSpeed and 4 for the count. The
        /// serialized LayerChanges come on top of that.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            // A cast failure here means obj is not an AutoScrollArrangement. By that point the
            // base part has already been written to the stream.
            Paris.Game.Actor.Camera.AutoScrollArrangement autoScrollArrangement_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollArrangement)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((float)(autoScrollArrangement_TypedObject.Acceleration.X));
                writer.Write((float)(autoScrollArrangement_TypedObject.Acceleration.Y));
                writer.Write((byte)(autoScrollArrangement_TypedObject.CameraFadeColor.R));
                writer.Write((byte)(autoScrollArrangement_TypedObject.CameraFadeColor.G));
                writer.Write((byte)(autoScrollArrangement_TypedObject.CameraFadeColor.B));
                writer.Write((byte)(autoScrollArrangement_TypedObject.CameraFadeColor.A));
                writer.Write((bool)(autoScrollArrangement_TypedObject.CameraFadeEnabled));
                writer.Write((float)(autoScrollArrangement_TypedObject.CameraFadeHoldDuration));
                writer.Write((float)(autoScrollArrangement_TypedObject.CameraFadeInDuration));
                writer.Write((float)(autoScrollArrangement_TypedObject.CameraFadeOutDuration));
                writer.Write((float)(autoScrollArrangement_TypedObject.ColorFlashAlpha));
                writer.Write((float)(autoScrollArrangement_TypedObject.ColorFlashColorBlendDuration));
                writer.Write((bool)(autoScrollArrangement_TypedObject.ColorFlashEnabled));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashEndColor.R));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashEndColor.G));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashEndColor.B));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashEndColor.A));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashStartColor.R));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashStartColor.G));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashStartColor.B));
                writer.Write((byte)(autoScrollArrangement_TypedObject.ColorFlashStartColor.A));
                writer.Write((float)(autoScrollArrangement_TypedObject.ColorFlashTotalDuration));
                {
                    // The count is written before the elements so that Read knows how many to
                    // decode.
                    writer.Write((int)(autoScrollArrangement_TypedObject.LayerChanges.Count));
                    for (int AutoScrollArrangement_LayersIndex = 0; (AutoScrollArrangement_LayersIndex < autoScrollArrangement_TypedObject.LayerChanges.Count); AutoScrollArrangement_LayersIndex = (AutoScrollArrangement_LayersIndex + 1)) {
                        // Each element is saved through the content manager with null as the last
                        // argument, and Read decodes them through the same manager.
                        CalteRia.BinaryContentManager.Singleton.Save(writer, autoScrollArrangement_TypedObject.LayerChanges[AutoScrollArrangement_LayersIndex], null);
                    }
                }
                writer.Write((float)(autoScrollArrangement_TypedObject.MaxSpeed.X));
                writer.Write((float)(autoScrollArrangement_TypedObject.MaxSpeed.Y));
                writer.Write((float)(autoScrollArrangement_TypedObject.PostWaitDuration));
                writer.Write((bool)(autoScrollArrangement_TypedObject.SpeedChangeEnabled));
            }
        }
        
        /// <summary>
        /// Returns the base list with this serializer's assembly-qualified name appended, so the
        /// list grows by one entry at this level.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Camera.AutoScrollArrangement autoScrollArrangement_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollArrangement)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(AutoScrollArrangementReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
