namespace Paris.Game.Data
{
    /// <summary>
    /// The credits, in the order CreditsMenu rolls them.
    /// </summary>
    public static class CreditsData
    {
        /// <summary>
        /// One credits entry: a category title (a section title when SectionStart) and the names
        /// listed under it.
        /// </summary>
        public class CreditInfo
        {
            public string Category { get; }
            public string[] Names { get; }
            public bool SectionStart { get; }

            public CreditInfo(string category, string[] names, bool sectionStart = false)
            {
                Category = category;
                Names = names;
                SectionStart = sectionStart;
            }
        }

        /// <summary>
        /// A block of legal lines, set tighter than the names, with no category title.
        /// </summary>
        public class CreditInfoLegal : CreditInfo
        {
            public string[] Legal { get; }

            public CreditInfoLegal(params string[] legal) : base(null, null)
            {
                Legal = legal;
            }
        }

        /// <summary>
        /// The credits entries are game data not entered here; until they are, the roll is
        /// empty.
        /// </summary>
        public static readonly CreditInfo[] TEAM = new CreditInfo[0];
    }
}
