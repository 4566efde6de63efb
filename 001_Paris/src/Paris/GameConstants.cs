namespace Paris
{
    /// <summary>
    /// Contains constant information about the game, like company or project names.
    /// </summary>
    public class GameConstants
    {
        /// <summary>
        /// The project's name.
        /// </summary>
        public const string PROJECT_NAME = "TMNT";

        /// <summary>
        /// The company's name.
        /// </summary>
        public const string COMPANY_NAME = "Example Studio";
    }
}
