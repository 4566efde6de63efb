using CalteRia.Game.Data;

namespace Paris.Game.System
{
    /// <summary>
    /// An attack delivered by the character's own body: it may move the attacker, home in on a
    /// target, and name the projectile it throws.
    /// </summary>
    [CalteRia.ParisSerializable]
    public class MeleeAttackStats : AttackStats
    {
        public Impulse Displacement { get; set; } = new Impulse();
        public bool DisplacementStopOnImpact { get; set; }
        public float HomingLength { get; set; }
        public float HomingRadius { get; set; }
        public bool KeepCurrentSpeedDuringAntic { get; set; }
        public string ProjectileAttackName { get; set; } = "";

        /// <summary>
        /// The attack named by ProjectileAttackName, or null when there is none.
        /// </summary>
        public ProjectileAttackStats ProjectileAttack => AttackList.Singleton?.GetAttack(ProjectileAttackName) as ProjectileAttackStats;
    }
}
