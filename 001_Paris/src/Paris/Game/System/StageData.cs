using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Messaging;
using CalteRia.System.Localisation;
using Paris.Game.Actor;

namespace Paris.Game.System
{
    /// <summary>
    /// One stage of the game: its scenes, challenges per difficulty, endings and the pickups placed
    /// in it.
    /// </summary>
    [ParisSerializable]
    public class StageData
    {
        private const string STAGE_PREFIX = "Stage";
        private const string CHARACTER_ENDING_PATH = "Cutscenes\\CharacterEnding_";

        public string Name { get; set; } = "";
        public int Index { get; set; }
        public bool IsLastLevel { get; set; }
        public List<string> ScenePaths { get; set; } = new List<string>();
        public string ArcadeNextScenePath { get; set; } = "";
        public string GeneralEnding { get; set; } = "";
        public bool HasCharacterSpecificEnding { get; set; }
        public bool SkipGenericIntroVO { get; set; }
        public SoundID TitleCardVO { get; set; } = new SoundID();
        public List<ChallengeInfo> ChallengesEasy { get; set; } = new List<ChallengeInfo>();
        public List<ChallengeInfo> ChallengesMedium { get; set; } = new List<ChallengeInfo>();
        public List<ChallengeInfo> ChallengesHard { get; set; } = new List<ChallengeInfo>();
        public List<CameoPickupInfo> CameoPickups { get; set; } = new List<CameoPickupInfo>();
        public List<CollectiblePickupInfo> SideMissionCollectibles { get; set; } = new List<CollectiblePickupInfo>();

        /// <summary>
        /// Saves name their levels by the stage name.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string ID => Name;

        /// <summary>
        /// Stages that are not named "Stage" and a number are only reached from debug menus.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool IsDebugOnly => string.IsNullOrEmpty(EpisodeNumber);

        /// <summary>
        /// The number after "Stage" in the stage name, as written there ("01" for Stage01), or ""
        /// for a stage with no such number.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string EpisodeNumber
        {
            get
            {
                if (Name == null || !Name.StartsWith(STAGE_PREFIX))
                {
                    return "";
                }
                string number = Name.Substring(STAGE_PREFIX.Length);
                return number.Length > 0 && number.All(char.IsDigit) ? number : "";
            }
        }

        /// <summary>
        /// "Episode N" followed by the episode's name, as shown in lobby lists.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public string EpisodeNameNumber
        {
            get
            {
                string number = EpisodeNumber;
                if (number == "")
                {
                    return Name;
                }
                return string.Format(new LocID("lvlEpisodeNumber").GetString(), number) + " " + new LocID("lvlEpisodeName" + number).GetString();
            }
        }

        /// <summary>
        /// The challenges of the difficulty being played.
        /// </summary>
        public List<ChallengeInfo> GetChallenges()
        {
            return GetChallenges(GameInfo.Singleton.DifficultySetting);
        }

        /// <summary>
        /// The challenges of a difficulty: Easy, Hard, and the medium ones for Normal.
        /// </summary>
        public List<ChallengeInfo> GetChallenges(Difficulty difficulty)
        {
            switch (difficulty)
            {
                case Difficulty.Easy:
                    return ChallengesEasy;
                case Difficulty.Hard:
                    return ChallengesHard;
                default:
                    return ChallengesMedium;
            }
        }

        public IEnumerable<string> GetChallengeTitles()
        {
            foreach (ChallengeInfo challenge in GetChallenges())
            {
                yield return challenge.GetChallengeTitle();
            }
        }

        public void ResetChallenges()
        {
            foreach (ChallengeInfo challenge in GetChallenges())
            {
                challenge.Reset();
            }
        }

        /// <summary>
        /// The ending cutscene of this character ("Cutscenes\\CharacterEnding_Casey" for Casey), or ""
        /// when the stage has no character endings.
        /// </summary>
        public string GetCharacterEnding(string characterInternalName)
        {
            if (!HasCharacterSpecificEnding || string.IsNullOrEmpty(characterInternalName))
            {
                return "";
            }
            return CHARACTER_ENDING_PATH + characterInternalName;
        }

        public void Init()
        {
            foreach (ChallengeInfo challenge in GetChallenges())
            {
                challenge.Init();
            }
        }

        public void Uninit()
        {
            foreach (ChallengeInfo challenge in GetChallenges())
            {
                challenge.Uninit();
            }
        }

        /// <summary>
        /// Passes the stage's messages on to the challenges being played.
        /// </summary>
        public void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            foreach (ChallengeInfo challenge in GetChallenges())
            {
                challenge.ProcessMessage(sender, messageType, param);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
