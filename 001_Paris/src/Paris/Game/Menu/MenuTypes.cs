/*
 * Menu enums; FilterSelectionPlayer names carry an underscore because C# identifiers can't begin
 * with a digit.
 */
namespace Paris.Game.Menu;

public enum CharacterSelectMode
{
    CharacterSelectMenu = 0,
    WorldMap = 1,
    Game = 2,
}

public enum FilterSelectionDifficulty
{
    All = 0,
    Easy = 1,
    Normal = 2,
    Hard = 3,
}

public enum FilterSelectionPlayer
{
    _All = 0,
    _1P = 1,
    _2PPlus = 2,
    _4PPlus = 3,
}
