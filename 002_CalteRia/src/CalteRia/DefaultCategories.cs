namespace CalteRia
{
    /// <summary>
    /// The editor's property categories that class-specific ones are named after ("Class -
    /// Billboard", "Instance - Billboard"): class-wide settings and per-instance settings.
    /// </summary>
    public static class DefaultCategories
    {
        public const string CLASS = "Class";
        public const string INSTANCE = "Instance";
    }
}
