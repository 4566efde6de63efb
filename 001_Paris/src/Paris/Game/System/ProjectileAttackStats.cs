/*
 * Holds the data for an attack carried by a projectile object: the projectile's path and pool
 * size, three-component speed, maximum speed and acceleration vectors, and flags for gravity,
 * friendly fire and hurting its owner.
 */
using Microsoft.Xna.Framework;

namespace Paris.Game.System
{
    /// <summary>
    /// An attack carried by a pooled projectile object (ProjectilePath, ProjectilePoolSize).
    /// </summary>
    [CalteRia.ParisSerializable]
    public class ProjectileAttackStats : AttackStats
    {
        public Vector3 Acceleration { get; set; }
        public bool ApplyGameGravityAndMaxSpeed { get; set; }
        public bool CanFriendlyFire { get; set; }
        public bool CanHurtOwner { get; set; }
        public bool IsProjectileDirFromMaxSpeed { get; set; }
        public Vector3 MaxSpeed { get; set; }
        public string ProjectilePath { get; set; } = "";
        public int ProjectilePoolSize { get; set; }
        public Vector3 Speed { get; set; }
    }
}
