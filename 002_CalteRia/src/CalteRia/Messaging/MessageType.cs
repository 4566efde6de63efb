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
	Custom = Count, // First index for custom enum entries.
	/// <summary>
	/// Messages the game sends and handles under these names. They are numbered from 155, past
	/// GameMessageType (24-48) and GameNetworkMessageType (49-154) that start at Custom, so no id is
	/// shared, and below 256 because PacketMessage sends the type as one byte.
	/// </summary>
	Activate = 155,
	Deactivate,
	END_PIZZAMONSTER_TAUNT,
	PLAYER_SWITCHED_VEHICLE_TYPE,
	CHARACTER_MOVEUP,
	CHARACTER_BLOCK,
	CHARACTER_DIVEKICK_FALL,
	HUDRefreshWorldMap,
	GameObject_TryAttack,
	GameStart,
	PlayerCompletedZone,
	BumperStop,
	COMPLEX_ATTACK,
	/// <summary>
	/// Sent by an object to every listener to leave the field; the sender is the one that goes.
	/// </summary>
	MESSAGE_QUIT_ENTITY,
}
