/*
 * Character select messages: selection moves, confirm or cancel for characters and palettes,
 * continue actions, and Custom.
 */
namespace Paris.Game.Menu.Control;

public enum CharacterSelectionContextMessage
{
    MoveSelection = 0,
    ConfirmCharacterSelection = 1,
    CancelCharacterSelection = 2,
    MoveContinueSelection = 3,
    ContinueAction = 4,
    ConfirmUseContinue = 5,
    PaletteSelection = 6,
    ConfirmPaletteSelection = 7,
    CancelPaletteSelection = 8,
    Custom = 9,
}
