/*
 * Kinds of extra payload a network message can carry, or none.
 */
namespace CalteRia.Messaging;

public enum NetworkMessageExtraInfoType
{
	None,
	Integer,
	Float,
	Vector2,
	Vector3,
	GameObject,
	AttackResult,
	Custom
}
