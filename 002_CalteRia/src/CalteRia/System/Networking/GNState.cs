/*
 * Three states, numbered 0 to 2: waiting, ready and done.
 */
namespace CalteRia.System.Networking;

public enum GNState
{
	waiting,
	ready,
	done
}
