/*
 * Holds one sampled frame of an input action: two trigger flags and two analog values, plus a
 * RecordType that decides which of them are serialized. Write and Read handle the same field
 * groups in the same order, so a reader needs an object of the Type the writer used. Equality and
 * hashing cover every field, including Type.
 */
using CalteRia;
using CalteRia.Context;
using Paris.System.Helper;
using Paris.System.Utilities;
using System;
using System.IO;
using System.Linq;

namespace Paris.System.Input
{
    public class RecordableInputActionData : IEquatable<RecordableInputActionData>
    {
        public bool RecordedIsTriggered { get; set; } = false;
        public bool RecordedIsJustTriggered { get; set; } = false;
        public float RecordedValue { get; set; } = 0.0f;
        public float RecordedValueJustPressed { get; set; } = 0.0f;
        public RecordType Type { get; set; } = RecordType.All;

        public RecordableInputActionData(RecordType type = RecordType.All)
        {
            Type = type;
        }

        /// <summary>
        /// Goes through a.Equals, so a null left operand throws.
        /// </summary>
        public static bool operator ==(RecordableInputActionData a, RecordableInputActionData b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RecordableInputActionData a, RecordableInputActionData b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Fields outside the Type still count, so two objects with equal serialized data can
        /// compare unequal.
        /// </summary>
        public bool Equals(RecordableInputActionData other)
        {
            return RecordedIsTriggered == other.RecordedIsTriggered
                && RecordedIsJustTriggered == other.RecordedIsJustTriggered
                && RecordedValue == other.RecordedValue
                && RecordedValueJustPressed == other.RecordedValueJustPressed
                && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return (obj is RecordableInputActionData) ? Equals((RecordableInputActionData)obj) : false;
        }

        /// <summary>
        /// Sums the field hashes, so equal objects hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return RecordedIsTriggered.GetHashCode()
                    + RecordedIsJustTriggered.GetHashCode()
                    + RecordedValue.GetHashCode()
                    + RecordedValueJustPressed.GetHashCode()
                    + Type.GetHashCode();
        }

        /// <summary>
        /// All writes 2 booleans then 2 floats, 10 bytes with BinaryWriter; TriggersOnly writes 2
        /// bytes and ValuesOnly writes 8. No Type marker is written.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            if (Type == RecordType.All || Type == RecordType.TriggersOnly)
            {
                writer.Write(RecordedIsTriggered);
                writer.Write(RecordedIsJustTriggered);
            }
            if (Type == RecordType.All || Type == RecordType.ValuesOnly)
            {
                writer.Write(RecordedValue);
                writer.Write(RecordedValueJustPressed);
            }
        }

        /// <summary>
        /// Reads in Write's order; a Type mismatch shifts every later read in the stream.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            if (Type == RecordType.All || Type == RecordType.TriggersOnly)
            {
                RecordedIsTriggered = reader.ReadBoolean();
                RecordedIsJustTriggered = reader.ReadBoolean();
            }
            if (Type == RecordType.All || Type == RecordType.ValuesOnly)
            {
                RecordedValue = reader.ReadSingle();
                RecordedValueJustPressed = reader.ReadSingle();
            }
        }
    }
}
