/*
 * Represents a level signpost on the world map that starts a stage when the player interacts with
 * it. Stage looks up StageData by StageName through StageList every time it is read. The setup and
 * reveal overrides choose the signpost animation and a marker animation whose clip name is the
 * stage name with "Stage" removed. Interact either opens the purchase menu for gated stages or
 * saves the waypoint and switches to the stage. Completion is read from the networked host's save
 * unless a cheat opens every stage.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.System;
using CalteRia.System.Attributes;
using Paris.Game.HUD;
using Paris.Game.System;
using System;
using System.ComponentModel;

namespace Paris.Game.Menu
{
    [DirectInstance()]
    public class WorldMapLevelWaypoint : WorldMapWaypoint
    {
        #region Stage
        [GameObjectAttributes()]
        [Category("World Map")]
        [Description("")]
        public string StageName { get; set; }
        public StageData Stage
        {
            get
            {
                return StageList.Singleton.GetStageDataByName(StageName);
            }
        }
        #endregion

        #region Blimp Zone
        public WorldMapBlimpZone BlimpZone { get; set; }
        #endregion

        #region Enter
        public override EnterEventType OnEnterEvent { get { return EnterEventType.AlwaysStop; } }
        #endregion

        #region Interact
        public override bool CanInteract { get { return true; } }
        public override void Init()
        {
            // Placed before base.Init, so base initialisation runs with this marker animation set
            // already assigned.
            Marker1AnimationSet = @"2d\Animations\Menu\WorldMap\SignPosts\SignPosts";

            base.Init();
        }
        public override void Reset()
        {
            base.Reset();
            PlayAnimation("Unlocked");
        }
        public override void SetupUnlocked()
        {
            base.SetupUnlocked();
            PlayAnimation("Unlocked");
            // The marker clip is the stage name without "Stage"; for example, "Stage04" plays
            // marker clip "04".
            PlayMarkerAnimation(Stage.Name.Replace("Stage", ""));
        }
        public override void SetupCompleted()
        {
            base.SetupCompleted();
            PlayAnimation("Completed");
            PlayMarkerAnimation(Stage.Name.Replace("Stage", ""));
        }
        public override void Interact(WorldMap worldMap)
        {
            base.Interact(worldMap);

            // A null or empty StageName makes interaction do nothing beyond the base behaviour.
            if(!string.IsNullOrEmpty(StageName))
            {
                // Check if min levels met for IAP
                string stageLevel = StageName.Substring(Math.Max(0, StageName.Length - 2));
                // The last two characters are parsed as the level number, so "Stage03" gives 3; a
                // name shorter than two characters is parsed whole.
                int levelNum = int.Parse(stageLevel);

                // Stages whose names start with "Stage" and whose number is 3 or higher need the
                // purchase; "Stage02" always passes, while "Stage03" shows the purchase menu until
                // BuyIAP reports it unlocked.
                if(StageName.StartsWith("Stage") && levelNum >= 3 && !BuyIAP.HasUnlockedIAP())
                {
                    GameContextManager.Singleton.BuyIAPMenu.Show(true);
                }
                else
                {
                    // Saves the waypoint before switching stage.
                    SaveWaypoint();

                    StageList.Singleton.SwitchToStage(Stage);
                }
            }
        }

        public override void StartReveal()
        {
            base.StartReveal();
            PlayAnimation("Spawn");
            PlayMarkerAnimation("Spawn");
        }
        protected override void EndReveal()
        {
            base.EndReveal();
            PlayAnimation("Unlocked");
            // Reads StageName directly here, whereas the setup methods use Stage.Name; the same
            // "Stage" removal builds the clip name.
            PlayMarkerAnimation(StageName.Replace("Stage", ""));
        }
        #endregion
        #region Completion
        /// <summary>
        /// Checks in order: the cheat forces true; no networked host, or a save that is not a
        /// SaveGame, gives false; otherwise the save decides by StageName.
        /// </summary>
        public override bool WasCompleted()
        {
            // Returns true if we should open the level
            if(CheatManager.Singleton.IsActive((int)CheatType.AllowAccessToUntriggeredStages))
            {
                return true;
            }

            PlayerInfo host = PlayerManager.Singleton.NetworkedHostPlayer;

            if(host == null)
            {
                return false;
            }
            var savingCorroutine = host.Save as SaveGame;

            if(savingCorroutine == null)
            {
                return false;
            }

            return savingCorroutine.IsLevelCompleted(StageName);
        }
        public override bool CanBeUnlocked()
        {
            return true;
        }
        #endregion
        public override string ToString()
        {
            return $"{Name} - Stage={StageName}";
        }
    }
}
