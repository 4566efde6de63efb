namespace Paris.Combat
{
    /// <summary>
    /// Represents a hit event.
    /// </summary>
    public class HitEvent
    {
        /// <summary>
        /// Gets a default instance of the <see cref="HitEvent"/> class.
        /// </summary>
        public static readonly HitEvent Default = new HitEvent();

        /// <summary>
        /// Gets a value indicating whether the hit should be ignored.
        /// </summary>
        public virtual bool IgnoreHit { get => true; }

        /// <summary>
        /// Process the hit event logic.
        /// </summary>
        /// <param name="deltaTime"></param>
        public virtual void Tick(float deltaTime)
        {
        }
    }

    /// <summary>
    /// Describes a multi hit event.
    /// </summary>
    public class MultiHitEvent : HitEvent
    {
        /// <summary>
        /// Gets or sets a value indicating whether the multi hit is infinite.
        /// </summary>
        public bool MultiHitInfinite { get; set; }

        /// <summary>
        /// Gets or sets the multi hit quantity.
        /// </summary>
        public int MultiHitQuantity { get; set; }
        /// <summary>
        /// Gets or sets the time between two multi hits.
        /// </summary>
        public float MultiHitTimer { get; set; }

        /// <summary>
        /// Gets a value indicating whether the hit should be ignored.
        /// </summary>
        public override bool IgnoreHit { get => MultiHitTimer > 0f || (!MultiHitInfinite && MultiHitQuantity <= 0); }

        /// <summary>
        /// Initialize a new instance of the <see cref="MultiHitEvent"/> class.
        /// </summary>
        /// <param name="multiHitInfinite"></param>
        /// <param name="multiHitCount"></param>
        /// <param name="multiHitDelay"></param>
        public MultiHitEvent(bool multiHitInfinite, int multiHitCount, float multiHitDelay)
        {
            // The delay timer starts at its full value, so the first hit is ignored until the
            // delay has elapsed. Hits are also ignored once a finite quantity reaches 0 or below.
            MultiHitInfinite = multiHitInfinite;
            MultiHitQuantity = multiHitCount;
            MultiHitTimer = multiHitDelay;
        }

        /// <summary>
        /// Process the hit event logic.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Tick(float deltaTime)
        {
            // This only counts the delay down. MultiHitQuantity is never changed here, and the
            // timer is never re-armed here.
            if (MultiHitTimer > 0)
                MultiHitTimer -= deltaTime;
        }
    }
}
