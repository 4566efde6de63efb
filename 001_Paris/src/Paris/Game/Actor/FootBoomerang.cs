namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot soldier that throws a boomerang and waits for it before throwing again.
    /// </summary>
    public class FootBoomerang : FootBasic
    {
        /// <summary>
        /// True from the throw until the boomerang is back or destroyed.
        /// </summary>
        public bool IsBoomerangOut { get; protected set; }

        /// <summary>
        /// Called by the Boomerang when it ends, destroyed at an edge or back past its start.
        /// </summary>
        public virtual void OnBoomerangDone(bool wasDestroyed)
        {
            IsBoomerangOut = false;
        }
    }
}
