using CalteRia.Audio;

namespace Paris.Game.Menu
{
    /// <summary>
    /// Sounds shared by the menus.
    /// </summary>
    public static class MenuSounds
    {
        /// <summary>
        /// Moving the selection.
        /// </summary>
        public static readonly SoundID Select = new SoundID("Menus\\MainMenu_Move");
        public static readonly SoundID Confirm = new SoundID("Menus\\MainMenu_Confirm");
        /// <summary>
        /// An action that is not allowed; the menus' back sound.
        /// </summary>
        public static readonly SoundID Denied = new SoundID("Menus\\MainMenu_Back");
    }
}
