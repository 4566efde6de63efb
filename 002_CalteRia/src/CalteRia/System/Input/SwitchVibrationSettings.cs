/*
 * A serializable list of vibration names. AlreadyInList compares after lowering both sides, so
 * "Rumble.bin" and "rumble.BIN" count as the same entry.
 */
using System;
using System.Collections.Generic;

namespace CalteRia.System.Input
{
    [ParisSerializable()]
    public class SwitchVibrationSettings
    {
        List<string> m_vibrations = new List<string>();
        public List<string> Vibrations
        {
            get { return this.m_vibrations; }
            set { this.m_vibrations = value; }
        }

        public bool AlreadyInList(string filename)
        {
            foreach (string str in Vibrations)
            {
                if (str.ToLower() == filename.ToLower())
                    return true;
            }
            return false;
        }
    }
}
