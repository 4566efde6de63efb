/*
 * Unlocks an achievement once a saved stat reaches a required count, and while it is locked
 * reports progress as "value/requirement"; otherwise both checks defer to the base class.
 */
using CalteRia.Save;
using Paris;

namespace CalteRia.System.Achievements
{
    public class StatAchievementInfo : AchievementInfo
    {
        private StatID _statId = StatID.Count;
        protected int _requirement = 0;

        public StatAchievementInfo(string id, StatID statId, int requirement, bool hidden = false) : base(id, hidden)
        {
            _statId = statId;
            _requirement = requirement;
        }

        /// <summary>
        /// Formats the threshold as the stat's registered ID, a colon, then the requirement.
        /// </summary>
        public override string EpicStatTresholds => $"{StatsManagerBase.Singleton.StatInfo[(int)_statId].ID}:{_requirement}";

        public override bool DoCheck(StatsAchievementsSave save)
        {
            int stat = (int)save.Stats[(int)_statId].GetValue();
            // Meeting the requirement succeeds outright; otherwise the base check still decides.
            if (stat >= _requirement) return true;
            return (base.DoCheck(save));
        }

        public override string GetStateString(StatsAchievementsSave save)
        {
            if (save.AchievementLockState[ID] == LockState.Locked)
            {
                int value = (int)save.Stats[(int)_statId].GetValue();
                // Clamping keeps the display in range, so a stat of 15 against a requirement of 10
                // shows "10/10", and a negative stat shows "0/10".
                value = ParisMath.Clamp(value, 0, _requirement);
                return $"{value}/{_requirement}";
            }
            return (base.GetStateString(save));
        }
    }
}
