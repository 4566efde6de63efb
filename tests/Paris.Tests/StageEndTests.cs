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
    /// A story stage ends the way the program ends one: its enemies and then its boss are defeated,
    /// the boss's outro leads to the completion screen, and the stage is saved as done in
    /// HOME/Documents/GameSave.sav (read back through SaveSystem).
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
        public void DefeatedBossEndsTheStageWithItsCompletionScreenAndSavesItAsDone()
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
                StageList.Singleton.SwitchToStage(StageList.Singleton.GetStageDataByName("Stage02"));
            });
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

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading));
        }
    }
}
