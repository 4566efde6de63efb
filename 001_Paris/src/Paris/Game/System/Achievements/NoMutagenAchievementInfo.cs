/*
 * Achievement on the AchnoMutagen stat. Init sets the requirement from the character list. The
 * updater counts heroes at or above the top power level whose character needs no DLC, raises the
 * stat by any positive gap, and, unlike the other updaters, stores the stats right away.
 */
using CalteRia;
using CalteRia.Data;
using CalteRia.Save;
using CalteRia.System.Achievements;
using Paris.Game.Data;
using Paris.Game.System.Progression;

namespace Paris.Game.System.Achievements;
public class NoMutagenAchievementInfo : StatAchievementInfo
{
	public NoMutagenAchievementInfo(string id) : base(id, StatID.AchnoMutagen, 7)
	{
	}

	public override void Init()
	{
		base.Init();

		// The target counts every enabled character, excluding ones that require DLC.
		_requirement = 0;
		foreach (var character in CharacterManager.Singleton.Characters) {
			if (!character.Disabled && character.DLCRequirement.IsEmpty) {
				_requirement++;
			}
		}
	}

	public static void UpdateNoMutagenAchievement(SaveGame save)
	{
		if (save == null || !save.IsLocal) {
			return;
		}

		var total = 0;
		// Heroes are paired with characters by index, so save.Heroes must follow the order of
		// CharacterManager.Characters and must not be longer than it.
		for (var i = 0; i < save.Heroes.Count; i++) {
			var hero = save.Heroes[i];
			var charInfo = CharacterManager.Singleton.Characters[i];

			// A hero qualifies when its PowerLevel reaches the number of power-level items; with 5
			// items, for example, it needs PowerLevel 5 or more.
			if (hero.PowerLevel >= PowerLevelList.Singleton.Items.Count && charInfo.DLCRequirement.IsEmpty) {
				total++;
			}
		}
		var delta = total - (int)save.Stats[(int)StatID.AchnoMutagen].GetValue();
		if (delta > 0) {
			StatsManagerBase.Singleton.IncrementStatForSave(save, (int)StatID.AchnoMutagen, delta);
			StatsManagerBase.Singleton.Store(save);
		}
	}
}
