/*
 * An SFX with no audio of its own that stands for a set of sound ids. Each Play may be skipped by
 * a percentage roll, then picks a member at random while avoiding the one played most recently,
 * and passes it to AudioManager.PlaySound. The base Play call only starts the group's cooldown,
 * since no effect is loaded.
 */
using System;
using System.Collections.Generic;
using Paris;

namespace CalteRia.Audio
{
    public class SFXGroup : SFX
    {
        private List<SoundID> _sounds = new();
        /// <summary>
        /// Percentage chance; values of 100 or more skip the roll.
        /// </summary>
        int _chance = 100;

        public SFXGroup(string soundID, SoundIDCollection sounds, float cooldown, int chance)
            : base(soundID, cooldown)
        {
            _chance = chance;

            foreach (var sound in sounds)
            {
                _sounds.Add(sound);
            }
        }

        /// <summary>
        /// Returns the index of the member whose SFX has the latest LastPlayed, or -1 when none has
        /// played or AudioManager knows none of them.
        /// </summary>
        private int GetLastPlayedID()
        {
            int lastID = -1;
            
            DateTime now = DateTime.Now;

            TimeSpan shortestTimeSince = TimeSpan.MaxValue;

            for (int i = 0; i < _sounds.Count; i++)
            {
                SoundID soundID = _sounds[i];

                SFX? sfx = AudioManager.Singleton.GetSFX(soundID);                

                if (sfx != null)
                {
                    if (sfx.LastPlayed != DateTime.MinValue)
                    {
                        var since = now - sfx.LastPlayed;

                        if (since < shortestTimeSince)
                        {
                            lastID = i;
                            shortestTimeSince = since;
                        }
                    }
                }
            }

            return lastID;
        }

        public override void Play(bool forcePlay, int playerID)
        {
            // Needed because base Play returns before its own cooldown check when no effect is
            // loaded.
            if (OnCooldown)
                return;

            if (_chance < 100)
            {
                // A roll above the chance skips the play; e.g. chance 30 and roll 50 return
                // without sound and without starting the cooldown.
                if (_chance < ParisMath.GetRandom(0, 100))
                    return;
            }
                
            // With no effect loaded this only runs MarkAsPlayed, starting the group's cooldown.
            base.Play(forcePlay, playerID);
            
            if (_sounds.Count > 0)
            {
                int index = ParisMath.GetRandom(0, _sounds.Count - 1);

                // Steps past the most recently played member and wraps; e.g. three members, roll 2
                // and last played 2 give 3, which wraps to 0.
                if (index == GetLastPlayedID())
                    index++;

                if (index >= _sounds.Count)
                    index = 0;
               
                AudioManager.Singleton.PlaySound(_sounds[index], playerID);
            }
        }
    }
}
