/*
 * Modes of a networked game: practice, timed or capture the flag.
 */
namespace CalteRia.System.Networking;

public enum GameMode
{
	Practice,
	Timed,
	CaptureTheFlag
}
