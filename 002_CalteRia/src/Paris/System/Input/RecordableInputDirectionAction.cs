/*
 * Extends a four-way direction action so that its Up, Down, Left and Right sub-actions can be
 * recorded and replayed as analog values. After Init, RecordedData references the sub-actions' own
 * RecordedData objects, retyped as ValuesOnly. Whatever Playback copies into the sub-actions is
 * therefore visible through it. UseRecordedData forwards one switch to the four sub-actions, and
 * Write and Read stream the directions in a fixed order. The asserts check that each sub-action is
 * a RecordableInputAction.
 */
using CalteRia;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Paris.System.Input
{
    public class RecordableInputDirectionActionData : IEquatable<RecordableInputDirectionActionData>
    {
        public RecordableInputActionData Up { get; set; } = null;
        public RecordableInputActionData Down { get; set; } = null;
        public RecordableInputActionData Left { get; set; } = null;
        public RecordableInputActionData Right { get; set; } = null;

        public RecordableInputDirectionActionData()
        {
            // A free-standing set for a caller to record into or read into, all ValuesOnly to
            // match the sub-actions after Init.
            Up = new RecordableInputActionData(RecordType.ValuesOnly);
            Down = new RecordableInputActionData(RecordType.ValuesOnly);
            Left = new RecordableInputActionData(RecordType.ValuesOnly);
            Right = new RecordableInputActionData(RecordType.ValuesOnly);
        }

        public RecordableInputDirectionActionData(RecordableInputDirectionAction dirAction)
        {
            Assert.Throw(
                dirAction.Up.Action is RecordableInputAction && dirAction.Down.Action is RecordableInputAction && dirAction.Left.Action is RecordableInputAction && dirAction.Right.Action is RecordableInputAction,
                "Bad action setup in RecordableInputDirectionActionData");
            // These are the sub-actions' own objects, so setting Type below also retypes each
            // action's RecordedData. After that, its Record and Playback accept only ValuesOnly
            // data.
            Up = (dirAction.Up.Action as RecordableInputAction).RecordedData;
            Down = (dirAction.Down.Action as RecordableInputAction).RecordedData;
            Left = (dirAction.Left.Action as RecordableInputAction).RecordedData;
            Right = (dirAction.Right.Action as RecordableInputAction).RecordedData;
            Up.Type = RecordType.ValuesOnly;
            Down.Type = RecordType.ValuesOnly;
            Left.Type = RecordType.ValuesOnly;
            Right.Type = RecordType.ValuesOnly;
        }

        public static bool operator ==(RecordableInputDirectionActionData a, RecordableInputDirectionActionData b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(RecordableInputDirectionActionData a, RecordableInputDirectionActionData b)
        {
            return !a.Equals(b);
        }

        public bool Equals(RecordableInputDirectionActionData other)
        {
            // Uses the overloaded == of RecordableInputActionData, so directions compare by value;
            // a null direction on either side throws.
            return Up == other.Up && Down == other.Down && Left == other.Left && Right == other.Right;
        }

        public override bool Equals(object obj)
        {
            return (obj is RecordableInputDirectionActionData) ? Equals((RecordableInputDirectionActionData)obj) : false;
        }

        public override int GetHashCode()
        {
            return Up.GetHashCode() + Down.GetHashCode() + Left.GetHashCode() + Right.GetHashCode();
        }

        /// <summary>
        /// Order is Up, Down, Left, Right; with ValuesOnly each writes 8 bytes, 32 in all, and Read
        /// must follow the same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            Up.Write(writer);
            Down.Write(writer);
            Left.Write(writer);
            Right.Write(writer);
        }

        public void Read(BinaryReader reader)
        {
            Up.Read(reader);
            Down.Read(reader);
            Left.Read(reader);
            Right.Read(reader);
        }
    }

    [ParisSerializable]
    public class RecordableInputDirectionAction : InputDirectionAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public RecordableInputDirectionActionData RecordedData { get; set; } = null;

        public RecordableInputDirectionAction() { }

        bool _useRecordedData = false;
        [Browsable(false)]
        [XmlIgnore]
        public bool UseRecordedData
        {
            protected get
            {
                return _useRecordedData;
            }
            // The value is stored before the assert and then copied to each of the four
            // sub-actions.
            set
            {
                _useRecordedData = value;
                Assert.Throw(Up.Action is RecordableInputAction && Down.Action is RecordableInputAction && Left.Action is RecordableInputAction && Right.Action is RecordableInputAction, "Bad action setup in RecordableInputDirectionAction.UseRecordedData.");
                (Up.Action as RecordableInputAction).UseRecordedData = _useRecordedData;
                (Down.Action as RecordableInputAction).UseRecordedData = _useRecordedData;
                (Left.Action as RecordableInputAction).UseRecordedData = _useRecordedData;
                (Right.Action as RecordableInputAction).UseRecordedData = _useRecordedData;
            }
        }

        public override void Init()
        {
            // base.Init runs first; the data object is then built from the four sub-actions.
            base.Init();
            RecordedData = new RecordableInputDirectionActionData(this);
        }

        /// <summary>
        /// Each direction in data must share the Type of the matching sub-action's RecordedData,
        /// which is ValuesOnly after Init, or that sub-action's assert fires.
        /// </summary>
        public void Record(ParisInputType controllerType, RecordableInputDirectionActionData data)
        {
            (Up.Action as RecordableInputAction).Record(controllerType, data.Up);
            (Down.Action as RecordableInputAction).Record(controllerType, data.Down);
            (Left.Action as RecordableInputAction).Record(controllerType, data.Left);
            (Right.Action as RecordableInputAction).Record(controllerType, data.Right);
        }

        /// <summary>
        /// Copies each direction into the sub-action's RecordedData, which this action's
        /// RecordedData also references after Init.
        /// </summary>
        public void Playback(RecordableInputDirectionActionData data)
        {
            (Up.Action as RecordableInputAction).Playback(data.Up);
            (Down.Action as RecordableInputAction).Playback(data.Down);
            (Left.Action as RecordableInputAction).Playback(data.Left);
            (Right.Action as RecordableInputAction).Playback(data.Right);
        }
    }
}
