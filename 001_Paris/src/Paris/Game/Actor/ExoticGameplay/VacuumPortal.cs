/*
 * Pulls nearby enemies into a portal while it is open and closes it when a survival mini-game
 * fails. Each tick, with a beat-'em-up camera holding a camera block, every active enemy in that
 * block's wave content that allows it and lies within Reach is handed to its SuckInPortal with
 * this portal. The open flag is synced over the network, and a closed portal forces itself into
 * game sync.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Graphics;
using CalteRia.Messaging;
using Paris.Game.Actor.Camera;
using System.ComponentModel;

namespace Paris.Game.Actor.ExoticGameplay
{
    public class VacuumPortal : AnimatedGameObject
    {
        private bool _open = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Reach of the portal")]
        public float Reach { get; set; } = 80f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Reach of the portal")]
        public float ScalingStartReach { get; set; } = 80f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Distance to kill the enemy")]
        public float DieReach { get; set; } = 15f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Offset of the portal")]
        public Vector3 PortalSuckOffset { get; set; } = new Vector3(0, 0, 68);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Minumum scale of the enemy")]
        public float SuckMinScale { get; set; } = 0.2f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Speed at which to suck the enemy")]
        public float SuckInSpeed { get; set; } = 140f;

        /// <summary>
        /// A closed portal always joins game sync so other instances see it shut; an open one syncs
        /// only as the base decides.
        /// </summary>
        public override bool ShouldGameSync => base.ShouldGameSync || !_open;

        public override void Reset()
        {
            base.Reset();

            // Reset reopens the portal and returns it to the Idle animation, undoing a shutdown.
            _open = true;
            Animator.CurrentAnimationName = "Idle";
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            GameCamera2d cam = Scene2d.Active.CurrentCamera;
            if (cam != null
                && cam is BeatEmUpCamera
                && _open)
            {
                BeatEmUpCamera beatEmUp = cam as BeatEmUpCamera;
                if (beatEmUp.CameraBlock != null)
                {
                    foreach(GameObject2d go in beatEmUp.CameraBlock.WaveContent)
                    {
                        if (go is Enemy
                            && go.Active)
                        {
                            Enemy enemy = go as Enemy;
                            if (enemy.CanSuckInPortal)
                            {
                                // Distance is measured in the 2D plane and compared strictly: with
                                // Reach 80, an enemy 79.9 units away is pulled in, one at exactly
                                // 80 is not; SuckInPortal is called again on each tick the enemy
                                // still qualifies.
                                if ((enemy.Position2D - Position2D).Length() < Reach)
                                    enemy.SuckInPortal(this);
                            }
                        }
                    }
                }
            }
        }           
        
        public override void WritePacket(global::System.IO.BinaryWriter packetWriter, bool forGameSync)
        {
            // The open flag is written before the base data and read back first in ReadPacket, so
            // the two orders must match.
            packetWriter.Write(_open);

            base.WritePacket(packetWriter, forGameSync);
        }

        public override bool ReadPacket(global::System.IO.BinaryReader packetReader, bool forGameSync)
        {
            _open = packetReader.ReadBoolean();

            return base.ReadPacket(packetReader, forGameSync);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch ((GameMessageType)messageType)
            {
                case GameMessageType.SurvivalMiniGameFailed:
                {
                    // Only the authority forces a network sync to push the closed state; instances
                    // without authority still close locally.
                    ForceNetworkSync = HasAuthority;
                    _open = false;
                    Animator.CurrentAnimationName = "Shutdown";
                    break;
                }
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();

            // Shows Reach as a red circle in the editor.
            Renderer.Singleton.DrawCircle(Position2D, Reach, Color.Red, 0);
        }
    }
}
