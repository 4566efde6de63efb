/*
 * Defines the game's achievement table as one static array of AchievementInfo entries, keyed by
 * the string name of an AchievementID enum value. Story-progression entries pair an ID with a
 * stage name such as "Stage05", or "All" for the season entry. Stat entries pair an ID with a
 * StatID and a count. Plain entries carry only a boolean. CompleteCast and BiggestFan use
 * dedicated subclasses that take nothing but the ID. ValidateAchievements takes no arguments and
 * has an empty body.
 */
using CalteRia;
using CalteRia.Graphics.Animations;
using CalteRia.System.Achievements;
using Paris.Game.System.Achievements;

namespace Paris.Game.Data
{
    /// <summary>
    /// Static holder that is never instantiated; ACHIEVEMENTS is built by static initialization
    /// before its first use.
    /// </summary>
    public static class AchievementData
    {
        /// <summary>
        /// Each key comes from ToString on an AchievementID member, so renaming an enum member
        /// changes the string stored here. The section headings group entries only in the source;
        /// entries in one section carry both true and false flags, so the flag cannot be read from
        /// the section an entry sits in.
        /// </summary>
        public static AchievementInfo[] ACHIEVEMENTS = new AchievementInfo[]
        {
            // ---[ SEASON ACHIEVEMENTS ]---
            new StoryProgressionAchievementInfo(AchievementID.SpecialReport.ToString(),   "Stage01"),
            new StoryProgressionAchievementInfo(AchievementID.PipedPieper.ToString(),     "Stage05"),
            new StoryProgressionAchievementInfo(AchievementID.Buffoons.ToString(),        "Stage07"),
            new StoryProgressionAchievementInfo(AchievementID.EmpireStrikes.ToString(),   "Stage11"),
            new StoryProgressionAchievementInfo(AchievementID.WhosGoingTo.ToString(),     "Stage13"),
            new StoryProgressionAchievementInfo(AchievementID.CompleteSeason.ToString(),  "All"),

            // ---[ MAIN ACHIEVEMENTS ]---
            new CompleteCastAchievementInfo(AchievementID.CompleteCast.ToString()),

            new AchievementInfo(AchievementID.ClassicCouch.ToString(), false),
            new AchievementInfo(AchievementID.LikeTheOldDays.ToString(), false),
            new AchievementInfo(AchievementID.MasterOfOne.ToString(), false),
            new AchievementInfo(AchievementID.MostFearsome.ToString(), false),
            new StatAchievementInfo(AchievementID.Teamwork.ToString(), StatID.RevivedTeamCharacters, 10, false),
            new AchievementInfo(AchievementID.KindBrother.ToString(), false),
            new AchievementInfo(AchievementID.SharingIsCaring.ToString(), false),
            new BiggestFanAchievementInfo(AchievementID.BiggestFan.ToString()),
            new StatAchievementInfo(AchievementID.Multitasker.ToString(), StatID.KillsMade, 5, false),

            // ---[ HIDDEN ACHIEVEMENTS ]---
            new AchievementInfo(AchievementID.BewareLawbreakers.ToString(), true),
            new StatAchievementInfo(AchievementID.Elephant.ToString(), StatID.HitsTaken, 200, false),
            new AchievementInfo(AchievementID.Ineffective.ToString(), true),
            new AchievementInfo(AchievementID.ButtonMasher.ToString(), true),
            new AchievementInfo(AchievementID.AB.ToString(), true),
            new StatAchievementInfo(AchievementID.Mode7.ToString(), StatID.MapGridsVisitedInLevel, 16, true),
            new AchievementInfo(AchievementID.Cowabunga.ToString(), false),
            new AchievementInfo(AchievementID.ComeOn.ToString(), true),
            new AchievementInfo(AchievementID.WhoNeedsADock.ToString(), true),

            new StatAchievementInfo(AchievementID.PizzaTime.ToString(), StatID.ComboFinishes, 20, false),
            new StatAchievementInfo(AchievementID.AntiqueStore.ToString(), StatID.MenuNavigationBackAmount, 5, false),
            new StatAchievementInfo(AchievementID.NoNeedMutagen.ToString(), StatID.PickupsRejected, 7, false),
            new AchievementInfo(AchievementID.GettingAlong.ToString(), true),
            new StatAchievementInfo(AchievementID.ReturnSender.ToString(), StatID.AttacksReceivedFromProjectiles, 10, false),
            new AchievementInfo(AchievementID.SplinterOnSquizzedTail.ToString(), true),
            new AchievementInfo(AchievementID.AC_MiniGameBalloonWin.ToString(), true),
            new AchievementInfo(AchievementID.Serendipity.ToString(), true),
            new AchievementInfo(AchievementID.WeHaveItFrozen.ToString(), true),
        };


        // ---[ METHODS ]---
        public static void ValidateAchievements()
        {
        }
    }
}
