/*
 * Abstract, serializable base for per-character data. It holds the sound IDs a character uses for
 * spawning, taunts, knock-downs, victory and item pickups. Every sound property starts as a new
 * SoundID, so reading one never yields null unless it is assigned null. Subclasses must supply
 * InternalName and may override the empty Init. PlayPickupVO turns a pickup kind into one of the
 * four pickup sounds and plays it through the AudioManager singleton.
 */
using CalteRia;
using System.ComponentModel;
using CalteRia.Audio;
using CalteRia.System;
using CalteRia.Graphics.Animations;

namespace Paris.Game.Data
{
    [ParisSerializable]
    public abstract class CharacterCommonInfo
    {
        /// <summary>
        /// The System.ComponentModel Category attribute groups these properties under "Sounds" in a
        /// property grid; it has no effect at runtime.
        /// </summary>
        [Category("Sounds")]
        public SoundID ActivateTrap { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID LevelIntroSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID ComboFinisherSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID SpawnSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID TauntSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID FallInManholeSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID RevivingSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID NinjaPowerDepletedSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID KOSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID VictorySound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID KnockDown { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID PizzaPickupSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID NinjaPowerPizzaPickupSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID SuperPizzaPickupSound { get; set; } = new SoundID();
        [Category("Sounds")]
        public SoundID SushiPickupSound { get; set; } = new SoundID();


        // ---[ ABSTRACT PROPS ]---
        public abstract string InternalName { get; set; }


        // ---[ PUBLIC METHODS ]---
        public virtual void Init() { }

        
        /// <summary>
        /// Only the four listed PickupVO values play a sound; any other value matches no case and
        /// the method returns silently.
        /// </summary>
        public void PlayPickupVO(CharacterInfo.PickupVO vo)
        {
            switch (vo)
            {
                case CharacterInfo.PickupVO.Pizza:
                    AudioManager.Singleton.PlaySound(PizzaPickupSound);
                    break;
                // The NinjaPower pickup kind plays NinjaPowerPizzaPickupSound; the names differ,
                // so keep this mapping in mind when renaming either one.
                case CharacterInfo.PickupVO.NinjaPower:
                    AudioManager.Singleton.PlaySound(NinjaPowerPizzaPickupSound);
                    break;
                case CharacterInfo.PickupVO.SuperPizza:
                    AudioManager.Singleton.PlaySound(SuperPizzaPickupSound);
                    break;
                case CharacterInfo.PickupVO.Sushi:
                    AudioManager.Singleton.PlaySound(SushiPickupSound);
                    break;
            }
        }
    }
}
