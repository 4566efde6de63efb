/*
 * Groups Platforms flag values into named sets (PC, mobile, all devices, cross-play groups), holds
 * the current device and per-set lobby-code letter ranges, and maps a platform to an icon name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using Paris.System;
using Paris.System.Helper;
using System;

namespace CalteRia
{
    public static class PlatformsExtraInfo
    {
        public const Platforms PCPlatforms =
            Platforms.Steam | Platforms.Epic;

        public const Platforms MobilePlatforms = Platforms.Android | Platforms.iOS;

        /// <summary>
        /// Every platform value named in this file, combined into one mask.
        /// </summary>
        public const Platforms Devices = PCPlatforms |
                                              PlatformsExtraInfo.MobilePlatforms |
                                              Platforms.NintendoSwitch |
                                              Platforms.PS4 | Platforms.PS5 | Platforms.XboxOne;

        public const Platforms CrossPlatformSupport = PlatformsExtraInfo.PCPlatforms | Platforms.NintendoSwitch;

        /// <summary>
        /// Mutable at run time; starts as iOS.
        /// </summary>
        public static Platforms CurrentDevice = Platforms.iOS;
        public static readonly Platforms[] NormalCrossPlay = { PCPlatforms, Platforms.PS4 | Platforms.PS5, MobilePlatforms };

        public static bool CurrentPlatformSupportsCrossPlay
        {
            get
            {
                // Fixed to false regardless of CurrentDevice.
                return false;
            }
        }

        public struct PlatformLobbyCodeRangeInfo
        {
            public Platforms Platform { get; private set; }
            public char CodeRangeEnd { get; private set; }

            public PlatformLobbyCodeRangeInfo(Platforms platform, char end)
            {
                Platform = platform;
                CodeRangeEnd = end;
            }
        }

        /// <summary>
        /// Each entry pairs a platform mask with the last letter of its code range; end letters
        /// ascend H, M, X in array order.
        /// </summary>
        public static readonly @PlatformLobbyCodeRangeInfo[] LobbyCodeRanges =
        {
            new PlatformLobbyCodeRangeInfo(PlatformsExtraInfo.CrossPlatformSupport, 'H'),
            new PlatformLobbyCodeRangeInfo(PlatformsExtraInfo.MobilePlatforms, 'M'),
            new PlatformLobbyCodeRangeInfo(Platforms.NintendoSwitch, 'X'),
        };

        public static string GetPlatformIcon(Platforms platform)
        {
            bool isConsole = false;

            // Any overlap with Steam or Epic counts as PC, so a mixed mask such as Steam | PS4
            // returns "PC" before the console cases are checked.
            if ((platform & PCPlatforms) != 0)
            {
                // isConsole is false, so this branch is skipped and every PC mask yields "PC".
                if (isConsole)
                {
                    if ((platform & Platforms.Steam) != 0)
                        return "Steam";
                    else
                    if ((platform & Platforms.Epic) != 0)
                        return "Epic";
                }

                return "PC";
            }
            else
            {
                // Only exact single values match; a combined mask like PS4 | PS5 falls through.
                switch (platform)
                {
                    case Platforms.PS4:
                    case Platforms.PS5:
                        return "Console";

                    case Platforms.NintendoSwitch:
                        return "Console";

                    case Platforms.XboxOne:
                        return "Console";
                }
            }

            // Reached for any value not matched above, such as Android or iOS, which therefore
            // return "Epic".
            return "Epic";
        }
    }
}
