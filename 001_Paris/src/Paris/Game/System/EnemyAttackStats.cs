namespace Paris.Game.System
{
    [CalteRia.ParisSerializable]
    public class EnemyAttackStats : MeleeAttackStats
    {
        public bool CanInitiateGrab { get; set; }
        public float DizzyDuration { get; set; }
        public bool ShouldChangeTargetOnStart { get; set; }
        public bool ShouldFaceTarget { get; set; }

        /// <summary>
        /// The follow-up named by NextStationaryAttackName, or null.
        /// </summary>
        public EnemyAttackStats NextStationaryAttack => AttackList.Singleton?.GetAttack(NextStationaryAttackName) as EnemyAttackStats;

        /// <summary>
        /// The follow-up named by NextMovingAttackName, or null.
        /// </summary>
        public EnemyAttackStats NextMovingAttack => AttackList.Singleton?.GetAttack(NextMovingAttackName) as EnemyAttackStats;
    }
}
