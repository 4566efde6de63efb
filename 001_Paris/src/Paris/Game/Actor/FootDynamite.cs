namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot soldier that throws dynamite. With the RunInDynamite spawn strategy it throws as soon
    /// as its run-in is over.
    /// </summary>
    public class FootDynamite : FootBasic
    {
        /// <summary>
        /// Called by EnemySpawn when the RunInDynamite run-in is over and a target was found.
        /// </summary>
        public void OnRunInDynamite()
        {
            _isRunInAttack = true;
            SelectDefaultShootState();
        }
    }
}
