namespace CalteRia.System.Localisation
{
    /// <summary>
    /// The game's languages for LocManager.Init, in the order of the Languages enum: code names
    /// (as enum names), the names shown in the options and the locales.
    /// </summary>
    public static class LocData
    {
        public static readonly string[] LANGUAGES =
        {
            "English", "French", "Japanese", "German", "Spanish", "Italian", "PortugueseBR", "Korean", "ChineseTrad",
        };

        public static readonly string[] LANGUAGES_NAMES =
        {
            "English", "Français", "日本語", "Deutsch", "Español", "Italiano", "Português (Brasil)", "한국어", "繁體中文",
        };

        public static readonly string[] LANGUAGES_LOCALES =
        {
            "en-US", "fr-FR", "ja-JP", "de-DE", "es-ES", "it-IT", "pt-BR", "ko-KR", "zh-TW",
        };
    }
}
