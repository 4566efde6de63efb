/*
 * Achievement on the AchMultitasker stat. For a local save, it raises the stat to the number of
 * completed side missions when that number is higher than the stored value.
 */
using CalteRia;
using CalteRia.System.Achievements;

namespace Paris.Game.System.Achievements;
public class MultitaskerAchievementInfo : StatAchievementInfo
{
	public MultitaskerAchievementInfo(string id) : base(id, StatID.AchMultitasker, 5)
	{
	}

	public static void UpdateMultitaskerAchievement(SaveGame save)
	{
		if (save == null || !save.IsLocal) {
			return;
		}

		var completedMissions = save.CompletedSideMissions.Count;
		var delta = completedMissions - (int)save.Stats[(int)StatID.AchMultitasker].GetValue();
		if (delta > 0) {
			StatsManagerBase.Singleton.IncrementStatForSave(save, (int)StatID.AchMultitasker, delta);
		}
	}
}
