/*
 * Keeps a per-player cooldown for each attack delay group, so a player can begin a group's attack
 * again only after that group's delay has run out. The delays and timer lists are static, so every
 * instance of the manager shares them, and Setup must run before any other method because it
 * creates the timer lists.
 */
using static Paris.Game.Actor.Player;
using System.Collections.Generic;

namespace Paris.Game.Actor.Movement
{
    public class GroupAttackDelayManager
    {
        private static float[] _delays = new float[(int)AttackDelayGroup.Count];
        private static List<PlayerTimer>[] _timers = new List<PlayerTimer>[(int)AttackDelayGroup.Count];

        internal class PlayerTimer
        {
            public Player Player;
            public float Timer;

            public PlayerTimer(Player player, float timer)
            {
                Player = player;
                Timer = timer;
            }

            public void SetTimer(float timer)
            {
                Timer = timer;
            }
        }

        public void Setup(AttackDelayGroup group, float delay)
        {
            // Each call sets one group's delay but recreates the timer lists of every group,
            // dropping all running timers.
            _delays[(int)group] = delay;

            for (int i = 0; i < (int)AttackDelayGroup.Count; i++)
            {
                _timers[i] = new List<PlayerTimer>();
            }
        }

        public void Reset()
        {
            for (int i = 0; i < (int)AttackDelayGroup.Count; i++)
            {
                _timers[i].Clear();
            }
        }

        public void Tick(float deltaTime)
        {
            for (int i = 0; i < (int)AttackDelayGroup.Count; i++)
            {
                for (int j = 0; j < _timers[i].Count; j++)
                {
                    // Timers keep falling below zero and entries are never removed, only cleared
                    // by Reset.
                    _timers[i][j].Timer -= deltaTime;
                }
            }
        }

        public void Start(AttackDelayGroup group, Player player)
        {
            // Starting refills the player's timer with the group delay; with a 1.5 delay, CanStart
            // stays false until Tick has subtracted 1.5 seconds.
            var playerTimer = _timers[(int)group].Find(x => x.Player == player);
            
            if (playerTimer == null)
            {
                _timers[(int)group].Add(new PlayerTimer(player, _delays[(int)group]));
            }
            else
            {
                playerTimer.Timer = _delays[(int)group];
            }
        }

        public bool CanStart(AttackDelayGroup group, Player player)
        {
            var playerTimer = _timers[(int)group].Find(x => x.Player == player);

            if (playerTimer == null)
            {
                // A player with no timer in the group has never started it and may start.
                return true;
            }
            return playerTimer.Timer <= 0;
        }
    }
}
