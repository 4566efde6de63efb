/*
 * Stores one on/off flag per custom-game setting, indexed by the setting's enum value. The flags
 * can be turned into a ';'-separated string of active names and parsed back, rendered as
 * colour-tagged summary text, copied from another profile, or saved and loaded as a versioned list
 * of name/value pairs. Loading matches settings by name, not by position.
 */
using System;
using System.IO;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using CalteRia.Context;

namespace Paris.Game.System
{
    public class CustomGameProfile
    {
        public const int VERSION = 2;

        /// <summary>
        /// Every loop over settings casts 0..SETTING_COUNT-1 to the enum, so this count must equal
        /// the number of settings.
        /// </summary>
        const int SETTING_COUNT = 11;

        public static readonly Color ENABLED_TEXT_COLOR = Color.White;
        public static readonly Color DISABLED_TEXT_COLOR = new Color(110, 110, 127);
        public const float DISABLED_ICON_OPACITY = 0.5f;

        /// <summary>
        /// Index i holds the flag for the setting whose integer value is i; all flags start false.
        /// </summary>
        bool[] _settingValues = new bool[SETTING_COUNT];

        public virtual void Reset()
        {
            for (int i = 0; i < _settingValues.Length; ++i)
            {
                _settingValues[i] = false;
            }
        }

        public bool IsActive(CustomGameSetting setting)
        { 
            return _settingValues[(int)setting];
        }

        public void SetValue(CustomGameSetting setting, bool value)
        {
            _settingValues[(int)setting] = value;
        }

        public string GetDataString()
        {
            string val = "";

            // Active settings are joined in enum order with a single ';' and no trailing
            // separator. With no setting active, the result is "".
            for (CustomGameSetting setting = (CustomGameSetting)0; (int)setting < SETTING_COUNT; ++setting)
            {
                if (IsActive(setting))
                {
                    val += ((val.Length > 0) ? ";" : "") + setting.ToString();
                }
            }

            return val;
        }

        public void ParseDataString(string str)
        {
            // The string is split first and the flags are cleared after, so any setting not named
            // in the string ends up false. An empty string yields one empty token, which fails to
            // parse and changes nothing.
            string[] settingTokens = str.Split(';');
            Reset();

            for (int i = 0; i < settingTokens.Length; ++i)
            {
                CustomGameSetting setting;
                if (Enum.TryParse<CustomGameSetting>(settingTokens[i], out setting))
                {
                    _settingValues[(int)setting] = true;
                }
            }
        }

        public string GetSummaryDisplayText()
        {
            string text = "";
            // Each setting gets one line: a colour tag (white if active, grey if not), the
            // localised name, then a tag back to white so following text is unaffected.
            for (CustomGameSetting setting = (CustomGameSetting)0; (int)setting < SETTING_COUNT; ++setting)
            {
                text += "["+
                    "color="+(IsActive(setting)? 
                    ColorHelper.ToHexColorString(ENABLED_TEXT_COLOR): 
                    ColorHelper.ToHexColorString(DISABLED_TEXT_COLOR))+ "]"
                    +CustomGameConfig.GetSettingName(setting)
                    +"["+"color="+ ColorHelper.ToHexColorString(Color.White) + "]"
                    + "\n"
                    ;
            }
            return text;
        }

        public virtual void CopyFrom(CustomGameProfile other)
        {
            // Assumes both arrays have SETTING_COUNT entries, which holds because every profile
            // allocates that size.
            for (int i = 0; i < _settingValues.Length; ++i)
            {
                _settingValues[i] = other._settingValues[i];
            }
        }

        public virtual void Read(BinaryReader reader)
        {
            int ver = reader.ReadInt32();

            // Data older than version 2 holds no settings after the version number, so the flags
            // are left as they were.
            if (ver < 2)
            {
                return;
            }

            // Flags are not cleared first, so a setting missing from the stream keeps its current
            // value.
            int customIcons = reader.ReadInt32();
            for (int i = 0; i < customIcons; ++i)
            {
                String name = reader.ReadString();
                bool isOn = reader.ReadBoolean();
                CustomGameSetting setting;

                // An unknown name is skipped, but its string and bool have already been read, so
                // the stream stays aligned for the next pair.
                if (Enum.TryParse<CustomGameSetting>(name, out setting))
                {
                    _settingValues[(int)setting] = isOn;
                }
            }
        }

        public virtual void Write(BinaryWriter writer)
        {
            // Layout: version, count, then one (name, bool) pair per setting, as Read expects.
            writer.Write(VERSION);

            writer.Write((Int32)SETTING_COUNT);
            for (CustomGameSetting i = 0; (int)i < SETTING_COUNT; ++i)
            {
                // String concatenation calls the enum's ToString, so the name is written rather
                // than the number, and Read can match it with Enum.TryParse.
                writer.Write("" + i);
                writer.Write(_settingValues[(int)i]);
            }
        }
    }
}
