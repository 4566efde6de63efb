namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot soldier that can arrive with the RunInBlockAndWait spawn strategy: it runs in and
    /// holds its guard until the block ends.
    /// </summary>
    public class FootBlocking : FootBasic
    {
        /// <summary>
        /// Called by EnemySpawn when the RunInBlockAndWait run-in is over.
        /// </summary>
        public void DoBlockAndWait()
        {
            _fsm.ChangeState((byte)EnemySpawnCombatState.Blocking);
        }
    }
}
