using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalteRia.Context;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.Scene.HUD;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// A story stage ends the way the program ends one: its enemies and then its boss are defeated,
    /// the boss's outro leads to the completion screen, and the stage is saved as done in
    /// HOME/Documents/GameSave.sav (read back through SaveSystem). Started from its waypoint on the
    /// world map, the stage is where the map places the van after it; the map then reveals the level
    /// the stage unlocked and drives the van to it; there, Cancel on the exit popup gives the map
    /// back to the taps.
    /// </summary>
    [Collection("Game")]
    public class StageEndTests
    {
        readonly GameFixture _game;

        public StageEndTests(GameFixture game)
        {
            _game = game;
        }

        static Enemy[] ActiveEnemies() =>
            Scene2d.Active?.GetGameObjectsOfType<Enemy>().Cast<Enemy>().Where(e => e.Active && !e.IsDead).ToArray() ?? new Enemy[0];

        [Fact]
        public void DefeatedBossEndsTheStageWithItsCompletionScreenSavesItAsDoneAndTheMapPlacesTheVanAtIt()
        {
            string path = Path.Combine(_game.Home, "Documents", "GameSave.sav");
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                // A story player with the first hero, as CharacterSelect leaves one.
                if (PlayerManager.Singleton.LocalHostPlayer == null)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0);
                var player = (GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer;
                player.SelectedCharacter = 0;
                player.StartedGame = true;
                GameInfo.Singleton.GameMode = GameMode.Story;
                // Stage01 done, so the map opens Level02, whose waypoint starts Stage02 as the map's start button does.
                ((SaveGame)player.Save).GetOrCreateLevelInfo("Stage01").CompletionCount = 1;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 0f, Color.Black, false, true);
            });
            Assert.True(_game.WaitUntil(() => Scene2d.Active?.HUD is WorldMap && !ContextManager.Singleton.Loading, 60), "The world map did not open.");
            _game.Run(() => ((WorldMapWaypoint)Scene2d.Active.GetGameObject2dByName("Level02")).Interact((WorldMap)Scene2d.Active.HUD));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is Stage && !ContextManager.Singleton.Loading && ActiveEnemies().Length > 0),
                "The stage did not start with its enemies. Output:\n" + _game.Output);

            // Each wave is defeated in turn: the Mousers, then the boss.
            bool bossDefeated = false;
            Assert.True(_game.WaitUntil(() =>
            {
                foreach (var enemy in ActiveEnemies())
                {
                    bossDefeated |= enemy is Boss;
                    enemy.Kill();
                }
                return bossDefeated;
            }), "The boss never came.");

            var save = _game.Run(() => (SaveGame)PlayerManager.Singleton.LocalHostPlayer.Save);
            Assert.True(_game.WaitUntil(() => (Scene2d.Active?.HUD as MainHUD)?.InMenu == true && save.IsLevelCompleted("Stage02")),
                "No completion screen. Output:\n" + _game.Output);
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && !save.RequestSave && File.Exists(path)), "No game save file.");

            // Read back from the file: the stage is done.
            _game.Run(() =>
            {
                save.LevelsInfo.Clear();
                save.RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && !save.RequestLoad));
            Assert.True(_game.Run(() => save.IsLevelCompleted("Stage02")), "GameSave.sav does not hold Stage02 as done.");

            // A tap moves on to the world map, which places the van at the stage last played.
            for (int i = 0; i < 20 && !_game.Run(() => Scene2d.Active?.HUD is WorldMap); i++)
            {
                _game.Tap(new Vector2(240, 135));
                _game.WaitUntil(() => Scene2d.Active?.HUD is WorldMap, 1);
            }
            Assert.True(_game.WaitUntil(() => Scene2d.Active?.HUD is WorldMap && !ContextManager.Singleton.Loading, 60), "The world map did not open.");
            var vehicle = _game.Run(() => (WorldMapVehicle)Scene2d.Active.GetGameObject2dByName("Vehicle"));
            Assert.Equal("Level02", _game.Run(() => vehicle.CurrentWaypoint?.Name));

            // The exit block asks to leave the map; Cancel gives the map back, and a tap on the next waypoint drives the van to it.
            var map = _game.Run(() => (WorldMap)Scene2d.Active.HUD);
            var fsm = (FSM)typeof(GameHUD).GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            var vehicleState = (int)Enum.Parse(typeof(WorldMap).GetNestedType("States", BindingFlags.NonPublic), "Vehicle");
            // Stage02 unlocked Level03: the map reveals it and drives the van there, then gives the map back.
            Assert.True(_game.WaitUntil(() => fsm.CurrentState == vehicleState && vehicle.CurrentWaypoint?.Name == "Level03" && !vehicle.IsMoving, 60),
                "The map did not reveal Level03 and drive the van to it.");
            var menu = (CalteRia.GameMenu)typeof(WorldMap).GetField("_menu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
            _game.Tap(_game.Run(() => menu.GetMenuObjectByName("ButtonLeaveMap").GetSelectionZone().Center.ToVector2()));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.Popup.Visible, 10), "The exit block opened no popup.");
            _game.TapButton(ContextManager.Singleton.Popup, "CancelTouch");
            Assert.True(_game.WaitUntil(() => !ContextManager.Singleton.Popup.Visible, 10), "Cancel did not close the popup.");
            _game.Tap(_game.Run(() => Scene2d.Active.GetGameObject2dByName("Level02").GetSelectionZone().Center.ToVector2()));
            Assert.True(_game.WaitUntil(() => vehicle.IsMoving || vehicle.CurrentWaypoint?.Name == "Level02", 10), "After Cancel the map took no waypoint tap.");

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading));
        }
    }
}
