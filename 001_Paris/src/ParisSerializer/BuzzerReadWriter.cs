/*
 * Serializes the shared Buzzer fields for BuzzerDynamite and BuzzerLaser after the
 * EnemySpawnGroupWander part. It has two scope blocks. UTurnMovementType belongs to Instance
 * scope, and sixteen tuning floats belong to Class scope. Under All scope both are written,
 * Instance block first. The Read method never creates an object, so it relies on the subclass
 * reader, or whoever calls it, to supply one.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using System.IO;
using Paris.Game.Actor;

namespace ParisSerializer {
    public class BuzzerReadWriter : EnemySpawnGroupWanderReadWriter {
        
        public override string LinkedClass() {
            return "Paris.Game.Actor.Buzzer";
        }
        
        public override int VERSION {
            get {
                return 70832159;
            }
        }
        
        /// <summary>
        /// There is no null check here, unlike in the subclasses. An instance must already exist
        /// when this runs.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref object obj) {
            base.Read(reader, ref obj);
            Paris.Game.Actor.Buzzer buzzer_TypedObject = ((Paris.Game.Actor.Buzzer)(obj));
            // The Instance block comes before the Class block. Read and Write must keep this order
            // for All-scope data to load correctly.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // The enum is stored as an Int32, and the cast accepts any value.
                buzzer_TypedObject.UTurnMovementType = ((Paris.Game.Actor.Buzzer.UTurnMovementTypes)(reader.ReadInt32()));
            }
            // This condition is checked separately from the one above. Under All scope both blocks
            // run, and under Instance or Class scope only one of them runs.
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // Sixteen floats follow in this fixed order, 64 bytes in all. Moving or adding a
                // field here shifts every later subclass field.
                buzzer_TypedObject.FlyHeight = reader.ReadSingle();
                buzzer_TypedObject.MotionRange = reader.ReadSingle();
                buzzer_TypedObject.MotionSpeed = reader.ReadSingle();
                buzzer_TypedObject.UTurnDiagonalAcceleration = reader.ReadSingle();
                buzzer_TypedObject.UTurnDiagonalDuration = reader.ReadSingle();
                buzzer_TypedObject.UTurnDiagonalSpeed = reader.ReadSingle();
                buzzer_TypedObject.UTurnEscapeAcceleration = reader.ReadSingle();
                buzzer_TypedObject.UTurnEscapeSpeed = reader.ReadSingle();
                buzzer_TypedObject.UTurnExtraStartOffset = reader.ReadSingle();
                buzzer_TypedObject.UTurnForwardAcceleration = reader.ReadSingle();
                buzzer_TypedObject.UTurnForwardDuration = reader.ReadSingle();
                buzzer_TypedObject.UTurnForwardSpeed = reader.ReadSingle();
                buzzer_TypedObject.UTurnReverseDisplacementX = reader.ReadSingle();
                buzzer_TypedObject.UTurnReverseDisplacementY = reader.ReadSingle();
                buzzer_TypedObject.UTurnReverseDuration = reader.ReadSingle();
                buzzer_TypedObject.UTurnStartOffset = reader.ReadSingle();
            }
        }
        
        /// <summary>
        /// Bytes written after the base part depend on scope. Instance scope writes 4 (the enum
        /// only), Class scope writes 64 (sixteen floats), and All scope writes 68, enum first.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType) {
            base.Write(writer, obj, writeType);
            Paris.Game.Actor.Buzzer buzzer_TypedObject = ((Paris.Game.Actor.Buzzer)(obj));
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)) {
                // Writes the enum's underlying int value.
                writer.Write((int)(buzzer_TypedObject.UTurnMovementType));
            }
            if ((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) || 
                    (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)) {
                // This sequence must match the read order starting at FlyHeight, field for field.
                writer.Write((float)(buzzer_TypedObject.FlyHeight));
                writer.Write((float)(buzzer_TypedObject.MotionRange));
                writer.Write((float)(buzzer_TypedObject.MotionSpeed));
                writer.Write((float)(buzzer_TypedObject.UTurnDiagonalAcceleration));
                writer.Write((float)(buzzer_TypedObject.UTurnDiagonalDuration));
                writer.Write((float)(buzzer_TypedObject.UTurnDiagonalSpeed));
                writer.Write((float)(buzzer_TypedObject.UTurnEscapeAcceleration));
                writer.Write((float)(buzzer_TypedObject.UTurnEscapeSpeed));
                writer.Write((float)(buzzer_TypedObject.UTurnExtraStartOffset));
                writer.Write((float)(buzzer_TypedObject.UTurnForwardAcceleration));
                writer.Write((float)(buzzer_TypedObject.UTurnForwardDuration));
                writer.Write((float)(buzzer_TypedObject.UTurnForwardSpeed));
                writer.Write((float)(buzzer_TypedObject.UTurnReverseDisplacementX));
                writer.Write((float)(buzzer_TypedObject.UTurnReverseDisplacementY));
                writer.Write((float)(buzzer_TypedObject.UTurnReverseDuration));
                writer.Write((float)(buzzer_TypedObject.UTurnStartOffset));
            }
        }
        
        /// <summary>
        /// Appends this serializer's name and the UTurnMovementTypes enum's name to the base list,
        /// because that enum is stored by its numeric value.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencies(object obj) {
            Paris.Game.Actor.Buzzer buzzer_TypedObject = ((Paris.Game.Actor.Buzzer)(obj));
            System.Collections.Generic.List<string> result = base.GetDependencies(obj);
            result.Add(typeof(BuzzerReadWriter).AssemblyQualifiedName);
            result.Add(typeof(Paris.Game.Actor.Buzzer.UTurnMovementTypes).AssemblyQualifiedName);
            return result;
        }
    }
}
