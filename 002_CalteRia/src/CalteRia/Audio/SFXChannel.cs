/*
 * Groups sounds that compete for a limited number of voices. SFX.Play asks each of its channels
 * CanAllowSFXToPlay and then calls PlaySFX, which enforces MaxSounds by muting or stopping other
 * registered sounds according to their SoundCutOffType. Sounds leave the list through StopSFX,
 * CleanUpSFX or CleanupInactiveUsers, and a departure may unmute one sound waiting with
 * MuteUntilChannelFree.
 */
using CalteRia.Context;
using CalteRia.System.Helper;
using System;
using System.Collections.Generic;

namespace CalteRia.Audio
{
    public class SFXChannel
    {
        public enum PlayRule
        {
            AlwaysPlay,
            PlayOnlyIfFree,
        }

        public string Name { get; private set; }
        public int MaxSounds { get; private set; }
        public float Volume { get; private set; }
        public PlayRule PlayType { get; private set; }

        /// <summary>
        /// Sounds registered by PlaySFX, muted ones included; they stay until stopped, cleaned up
        /// or found inactive.
        /// </summary>
        private List<SFX> _users = new();

        public SFXChannel(string name, int maxSounds, float volume, PlayRule type)
        {
            Name = name;
            MaxSounds = maxSounds;
            Volume = volume;
            PlayType = type;
        }


        /// <summary>
        /// AlwaysPlay never refuses; PlayOnlyIfFree refuses once registered sounds, muted ones
        /// included, reach MaxSounds.
        /// </summary>
        public bool CanAllowSFXToPlay(SFX sfx)
        {
            switch (PlayType)
            {
                case PlayRule.AlwaysPlay:
                    break;
                case PlayRule.PlayOnlyIfFree:
                    return _users.Count < MaxSounds;
            }
            
            return true;
        }

        public void CleanupInactiveUsers()
        {
            // Walks backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = _users.Count - 1; i >= 0; i--)
            {
                SFX sfx = _users[i];

                // A sound waiting on a deferred forced play counts as active even while no
                // instance plays.
                if (sfx.IsPlaying == false && sfx.WantsToPlay == false)
                {
                    if (sfx.IsMuted)
                        sfx.IsMuted = false;

                    _users.RemoveAt(i);

                    // Ensure anybody that has mute until channel free is unmuted
                    foreach (SFX otherSFX in _users)
                    {
                        if (otherSFX.CutOff == SoundCutOffType.MuteUntilChannelFree && otherSFX.IsMuted && otherSFX.IsPlaying)
                        {
                            otherSFX.IsMuted = false;
                            break;
                        }
                    }
                }
            }
        }

        public void Tick(float deltaTime)
        {
            CleanupInactiveUsers();
        }

        public void PlaySFX(SFX sfx)
        {
            // Counts other unmuted active sounds that can be cut off; muted and NoCutOff sounds
            // are skipped.
            int activeSFX = 0;

            foreach (SFX user in Helpers.FastReverse<SFX>(_users))
            {
                if (user == sfx)
                    continue;

                if (user.IsMuted)
                    continue;

                if (user.IsPlaying || user.WantsToPlay)
                {
                    // Check if we should be cut off
                    if (user.CutOff == SoundCutOffType.NoCutOff)
                        continue;

                    // Each counted sound from the MaxSounds-th on is handled; e.g. MaxSounds 2
                    // with three such sounds handles the second and third counted. Muting a
                    // willing sound is preferred, then muting the newcomer, and only otherwise is
                    // the other sound stopped.
                    if (++activeSFX >= MaxSounds)
                    {
                        if (user.CutOff == SoundCutOffType.MuteUntilChannelFree)
                        {
                            user.IsMuted = true;
                        }
                        else if (sfx.CutOff == SoundCutOffType.MuteUntilChannelFree)
                        {
                            sfx.IsMuted = true;
                        }
                        else
                        {
                            user.Stop(true);
                        }
                    }
                }
            }

            // Registered even if just muted, so a later free slot can unmute it.
            _users.Add(sfx);
        }

        public void StopSFX(SFX sfx)
        {
            CleanUpSFX(sfx);

            // Unmutes the first sound waiting with MuteUntilChannelFree; unlike
            // CleanupInactiveUsers, it need not be playing.
            foreach (SFX otherSFX in _users)
            {
                if (otherSFX.CutOff == SoundCutOffType.MuteUntilChannelFree && otherSFX.IsMuted)
                {
                    otherSFX.IsMuted = false;
                    break;
                }
            }
        }


        /// <summary>
        /// Unmutes before removing so a sound leaving while muted gets its volume back; Remove does
        /// nothing for an unregistered sound.
        /// </summary>
        public void CleanUpSFX(SFX sfx)
        {
            if (sfx.IsMuted)
                sfx.IsMuted = false;

            _users.Remove(sfx);
        }
    }
}
