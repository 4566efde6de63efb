/*
 * Achievement unlocked by finishing the stage it names. It is hidden unless the name is "All".
 * DoCheck asks a SaveGame whether that stage name is completed, passing "All" through as is.
 */
using CalteRia.Save;
using CalteRia.System.Achievements;

namespace Paris.Game.System.Achievements;
public class StoryProgressionAchievementInfo : AchievementInfo
{
	bool _testAllStages;
	string _stageName = "";

	public StoryProgressionAchievementInfo(string id, string stageName) : base(id, true)
	{
		_stageName = stageName;
		_testAllStages = _stageName == "All";
		Hidden = !_testAllStages;
	}

	public override bool DoCheck(StatsAchievementsSave save)
	{
		// The base result is discarded, so only level completion decides the outcome.
		base.DoCheck(save);

		// Any save that is not a SaveGame returns false.
		if (save is SaveGame solralioSave) {
			if (solralioSave.IsLevelCompleted(_stageName)) {
				return true;
			}
		}

		return false;
	}
}
