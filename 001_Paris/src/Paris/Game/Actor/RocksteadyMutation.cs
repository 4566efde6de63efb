/*
 * Changes how Rocksteady's mutation fires two kinds of attack and leaves the rest to
 * PlayerMutation. Heavy swings, charged or not, fire a fan of projectiles around the aim
 * direction. The special attack scatters grenades in a random ring around the spawn point. Both
 * branches return true once their projectiles are spawned.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game.Data;
using Paris.Game.System;

namespace Paris.Game.Actor;

public class RocksteadyMutation : PlayerMutation
{
    //*****************************************************************************************************
    // PlayerMutation interface
    //*****************************************************************************************************
    #region PlayerMutation

    public override void Init()
    {
        base.Init();
    }

    public override void Reset()
    {
        base.Reset();
    }

    public override bool ShootProjectileAttack(ProjectileAttackStats attack)
    {
        if (attack == _heavySwingAttack?.ProjectileAttack ||
            attack == _heavySwingAttackCharged?.ProjectileAttack)
        {
            var spawnPosition = Owner.GetProjectileSpawnPosition(attack);
            var spawnDirection = Owner.GetProjectileSpawnDirection(attack);
            var angle = spawnDirection.Angle();
            // The center shot follows the aim direction unchanged; the loop adds the remaining
            // spread count minus one.
            Projectile.Spawn(Owner, attack, spawnPosition, spawnDirection, Owner.DefaultProjectileObjectsToIgnore, 0, false);

            for (int i = 0; i < GameSettings.Singleton.RocksteadyMutationBlastSpreadCount - 1; i++)
            {
                // Offsets alternate sides and widen in pairs: i = 0, 1, 2, 3 gives -1, +1, -2, +2
                // times the spread angle, so a count of 5 at 10 degrees fires at 0, -10, +10, -20
                // and +20. The Z of the aim direction is kept.
                Projectile.Spawn(Owner, attack, spawnPosition, ParisMath.Vector3FromAngle(angle + (i / 2 + 1) * (i % 2 == 0 ? -1 : 1) * ParisMath.DegreeToRadian(GameSettings.Singleton.RocksteadyMutationBlastSpreadAngle)).WithZ(spawnDirection.Z), Owner.DefaultProjectileObjectsToIgnore, 0, false);
            }

            return true;
        }
        else if (attack == _specialAttack?.ProjectileAttack)
        {
            var spawnPosition = Owner.GetProjectileSpawnPosition(attack);
            var grenadeCount = GameSettings.Singleton.RocksteadyMutationSpecialGrenadeCount;
            // The ring starts at a random angle, so each use lands differently.
            float currentAngle = ParisMath.GetRandom(0f, MathHelper.TwoPi);

            for (int i = 0; i < grenadeCount; i++)
            {
                var horizontalMultiplier = ParisMath.GetRandom(0.8f, 1.2f);
                var verticalMultiplier = ParisMath.GetRandom(0.8f, 1.2f);
                // The horizontal length is scaled by 0.8 to 1.2, and Z is set to its own random
                // 0.8 to 1.2, so the grenades fly to different distances and heights.
                var spawnDirection = ParisMath.WithZ(ParisMath.Vector3FromAngle(currentAngle) * horizontalMultiplier, verticalMultiplier);
                Projectile.Spawn(Owner, attack, spawnPosition, spawnDirection, Owner.DefaultProjectileObjectsToIgnore, 0, false);

                // Each grenade is 45 to 90 degrees past the previous one, so a large grenade count
                // can wrap past a full turn.
                currentAngle += ParisMath.GetRandom(0.25f * MathHelper.Pi, 0.5f * MathHelper.Pi);
            }

            return true;
        }

        return base.ShootProjectileAttack(attack);
    }
    #endregion PlayerMutation
    #region Networking
    #endregion Networking
}
