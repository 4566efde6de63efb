using Microsoft.Xna.Framework;
using CalteRia.Scene;

namespace CalteRia.Scene;

// Used by objects that can autoscroll when they are spawned
// We need to know two things, to determine if they are autoscrolling and before they are spawned, if they autoscroll. 
public interface IAutoScrollObject : IGameObject
{
    /// <summary>
    /// Unlike ShouldSpawnFromAutoScrollEdge, this is only meaningful once the object has spawned.
    /// It must not be relied on during the pre-spawn test.
    /// </summary>
    bool CanAutoScroll { get; } // Returns true once an object is spawned, if the object is capable of autoscrolling

    // By default, doing a despawn test that is beyond the camera bounds will remove an object.
    // This property will prevent that from happening if the object can autoscroll
    bool CanDespawnOutsideAutoScroll { get; }

    // Optional implementation - multiplies by the minimum game speed for the current autoscroll. You can possibly speed up the camera by going off screen
    float AutoScrollSpeedFactor { get; }

    // Pre-spawn test - determines if object that can autoscroll should come from the screen edge or where it is defined in the level. 
    bool ShouldSpawnFromAutoScrollEdge { get; }

    // Objects can choose to receive the autoscroll speed but modify it before adding it to their own motion
    // For example, if an object moves slower than the autoscroll, they can just move the X component a little
    void ApplyAutoScrollMotion(Vector3 speed);
}
