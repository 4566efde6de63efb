/*
 * Runs the world map camera. In a networked session the host holds Authority and each client is an
 * AutonomousProxy. Outside editor mode, its position is clamped to an optional Limits rectangle
 * after the base boundary clamp.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor.Camera;

public class WorldMapCamera : GameCamera2d
{
    /// <summary>
    /// A default Rectangle is empty, which turns the extra Limits clamp off.
    /// </summary>
    public Rectangle Limits { get; set; }

    public override NetworkRole Role
    {
        get
        {
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                return (NetworkManagerBase.Singleton.IsHost == false) ?
                    NetworkRole.AutonomousProxy : NetworkRole.Authority;
            }
            return base.Role;
        }
    }

    /// <summary>
    /// Mirrors Role: clients see the host as Authority, and the host sees clients as
    /// AutonomousProxy.
    /// </summary>
    public override NetworkRole RemoteRole
    {
        get
        {
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                return (NetworkManagerBase.Singleton.IsHost == false) ?
                    NetworkRole.Authority : NetworkRole.AutonomousProxy;
            }
            return base.RemoteRole;
        }
    }

    public override bool ForceResetOnSingleTarget => false;

    public WorldMapCamera()
    {
        CameraType = CameraStyle.Vertical;
    }

    protected override Vector3 ClampPositionToBoundaries(Vector3 position, Vector3 previousPosition)
    {
        var newPosition = position;
        // Limits is applied after the base clamp, so it wins where the two disagree.
        newPosition = base.ClampPositionToBoundaries(newPosition, previousPosition);
        if(ContextManager.Singleton.EditorMode == false)
        {
            if (Limits.IsEmpty == false)
            {
                newPosition = ParisMath.Clamp(newPosition,Limits);
            }
        }

        return newPosition;
    }
}
