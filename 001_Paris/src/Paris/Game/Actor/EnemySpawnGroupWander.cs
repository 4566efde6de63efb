using System.IO;
using Paris.Game.Actor.Movement;

namespace Paris.Game.Actor
{
    /// <summary>
    /// An enemy that wanders between the spots near the screen edges handed out by a
    /// GroupHorizontalWanderManager, one enemy per spot. Subclasses pick a spot when
    /// _selectNewWanderSpot is set or when they hold none, and release it when they stop wandering.
    /// </summary>
    public abstract class EnemySpawnGroupWander : EnemySpawn
    {
        protected GroupHorizontalWanderManager _wanderSpotManager = new GroupHorizontalWanderManager();
        protected GroupHorizontalWanderUser _wanderSpotUser;
        protected bool _selectNewWanderSpot = true;

        /// <summary>
        /// Set when a new spot was taken; the next packet carries it and clears the flag.
        /// </summary>
        protected bool _replicateWanderSpot;

        public EnemySpawnGroupWander() : base()
        {
            _wanderSpotUser = new GroupHorizontalWanderUser(this);
        }

        public override void Reset()
        {
            base.Reset();
            // The spot held before the reset is freed for the other enemies.
            _wanderSpotManager.ReleaseToken(_wanderSpotUser);
            _wanderSpotUser.Reset();
            _selectNewWanderSpot = true;
            _replicateWanderSpot = false;
        }

        public override void Uninit()
        {
            _wanderSpotManager.ReleaseToken(_wanderSpotUser);
            _wanderSpotUser.Reset();
            base.Uninit();
        }

        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            base.WritePacketInternal(packetWriter, forGameSync);

            // A game sync always carries the spot; ordinary packets only when it changed.
            bool shouldReplicateWanderSpot = forGameSync || _replicateWanderSpot;
            packetWriter.Write(shouldReplicateWanderSpot);
            if (shouldReplicateWanderSpot)
            {
                _wanderSpotUser.WritePacket(packetWriter);
                _replicateWanderSpot = false;
            }
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            base.ReadPacketInternal(packetReader, forGameSync);

            if (packetReader.ReadBoolean())
            {
                _wanderSpotUser.ReadPacket(packetReader);
            }
        }
    }
}
