using System.IO;
using System.Linq;
using CalteRia.Context;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// A side mission is redeemed the way the world map does it: once the save holds every
    /// collectible its type lists in the stages, the waypoint's Interact opens the side mission
    /// menu, which gives the reward points and saves the mission as completed
    /// (HOME/Documents/GameSave.sav, read back through SaveSystem).
    /// </summary>
    [Collection("Game")]
    public class SideMissionTests
    {
        readonly GameFixture _game;

        public SideMissionTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void WaypointRedeemsTheCollectedItemsAndSavesTheMissionAsCompleted()
        {
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            var save = _game.Run(() =>
            {
                // A story player with the first hero, as CharacterSelect leaves one.
                if (PlayerManager.Singleton.LocalHostPlayer == null)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0);
                var player = (GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer;
                player.SelectedCharacter = 0;
                player.StartedGame = true;
                GameInfo.Singleton.GameMode = GameMode.Story;

                // The headlines the stages list, picked up as SideMissionCollectible records them.
                var s = (SaveGame)player.Save;
                foreach (var id in StageList.Singleton.CollectibleList[SideMissionCollectible.SideMissionCollectibleType.Headline].IDs)
                    s.OnSideMissionCollectiblePickUp("Stage01", SideMissionCollectible.SideMissionCollectibleType.Headline, id);
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 0f, Color.Black, false, true);
                return s;
            });

            // The map first shows the mission as redeemable (and drops it from that list).
            Assert.True(_game.WaitUntil(() => Scene2d.Active?.HUD is WorldMap && !ContextManager.Singleton.Loading && save.RedeemableSideMissionsToReveal.Count == 0, 60),
                "The world map did not open.");

            var (waypoint, scoreBefore) = _game.Run(() =>
            {
                var wp = Scene2d.Active.GetGameObjectsOfType<WorldMapSideMissionWaypoint>().Cast<WorldMapSideMissionWaypoint>()
                    .First(w => w.CollectiblesTypeNeeded == SideMissionCollectible.SideMissionCollectibleType.Headline);
                Assert.False(save.IsSideMissionCompleted(wp.Id));
                int score = ((GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer).Score;
                wp.Interact((WorldMap)Scene2d.Active.HUD);
                return (wp, score);
            });

            Assert.True(_game.WaitUntil(() => save.IsSideMissionCompleted(waypoint.Id), 30), "The side mission was not completed.");
            Assert.Equal(scoreBefore + waypoint.RewardPoints, _game.Run(() => ((GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer).Score));

            // Read back from the file: the mission is completed.
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && !save.RequestSave && File.Exists(Path.Combine(_game.Home, "Documents", "GameSave.sav"))));
            _game.Run(() =>
            {
                save.CompletedSideMissions.Clear();
                save.RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && !save.RequestLoad));
            Assert.True(_game.Run(() => save.IsSideMissionCompleted(waypoint.Id)), "GameSave.sav does not hold the side mission as completed.");

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading));
        }
    }
}
