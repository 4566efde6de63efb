/*
 * Projectile for Karai's special attack that can be frozen by handing every IFreezable call to its
 * own Freezable helper, which it sets up in Init, resets in Reset and ticks in Tick after the base
 * class. When thrown by a Player, it takes that player's animation texture.
 */
using Syriren.Combat;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Messaging;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

#nullable enable

public class KaraiSpecialAttackProjectile : Projectile, IFreezable
{
    protected const string CATEGORY_CLASS_KARAI = "Class - Karai SpecialAttack Projectile";

    #region Properties

    #endregion Properties

    protected Karai _owner;
    /// <summary>
    /// One helper per projectile. It is bound to this object and its BodyComponent in Init, so
    /// freeze calls before Init reach an unbound helper.
    /// </summary>
    protected Freezable _freezable = new();

    #region IFreezable
    public bool IsFrozen => _freezable.IsFrozen;

    public bool StartFreeze(float duration, bool forced = false) => _freezable.StartFreeze(duration, forced);

    public void StopFreeze() => _freezable.StopFreeze();
    #endregion IFreezable

    public override bool HasDynamicBoxes => true;

    public override void Init()
    {
        base.Init();

        _freezable.Setup(this, BodyComponent);
    }

    public override void Reset()
    {
        base.Reset();

        _freezable.Reset();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        _freezable.Tick(deltaTime);
    }

    public override void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[]? objectsToIgnore = null)
    {
        base.Throw(owner, attack, acceleration, speed, maxSpeed, objectsToIgnore);

        // Copying the texture ID makes the projectile's animation use the same texture as the
        // throwing player. This is skipped when the owner is not a Player or has no CharacterInfo.
        if (owner is Player)
        {
            var player = owner as Player;
            var characterInfo = player!.CharacterInfo;
            if (characterInfo != null)
            {
                Animator.CurrentAnimationTextureID = player.Animator.CurrentAnimationTextureID;
            }
        }
    }
}
