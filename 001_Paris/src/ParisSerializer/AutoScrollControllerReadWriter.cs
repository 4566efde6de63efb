/*
 * Writes and reads AutoScrollController objects as binary data on top of the
 * GameObject2dReadWriter base format. After the base part, and only when
 * ParisObject.SerializingScope is All or Instance, the controller's own fields follow. These are a
 * flag, three Vector3 values, a counted list of layer infos and a room-exit sound. The list
 * elements and the sound are nested objects handled by BinaryContentManager.Singleton. The list
 * layouts are therefore defined by the readers registered there, including
 * AutoScrollLayerInfoReadWriter.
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
    /// Registered by the class name that LinkedClass returns. It inherits the handling of all base
    /// game-object fields.
    /// </summary>
    public class AutoScrollControllerReadWriter : GameObject2dReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Camera.AutoScrollController";
        }
        
        public override int VERSION {
            get {
                return 240138847;
            }
        }
        
        /// <summary>
        /// Creates a new controller when obj is null. It then reads the base part, followed by the
        /// scope-gated fields, in the same order Write produced them.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.Camera.AutoScrollController();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.Camera.AutoScrollController autoScrollController_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollController)(obj));
            // Read and Write apply the same scope test. Loading with a scope that differs from the
            // one used at save time leaves the reader out of step with the data.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                autoScrollController_TypedObject.CanApplyPassiveSpeed = reader.ReadBoolean();
                // A Vector3 is three 4-byte floats in X, Y, Z order, so 12 bytes each. The three
                // vectors together take 36 bytes.
                float cameo_temp_36 = reader.ReadSingle();
                float cameo_temp_37 = reader.ReadSingle();
                float cameo_temp_38 = reader.ReadSingle();
                autoScrollController_TypedObject.InitialAcceleration = new Microsoft.Xna.Framework.Vector3(cameo_temp_36, cameo_temp_37, cameo_temp_38);
                float cameo_temp_39 = reader.ReadSingle();
                float cameo_temp_40 = reader.ReadSingle();
                float cameo_temp_41 = reader.ReadSingle();
                autoScrollController_TypedObject.InitialMaxSpeed = new Microsoft.Xna.Framework.Vector3(cameo_temp_39, cameo_temp_40, cameo_temp_41);
                float cameo_temp_42 = reader.ReadSingle();
                float cameo_temp_43 = reader.ReadSingle();
                float cameo_temp_44 = reader.ReadSingle();
                autoScrollController_TypedObject.InitialSpeed = new Microsoft.Xna.Framework.Vector3(cameo_temp_42, cameo_temp_43, cameo_temp_44);
                int cameo_temp_45;
                {
                    // Read the element count first. Zero leaves LayerInfos unchanged. Otherwise
                    // each decoded element is added to the end of the existing list, which is not
                    // cleared first.
                    cameo_temp_45 = reader.ReadInt32();
                    for (int AutoScrollController_LayerInfosIndex = 0; (AutoScrollController_LayerInfosIndex < cameo_temp_45); AutoScrollController_LayerInfosIndex = (AutoScrollController_LayerInfosIndex + 1)) {
                        // Each element comes back from the content manager as an object and is
                        // cast to AutoScrollLayerInfo. A different type throws
                        // InvalidCastException.
                        Paris.Game.Actor.Camera.AutoScrollLayerInfo AutoScrollController_LayerInfosVar = ((Paris.Game.Actor.Camera.AutoScrollLayerInfo)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                        autoScrollController_TypedObject.LayerInfos.Add(AutoScrollController_LayerInfosVar);
                    }
                }
                // RoomExitSound is a nested object rather than a primitive. Its bytes follow the
                // last list element directly.
                autoScrollController_TypedObject.RoomExitSound = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        /// <summary>
        /// Fixed part under All or Instance scope: 1 byte for CanApplyPassiveSpeed, 36 for the
        /// vectors and 4 for the count, 41 bytes in all. The list elements and the sound follow as
        /// written by the content manager.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Camera.AutoScrollController autoScrollController_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollController)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                writer.Write((bool)(autoScrollController_TypedObject.CanApplyPassiveSpeed));
                writer.Write((float)(autoScrollController_TypedObject.InitialAcceleration.X));
                writer.Write((float)(autoScrollController_TypedObject.InitialAcceleration.Y));
                writer.Write((float)(autoScrollController_TypedObject.InitialAcceleration.Z));
                writer.Write((float)(autoScrollController_TypedObject.InitialMaxSpeed.X));
                writer.Write((float)(autoScrollController_TypedObject.InitialMaxSpeed.Y));
                writer.Write((float)(autoScrollController_TypedObject.InitialMaxSpeed.Z));
                writer.Write((float)(autoScrollController_TypedObject.InitialSpeed.X));
                writer.Write((float)(autoScrollController_TypedObject.InitialSpeed.Y));
                writer.Write((float)(autoScrollController_TypedObject.InitialSpeed.Z));
                {
                    // The count written here is what Read uses as its loop bound. Changing
                    // LayerInfos while this method runs would make the count and the written
                    // elements disagree.
                    writer.Write((int)(autoScrollController_TypedObject.LayerInfos.Count));
                    for (int AutoScrollController_LayerInfosIndex = 0; (AutoScrollController_LayerInfosIndex < autoScrollController_TypedObject.LayerInfos.Count); AutoScrollController_LayerInfosIndex = (AutoScrollController_LayerInfosIndex + 1)) {
                        CalteRia.BinaryContentManager.Singleton.Save(writer, autoScrollController_TypedObject.LayerInfos[AutoScrollController_LayerInfosIndex], null);
                    }
                }
                // Written last, so Read must also read it last.
                CalteRia.BinaryContentManager.Singleton.Save(writer, autoScrollController_TypedObject.RoomExitSound, null);
            }
        }
        
        /// <summary>
        /// Adds this serializer's assembly-qualified name to the dependency list produced by the
        /// base class.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Camera.AutoScrollController autoScrollController_TypedObject = ((Paris.Game.Actor.Camera.AutoScrollController)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(AutoScrollControllerReadWriter).AssemblyQualifiedName);
            return result;
        }
    }
}
