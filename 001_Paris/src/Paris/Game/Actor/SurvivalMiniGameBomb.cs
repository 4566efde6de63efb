/*
 * A bomb in a survival mini-game, launched by ThrowInitial with a random sideways speed, an upward
 * Z speed and a gravity acceleration. On the authority, Tick flips the X or Y motion when the bomb
 * reaches camera or playfield edges. Each flip is broadcast as a network message, and peers whose
 * remote role is Authority apply it. A Z playfield collision makes the bomb send itself a quit
 * message. Every deflection raises the hit count, which sets a faster rebound speed with caps. The
 * hit count also travels in game-sync packets, ahead of the base data.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Actor;
using Paris.System.Utilities;
using static Paris.Game.Effects.ShadowRenderer;

namespace Paris.Game.Actor;

public class SurvivalMiniGameBomb : Projectile
{
    /// <summary>
    /// Counts deflections since the last Reset. It drives the rebound speed gain and is synced in
    /// game-sync packets.
    /// </summary>
    private int _hits;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float InitialSpeedHorizontal { get; set; } = 100f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float InitialSpeedVertical { get; set; } = 250f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float HitSpeedHorizontal { get; set; } = 100f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float HitSpeedVertical { get; set; } = 200f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float HitSpeedGainHorizontal { get; set; } = 10f;

    /// <summary>
    /// The default is 0, so the vertical rebound speed stays at HitSpeedVertical unless this is
    /// set.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float HitSpeedGainVertical { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float HitSpeedMaxHorizontal { get; set; } = 200f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("0 means no max")]
    public float HitSpeedMaxVertical { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float GravityAcceleration { get; set; } = 200f;

    /// <summary>
    /// This negative value becomes the Z component of MaxSpeed in both ThrowInitial and Deflect.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public float GravityMaxSpeed { get; set; } = -250f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Bomb")]
    [Description("")]
    public bool UseReticleShadow { get; set; } = true;

    public SurvivalMiniGameBomb() : base()
    {
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        // Linking this message lets ProcessMessage receive the quit request that Tick sends.
        LinkMessage((int)MessageType.MESSAGE_QUIT_ENTITY);
    }

    public override void Init()
    {
        base.Init();

        if (HasShadow && UseReticleShadow)
        {
            _shadow.ShadowType = ShadowTypes.Reticle;
            _shadow.SetupShadowType();
        }
    }

    public override void Reset()
    {
        base.Reset();

        // Reset sets the reticle type again before resetting the shadow, as Init did for the first
        // setup.
        if (HasShadow && UseReticleShadow)
        {
            _shadow.ShadowType = ShadowTypes.Reticle;
            _shadow.Reset();
        }

        if (BodyComponent != null)
            BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;

        _hits = 0;
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // Only the authority detects bounces; other peers receive the flips through the
        // SurvivalBombChangeDir messages.
        if (HasAuthority)
        {
            // Bounce horizontally along the field
            if (BodyComponent.CameraCollision.X != 0f || BodyComponent.PlayfieldCollision.X != 0f)
            {
                ChangeDirectionX();
            }

            // Bounce vertically along the field
            var camBounds = Scene2d.Active.CurrentCamera.GetCollisionBounds();
            // The bomb also turns back on Y once it passes the camera's bottom bound, even with no
            // playfield contact.
            if (Position.Y > camBounds.Bottom || BodyComponent.PlayfieldCollision.Y != 0f)
            {
                ChangeDirectionY();
            }

            if (BodyComponent.PlayfieldCollision.Z != 0f)
            {
                MessageSystem.Singleton.SendMessage(this, (int)MessageType.MESSAGE_QUIT_ENTITY, null, false);
            }
        }

        // This clears the deflected flag 0.25 s after Deflect set it. With 0.1 s ticks the timer
        // goes 0.15, then 0.05, then -0.05, and the flag clears on the third tick.
        if (WasDeflected)
        {
            if (_localTimer > 0)
            {
                _localTimer -= deltaTime;
                if (_localTimer <= 0)
                {
                    WasDeflected = false;
                }
            }
        }
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        switch (messageType)
        {
            case (int)MessageType.MESSAGE_QUIT_ENTITY:
                // The bomb's own request to leave the field; every bomb hears it.
                if (sender == this)
                    Kill();
                break;
            case (int)GameNetworkMessageType.SurvivalBombChangeDirX:

                // The flip is applied only when the remote role is Authority, and the method
                // returns without handling anything further.
                if (RemoteRole != NetworkRole.Authority)
                    return;

                ChangeDirectionX();

                break;
            case (int)GameNetworkMessageType.SurvivalBombChangeDirY:

                if (RemoteRole != NetworkRole.Authority)
                    return;

                ChangeDirectionY();

                break;
        }
    }

    /// <summary>
    /// The sprite flips and the X of both speed and max speed is negated, so the speed cap keeps
    /// the sign of the motion. The authority broadcasts the flip, and the wall sound plays only
    /// while the bomb is on screen.
    /// </summary>
    private void ChangeDirectionX()
    {
        HorizontalFlipped = !HorizontalFlipped;

        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(-BodyComponent.Displacement.Speed.X);
        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(-BodyComponent.Displacement.MaxSpeed.X);

        if (HasAuthority)
        {
            SendMessage(this, (int)GameNetworkMessageType.SurvivalBombChangeDirX, null, true);
        }

        if (IsVisibleOnScreen)
        {
            AudioManager.Singleton.PlaySound(HitWallSound);
        }
    }

    /// <summary>
    /// This matches ChangeDirectionX on the Y axis but leaves the sprite unflipped.
    /// </summary>
    private void ChangeDirectionY()
    {
        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithY(-BodyComponent.Displacement.Speed.Y);
        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithY(-BodyComponent.Displacement.MaxSpeed.Y);

        if (HasAuthority)
            SendMessage(this, (int)GameNetworkMessageType.SurvivalBombChangeDirY, null, true);

        if (IsVisibleOnScreen)
            AudioManager.Singleton.PlaySound(HitWallSound);
    }

    [PublicAPI]
    protected override void Deflect()
    {
        _hits++;
        WasDeflected = true;
        _localTimer = 0.25f;

        if (HasAuthority)
        {
            Fail.Throw("No longer supported; AddBonusCrystalShards commented");
        }

        // The bomb moves away from the deflector. With no deflector, or at the same position, the
        // direction normalizes to zero and the bomb gets no horizontal speed.
        var direction = Vector2.Zero;
        if (Deflector != null)
        {
            direction = Position2D - Deflector.Position2D;
        }

        var normalizedDirection = ParisMath.NormalizedOrZero(direction);
        ApplyThrowDirection(new Vector3(normalizedDirection, 1));

        // With defaults and 3 hits, speedX is min(100+10·3, 200) = 130, and at 12 hits it is
        // capped at 200. With HitSpeedMaxVertical at 0 there is no Z cap, so speedZ is 200.
        var speedX = Math.Min(HitSpeedHorizontal + HitSpeedGainHorizontal * _hits, HitSpeedMaxHorizontal);
        var speedZ = Math.Min(HitSpeedVertical + HitSpeedGainVertical * _hits, HitSpeedMaxVertical > 0 ? HitSpeedMaxVertical : float.MaxValue);

        BodyComponent.Displacement.Speed = new Vector3(normalizedDirection * speedX, speedZ);
        // The new XY speed doubles as the XY cap, while Z is capped at GravityMaxSpeed.
        BodyComponent.Displacement.MaxSpeed = new Vector3(
            BodyComponent.Displacement.Speed.ToVector2(),
            GravityMaxSpeed);

        Scene2d.Active.CollisionManager.InvalidateGameObject(this);
    }


    protected override void OnHitWall(bool hasHitGround)
    {
    }

    public override void Kill()
    {
    }

    public void ThrowInitial()
    {
        // The random factor scales the horizontal speed, so a factor of -0.5 gives -50 with the
        // defaults. The Y speed starts at 0 and the max speed copies the velocity with Z replaced
        // by GravityMaxSpeed.
        var direction = ParisMath.GetRandom(-1f, 1f);
        var velocity = new Vector3(InitialSpeedHorizontal * direction, 0, InitialSpeedVertical);
        Throw(null, null, new Vector3(0, 0, GravityAcceleration), velocity, velocity.WithZ(GravityMaxSpeed));
    }

    public override void WritePacket(global::System.IO.BinaryWriter packetWriter, bool forGameSync)
    {
        // The hit count is written before the base data, and ReadPacket reads it in the same
        // order, so the two must stay matched.
        if (forGameSync)
        {
            packetWriter.Write(_hits);
        }

        base.WritePacket(packetWriter, forGameSync);
    }

    public override bool ReadPacket(global::System.IO.BinaryReader packetReader, bool forGameSync)
    {
        if (forGameSync)
        {
            _hits = packetReader.ReadInt32();
        }
        return base.ReadPacket(packetReader, forGameSync);
    }
}
