/*
 * HUD contract exposing a RadicalModeHUD, and power level popup kinds.
 */
namespace Paris.Game.HUD;

public interface IHUDWithRadicalModeHUD
{
    RadicalModeHUD RadicalModeHUD { get; }
}

public enum PowerLevelPopupInfoType
{
    PowerLevel = 0,
    SurvivalPowerLevel = 1,
    SurvivalPerkReward = 2,
}
