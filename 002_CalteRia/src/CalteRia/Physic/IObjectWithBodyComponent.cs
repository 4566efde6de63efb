/*
 * Game object that exposes a rigid body component for physics.
 */
using CalteRia.Scene;

namespace CalteRia.Physic;

public interface IObjectWithBodyComponent : IGameObject
{
	RigidBody BodyComponent { get; }
}
