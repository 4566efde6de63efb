namespace CalteRia.Messaging;

public enum MessageType
{
	LanguageChange,
	RequestNetworkSave,
	RequestPlayerSync,
	JoinGame,
	LeaveGame,
	UnlockMessage,
	ExitingLevel,
	Cheat,
	SaveLoaded,
	InitTrigger,
	Trigger,
	EditorRegainFocus,
	GameLostFocus,
	ContextLoaded,
	CutsceneStart,
	CutsceneStop,
	PlayerSpawned,
	Despawned,
	StatUpdate,
	CinematicDone,
	StartTriggeredFade,
	StopTriggeredFade,
	DebugFreezeContext,
	DebugUnfreezeContext,
	/// <summary>
	/// Count must stay last among the built-in entries. Custom equals it, so game-specific types
	/// start there.
	/// </summary>
	Count,
	Custom = Count // First index for custom enum entries.
}
