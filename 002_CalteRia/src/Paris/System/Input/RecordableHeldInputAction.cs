/*
 * Lets a held input action answer IsJustTriggered from a stored flag instead of live input. Record
 * copies the live flag into RecordedData, and Playback copies it in from saved data. Setting
 * IsRecorded switches which of the two sources IsJustTriggered reads.
 * RecordableHeldInputActionData carries the flag and serializes it as one boolean.
 */
using CalteRia;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Paris.System.Input
{
    public class RecordableHeldInputActionData : IEquatable<RecordableHeldInputActionData>
    {
        public bool RecordedIsJustTriggered { get; set; } = false;

        /// <summary>
        /// Compares through a.Equals, so the left operand must not be null.
        /// </summary>
        public static bool operator ==(RecordableHeldInputActionData a, RecordableHeldInputActionData b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RecordableHeldInputActionData a, RecordableHeldInputActionData b)
        {
            return !a.Equals(b);
        }

        public bool Equals(RecordableHeldInputActionData other)
        {
            return RecordedIsJustTriggered == other.RecordedIsJustTriggered;
        }

        public override bool Equals(object obj)
        {
            return (obj is RecordableHeldInputActionData) ? Equals((RecordableHeldInputActionData)obj) : false;
        }

        public override int GetHashCode()
        {
            return RecordedIsJustTriggered.GetHashCode();
        }

        /// <summary>
        /// Read must consume exactly what Write produced: one boolean.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(RecordedIsJustTriggered);
        }

        public void Read(BinaryReader reader)
        {
            RecordedIsJustTriggered = reader.ReadBoolean();
        }
    }

    [ParisSerializable]
    public class RecordableHeldInputAction : HeldInputAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public bool IsRecorded { protected get; set; } = false;
        [Browsable(false)]
        [XmlIgnore]
        public RecordableHeldInputActionData RecordedData { get; set; } = new RecordableHeldInputActionData();

        public RecordableHeldInputAction() { }

        /// <summary>
        /// IsRecorded has a protected getter, so only this type and its subclasses read it; outside
        /// code can only set it.
        /// </summary>
        public override bool IsJustTriggered(ParisInputType controllerType)
        {
            if (IsRecorded)
                return RecordedData.RecordedIsJustTriggered;
            else
                return base.IsJustTriggered(controllerType);
        }

        /// <summary>
        /// Calls base directly, so it captures the live value even while IsRecorded is set.
        /// </summary>
        public void Record(ParisInputType controllerType)
        {
            RecordedData.RecordedIsJustTriggered = base.IsJustTriggered(controllerType);
        }

        public void Playback(RecordableHeldInputActionData data)
        {
            RecordedData.RecordedIsJustTriggered = data.RecordedIsJustTriggered;
        }
    }
}
