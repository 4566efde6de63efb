/*
 * Serializes CameoPickup on top of the Pickup format. When ParisObject.SerializingScope is All or
 * Class, it adds an Int32 enum, a shadow flag, three AnimationIDs and one SoundID saved through
 * BinaryContentManager.Singleton. It also adds two localisation IDs stored as their string ID. On
 * Write each LocID is cast to CollectionID and its ID string is written. On Read a new LocID is
 * built from the string.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor;

namespace ParisSerializer {
    public class CameoPickupReadWriter : PickupReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.CameoPickup";
        }
        
        public override int VERSION {
            get {
                return -743995857;
            }
        }
        
        /// <summary>
        /// A null obj becomes a new CameoPickup before the base read fills in the Pickup fields.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            if (obj == null) {
                obj = new Paris.Game.Actor.CameoPickup();
            }
            base.Read(reader, ref obj);
            Paris.Game.Actor.CameoPickup cameoPickup_TypedObject = ((Paris.Game.Actor.CameoPickup)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // CameoPickupType is stored as an Int32, and any integer is accepted by the cast.
                cameoPickup_TypedObject.CameoPickupType = ((Paris.Game.Actor.CameoPickup.CameoType)(reader.ReadInt32()));
                cameoPickup_TypedObject.HasShadow = reader.ReadBoolean();
                // IdleAnim, PickupAnim and PostPickupAnim are nested values decoded by the content
                // manager, in this order.
                cameoPickup_TypedObject.IdleAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                cameoPickup_TypedObject.PickupAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                cameoPickup_TypedObject.PostPickupAnim = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
                // The LocID is rebuilt from the stored ID string alone. Only the ID survives the
                // round trip.
                cameoPickup_TypedObject.UICelebrationMessage = new CalteRia.System.Localisation.LocID(reader.ReadString());
                cameoPickup_TypedObject.UICelebrationName = new CalteRia.System.Localisation.LocID(reader.ReadString());
                cameoPickup_TypedObject.VoiceOverOnPickup = ((CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            }
        }
        
        /// <summary>
        /// Under Instance scope nothing beyond the Pickup part is written. Under All or Class
        /// scope, the 5 fixed bytes (int and bool) come first, then the nested and string fields.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.CameoPickup cameoPickup_TypedObject = ((Paris.Game.Actor.CameoPickup)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                writer.Write((int)(cameoPickup_TypedObject.CameoPickupType));
                writer.Write((bool)(cameoPickup_TypedObject.HasShadow));
                CalteRia.BinaryContentManager.Singleton.Save(writer, cameoPickup_TypedObject.IdleAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, cameoPickup_TypedObject.PickupAnim, null);
                CalteRia.BinaryContentManager.Singleton.Save(writer, cameoPickup_TypedObject.PostPickupAnim, null);
                // The LocID is written as its CollectionID.ID string. BinaryWriter.Write(string)
                // throws if that ID is null.
                writer.Write((string)(((CalteRia.System.CollectionID)(cameoPickup_TypedObject.UICelebrationMessage)).ID));
                writer.Write((string)(((CalteRia.System.CollectionID)(cameoPickup_TypedObject.UICelebrationName)).ID));
                CalteRia.BinaryContentManager.Singleton.Save(writer, cameoPickup_TypedObject.VoiceOverOnPickup, null);
            }
        }
        
        /// <summary>
        /// Adds this serializer's name and the CameoType enum's name, because that enum is stored
        /// by its numeric value.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.CameoPickup cameoPickup_TypedObject = ((Paris.Game.Actor.CameoPickup)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(CameoPickupReadWriter).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Actor.CameoPickup.CameoType).AssemblyQualifiedName);
            return result;
        }
    }
}
