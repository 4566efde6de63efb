namespace Paris.Game.Actor
{
    /// <summary>
    /// Base of the Foot Clan soldiers (katana, spear, whip, kunai, guandao, thrower, elite...).
    /// Their combat states are those of EnemySpawn, so their own state ids start at
    /// EnemySpawnCombatState.Custom (40).
    /// </summary>
    public abstract class FootBasic : EnemySpawn
    {
        public FootBasic() : base()
        {
        }
    }
}
