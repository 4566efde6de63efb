namespace CalteRia.System.Networking;

// Network package types, for synchronization and network messages
public enum PacketType
{
	KeepAlive,
	Ping,
	PlayerReady,
	PrepareJoinGame,
	RequestSyncGame,
	SyncGame,
	GameObject,
	ObjectSpawned,
	Message,
	Savegame,
	PlayerInfo,
	SynchPlayerManager,
	KickPlayer,
	VoiceChat,
	ContextMessage,
	RequestGuestJoin,
	RefreshGameInfo,
	/// <summary>
	/// Count must stay after the last built-in packet. Game packets are numbered from Custom.
	/// </summary>
	Count,
	Custom = Count // Last filled index in the base enumeration list, base for custom enumerations
}
