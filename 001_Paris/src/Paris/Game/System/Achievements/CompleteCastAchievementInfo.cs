/*
 * Achievement on the AchcompleteCast stat whose Init replaces the requirement with the number of
 * enabled characters whose DLC requirement is empty or unlocked. This means owned DLC raises the
 * count; with no characters loaded, it is 0.
 */
using CalteRia;
using CalteRia.Data;
using CalteRia.System.Achievements;
using Paris.Game.Data;

namespace Paris.Game.System.Achievements;
public class CompleteCastAchievementInfo : StatAchievementInfo
{
	public CompleteCastAchievementInfo(string id) : base(id, StatID.AchcompleteCast, 7)
	{
	}

	public override void Init()
	{
		base.Init();

		_requirement = 0;
		foreach (var character in CharacterManager.Singleton.Characters) {
			if (!character.Disabled) {
				if (character.DLCRequirement.IsEmpty || character.DLCRequirement.IsUnlocked()) {
					_requirement += 1;
				}
			}
		}
	}
}
