using System;
using CalteRia.Menu.Control;
using Paris.Game.System;

namespace Paris.Game
{
    public static partial class ParisCheats
    {
        /// <summary>
        /// Adds the game's cheats (CheatType) to the cheat menu after the engine's; runs once, after
        /// CheatManager.Init. A valued cheat lists its values, an action has no options, and the
        /// others are OFF/ON.
        /// </summary>
        public static void Init()
        {
            for (CheatType cheat = (CheatType)(int)Syriren.Cheats.Count; cheat < CheatType.Count; cheat++)
            {
                CheatManager.Singleton.AddCheat((int)cheat, cheat.ToString(), GetOptions(cheat));
            }
        }

        private static string[] GetOptions(CheatType cheat)
        {
            switch (cheat)
            {
                case CheatType.VirtualButtons: return Enum.GetNames(typeof(VirtualButtonsCheatValues));
                case CheatType.CameraBlockDebug: return Enum.GetNames(typeof(DebugCam));
                case CheatType.SurvivalArenaForceModifier: return Enum.GetNames(typeof(SurvivalInfo.ArenaModifier));
                case CheatType.AddCoopPlayer:
                case CheatType.RemoveCoopPlayer:
                case CheatType.SurvivalAddCrystalShards:
                case CheatType.SurvivalIncrementLevel:
                case CheatType.CHEAT_CHALLENGE_COMPLETE:
                case CheatType.CHEAT_CHALLENGE_RESET:
                    return null;
                default: return CheatSelectionItem.OFF_ON;
            }
        }
    }
}
