namespace CalteRia.System.Networking;

/// <summary>
/// Its GameMode entry is separate from the GameMode enum type.
/// </summary>
public enum SessionProperty
{
	// Required for our new invite presence screen
	GameMode,
	SkillLevel,
	ScoreToWin
}
