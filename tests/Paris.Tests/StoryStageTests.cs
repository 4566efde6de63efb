using System.Reflection;
using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.System;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Story: character select launches the first stage (GameSettings.FirstStageName, through the
    /// StoryIntro cutscene) and the chosen hero spawns in it.
    /// </summary>
    [Collection("Game")]
    public class StoryStageTests
    {
        readonly GameFixture _game;

        public StoryStageTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void LaunchGameFromCharacterSelectSpawnsTheHeroInTheFirstStage()
        {
            _game.EnterStoryCharacterSelect();

            var host = _game.Run(() =>
            {
                var player = (GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer;
                player.SelectedCharacter = (byte)CharacterManager.Singleton.Characters.FindIndex(c => c.InternalName == "Leo");
                typeof(CharacterSelect).GetMethod("LaunchGame", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ContextManager.Singleton.CurrentContext, null);
                return player;
            });

            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is Stage && !ContextManager.Singleton.Loading && Scene2d.Active?.GetPlayer(host) != null, 90),
                "The hero did not spawn in the first stage: " + _game.Run(() => ContextManager.Singleton.CurrentContext) + ". Output:\n" + _game.Output);
            _game.Run(() =>
            {
                var stage = (Stage)ContextManager.Singleton.CurrentContext;
                Assert.Equal(GameSettings.Singleton.FirstStageName, stage.Data.Name);
                Assert.IsType<Leonardo>(Scene2d.Active.GetPlayer(host));
            });

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading, 60));
        }
    }
}
