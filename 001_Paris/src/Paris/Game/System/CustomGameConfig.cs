/*
 * Keeps the custom-game settings in two profiles: a local one that is written to and read from a
 * binary stream, and an active one that IsActive consults, but only while the game is in custom
 * game mode. Static helpers report which settings conflict with each other and look up each
 * setting's icon animation name, its localised name and its description.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.System.Localisation;
using CalteRia.Graphics;
using CalteRia.Controller;
using CalteRia.Scene;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.Actor;

namespace Paris.Game.System
{
    public class CustomGameConfig
    {
        public const int VERSION = 1;

        #region Static Members
        CustomGameProfile _localProfile = new CustomGameProfile();
        CustomGameProfile _activeProfile = new CustomGameProfile();

        /// <summary>
        /// Each pair is unordered: IsIncompatibleSetting checks both orders, so listing a pair once
        /// covers both directions.
        /// </summary>
        static readonly Tuple<CustomGameSetting, CustomGameSetting>[] INCOMPATIBLE_SETTING_PAIRS = new[] { 
				Tuple.Create(CustomGameSetting.OldSchoolSuper, CustomGameSetting.RadicalModeAndExtraNP),
				Tuple.Create(CustomGameSetting.OldSchoolSuper, CustomGameSetting.KeepNinjaPowerWhenHit),
		};

        public static readonly String CUSTOM_GAME_ICON_ANIMATION_PATH = @"2d\Animations\Menu\Common\Icons\Icons";
        /// <summary>
        /// Indexed by the setting's integer value in GetSettingIconAnimation, so entry order must
        /// match the enum order, one name per setting.
        /// </summary>
        static readonly String[] CUSTOM_GAME_ICON_NAMES = { 
				"CxFreeplay",
				"CxRadical",
				"CxSamepicks",
				"CxKeepnp",
				"CxOssuper",
				"CxNotaunt",
				"CxNorevive",
				"CxFastenemies",
				"CxExplodingenemies",
				"CxTougherenemies",
				"CxAggressiveenemies",
		};

        private static CustomGameConfig _singleton = null;
        public static CustomGameConfig Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new CustomGameConfig();
                }
                return _singleton;
            }
        }
        #endregion

        #region Properties / Indexes
        public CustomGameProfile LocalProfile
        {
            get { return _localProfile; }
        }
        public CustomGameProfile ActiveProfile
        {
            get { return _activeProfile; }
        }
        #endregion

        #region Methods
        public void Reset()
        {
            LocalProfile.Reset();
            ActiveProfile.Reset();
        }

        /// <summary>
        /// Outside custom game mode this returns false for every setting, whatever the active
        /// profile holds.
        /// </summary>
        public bool IsActive(CustomGameSetting setting)
        {
            if (!GameInfo.Singleton.IsCustomGameMode)
            {
                return false;
            }

            return ActiveProfile.IsActive(setting);
        }


        /// <summary>
        /// Only the local profile is persisted; the active profile is never read from or written to
        /// the stream here.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            LocalProfile.Read(reader);
        }

        public void Write(BinaryWriter writer)
        {
            LocalProfile.Write(writer);
        }

        /// <summary>
        /// A setting is never incompatible with itself. Otherwise the pair list is scanned in both
        /// orders, so (OldSchoolSuper, KeepNinjaPowerWhenHit) and the reverse both return true.
        /// </summary>
        public static bool IsIncompatibleSetting(CustomGameSetting a, CustomGameSetting b)
        {
            if (a == b)
            {
                return false;
            }

            foreach (var pair in INCOMPATIBLE_SETTING_PAIRS)
            {
                if (pair.Item1 == a && pair.Item2 == b || pair.Item1 == b && pair.Item2 == a)
                {
                    return true;
                }
            }

            return false;
        }

        public static String GetSettingIconAnimation(CustomGameSetting setting, bool enabled)
        {
            // The setting's icon base name gets "On" or "Off" appended, depending on enabled.
            return CUSTOM_GAME_ICON_NAMES[(int)setting] + (enabled ? "On" : "Off");
        }

        public static String GetSettingName(CustomGameSetting setting)
        {
            // The key is "customGame" followed by the enum name. A negative index means the key is
            // not in the string table, and the raw enum name is shown instead.
            int locId = LocManager.Singleton.GetStringIndex("customGame" + setting);
            if (locId < 0)
                return setting.ToString();
            return LocManager.Singleton.GetString(locId);
        }

        public static String GetSettingDescription(CustomGameSetting setting)
        {
            // Same lookup with the "customGameDesc" prefix, also falling back to the enum name.
            int locId = LocManager.Singleton.GetStringIndex("customGameDesc" + setting);
            if (locId < 0)
                return setting.ToString();
            return LocManager.Singleton.GetString(locId);
        }
        #endregion
    }
}
