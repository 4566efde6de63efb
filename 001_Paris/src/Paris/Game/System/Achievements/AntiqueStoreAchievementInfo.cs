/*
 * Achievement tied to the AchantiqueStore stat. The static updater counts the side missions that
 * have at least one picked-up collectible. It raises the stat only by the positive difference, so
 * repeated calls add nothing and the stat never drops.
 */
using CalteRia;
using CalteRia.System.Achievements;

namespace Paris.Game.System.Achievements;
public class AntiqueStoreAchievementInfo : StatAchievementInfo
{
	public AntiqueStoreAchievementInfo(string id) : base(id, StatID.AchantiqueStore, 5)
	{
	}

	public static void UpdateAntiqueStoreAchievement(SaveGame save)
	{
		// Missing or non-local saves are left untouched.
		if (save == null || !save.IsLocal) {
			return;
		}

		var totalMissions = 0;
		foreach (var coll in save.PickedUpSideMissionCollectibles) {
			if (coll.Value.Count > 0) {
				totalMissions++;
			}
		}
		var delta = totalMissions - (int)save.Stats[(int)StatID.AchantiqueStore].GetValue();
		if (delta > 0) {
			StatsManagerBase.Singleton.IncrementStatForSave(save, (int)StatID.AchantiqueStore, delta);
		}
	}
}
