/*
 * Three skill levels, from beginner to advanced.
 */
namespace CalteRia.System.Networking;

public enum SkillLevel
{
	Beginner,
	Intermediate,
	Advanced
}
