/*
 * Wraps an input action so that trigger and value queries can be answered from RecordedData
 * instead of live input. Record samples live input into a caller-supplied data object, and
 * Playback copies a data object into RecordedData. UseRecordedData switches the overrides between
 * the two sources. RecordType decides which fields move, and both calls assert that the caller's
 * data has the same Type.
 */
using CalteRia;
using CalteRia.Context;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Paris.System.Input
{
    [ParisSerializable]
    public class RecordableInputAction : InputAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public bool UseRecordedData { protected get; set; } = false;
        [Browsable(false)]
        [XmlIgnore]
        public RecordableInputActionData RecordedData { get; set; } = new RecordableInputActionData(RecordType.TriggersOnly);

        public RecordableInputAction() { }

        protected override bool IsTriggered(ParisInputType controllerType, InputData.ComboGroup comboGroupIndex)
        {
            if (UseRecordedData)
                return RecordedData.RecordedIsTriggered;
            else
                return base.IsTriggered(controllerType, comboGroupIndex);
        }

        public override bool IsJustTriggered(ParisInputType controllerType)
        {
            if (UseRecordedData)
                return RecordedData.RecordedIsJustTriggered;
            else
                return base.IsJustTriggered(controllerType);
        }

        /// <summary>
        /// In recorded mode smooth is ignored, and justPressed picks one of the two stored values.
        /// </summary>
        public override float GetValue(ParisInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (UseRecordedData)
                return justPressed ? RecordedData.RecordedValueJustPressed : RecordedData.RecordedValue;
            else
                return base.GetValue(controllerType, justPressed, smooth);
        }

        /// <summary>
        /// Writes into data, not into RecordedData. The base calls read live input past the
        /// recorded overrides.
        /// </summary>
        public void Record(ParisInputType controllerType, RecordableInputActionData data)
        {
            Assert.Throw(RecordedData.Type == data.Type, "RecordableInputAction.Record is trying to record data of a different Type than its own.");
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.TriggersOnly)
            {
                data.RecordedIsTriggered = IsTriggered(controllerType);
                data.RecordedIsJustTriggered = base.IsJustTriggered(controllerType);
            }
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.ValuesOnly)
            {
                data.RecordedValue = base.GetValue(controllerType, false);
                data.RecordedValueJustPressed = base.GetValue(controllerType, true);
            }
        }

        /// <summary>
        /// Only the fields of the shared Type are copied; the rest of RecordedData keeps its
        /// earlier values.
        /// </summary>
        public void Playback(RecordableInputActionData data)
        {
            Assert.Throw(RecordedData.Type == data.Type, "RecordableInputAction.Playback is trying to playback data of a different Type than its own.");
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.TriggersOnly)
            {
                RecordedData.RecordedIsTriggered = data.RecordedIsTriggered;
                RecordedData.RecordedIsJustTriggered = data.RecordedIsJustTriggered;
            }
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.ValuesOnly)
            {
                RecordedData.RecordedValue = data.RecordedValue;
                RecordedData.RecordedValueJustPressed = data.RecordedValueJustPressed;
            }
        }
    }
}
