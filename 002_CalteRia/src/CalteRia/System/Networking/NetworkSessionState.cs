/*
 * Network session states, from disconnected through creating or joining a game to playing.
 */
namespace CalteRia.System.Networking;

public enum NetworkSessionState
{
	Disconnected,
	Disconnecting,
	CreatingGame,
	JoiningGame,
	JoiningInvite,
	Playing
}
