namespace Paris.Game.System
{
    [CalteRia.ParisSerializable]
    public class PlayerAttackStats : MeleeAttackStats
    {
        public bool IsCancelable { get; set; }
        public bool IsJumpCancellable { get; set; }
        public bool IsUsingNinjaPower { get; set; }
        public float VacuumForce { get; set; }
        public float VacuumRadius { get; set; }

        /// <summary>
        /// The follow-up named by NextStationaryAttackName, or null.
        /// </summary>
        public PlayerAttackStats NextStationaryAttack => AttackList.Singleton?.GetAttack(NextStationaryAttackName) as PlayerAttackStats;

        /// <summary>
        /// The follow-up named by NextMovingAttackName, or null.
        /// </summary>
        public PlayerAttackStats NextMovingAttack => AttackList.Singleton?.GetAttack(NextMovingAttackName) as PlayerAttackStats;
    }
}
