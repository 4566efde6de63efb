/*
 * Achievement tied to the AchBiggestFan stat. The updater counts every entry with a non-null,
 * non-empty list in both the to-reveal and the unlocked side-mission NPC collections. It raises
 * the stat by any positive gap only.
 */
using CalteRia;
using CalteRia.System.Achievements;

namespace Paris.Game.System.Achievements;
public class BiggestFanAchievementInfo : StatAchievementInfo
{
	public BiggestFanAchievementInfo(string id) : base(id, StatID.AchBiggestFan, 10)
	{
	}

	public static void UpdateBiggestFanAchievement(SaveGame save)
	{
		if (save == null || !save.IsLocal) {
			return;
		}

		var totalCameos = 0;
		foreach (var cameo in save.UnlockedSideMissionNPCsToReveal) {
			if (cameo.Value != null && cameo.Value.Count > 0) {
				totalCameos++;
			}
		}
		foreach (var cameo in save.UnlockedSideMissionNPCs) {
			if (cameo.Value != null && cameo.Value.Count > 0) {
				totalCameos++;
			}
		}

		// For example, a total of 6 against a stored 4 increments the stat by 2, while a total of
		// 3 leaves it unchanged.
		var delta = totalCameos - (int)save.Stats[(int)StatID.AchBiggestFan].GetValue();
		if (delta > 0) {
			StatsManagerBase.Singleton.IncrementStatForSave(save, (int)StatID.AchBiggestFan, delta);
		}
	}
}
