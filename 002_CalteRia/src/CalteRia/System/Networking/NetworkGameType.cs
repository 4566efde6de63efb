/*
 * Network game types: private, friends or public. Count equals 3.
 */
namespace CalteRia.System.Networking;

public enum NetworkGameType
{
	Private,
	Friends,
	Public,
	Count
}
