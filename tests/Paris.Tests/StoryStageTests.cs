using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.Menu.Control;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Story's character select by touch: its Accept button stays hidden while the intro runs;
    /// then the Next button moves the host's panel from Leo to the hero after him, three Accept
    /// taps pick, ready and launch it, and the first stage (GameSettings.FirstStageName, through
    /// the StoryIntro cutscene) spawns that hero through its own class.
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
        public void HeroPickedByTapsSpawnsAsItsClassInTheFirstStage()
        {
            _game.EnterStoryCharacterSelect();
            var select = _game.Run(() => (CharacterSelect)ContextManager.Singleton.CurrentContext);
            var host = _game.Run(() =>
            {
                // A new story, as New Game leaves the save, so that Start opens the first stage.
                var player = (GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer;
                ((SaveGame)player.Save).ResetStory();
                return player;
            });
            CharacterSelectionPanel Panel() => GameFixture.HostPanel(select);
            string Hero(int index) => CharacterManager.Singleton.Characters[index].InternalName;

            // Until the intro ends (input disabled) Accept is hidden; then the panel selects a hero, Leo first.
            bool acceptInIntro = false;
            Assert.True(_game.WaitUntil(() =>
            {
                acceptInIntro |= select.DisableInput && GameFixture.Control<TouchButtonControl>(select, "AcceptButtonTouch").Visible;
                return !select.DisableInput && Panel().IsSelectingCharacter;
            }, 30), "Character select's intro never ended.");
            Assert.False(acceptInIntro, "Accept was shown during the intro.");
            Assert.Equal("Leo", _game.Run(() => Hero(Panel().CurrentSelection)));

            _game.TapButton(select, "ChangeCharacterArrowRight");
            Assert.True(_game.WaitUntil(() => Hero(Panel().CurrentSelection) != "Leo", 10), "Next did not move the selection.");
            Assert.Equal("Raphael", _game.Run(() => Hero(Panel().CurrentSelection)));
            _game.AcceptHeroAndStart(select);

            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is Stage && !ContextManager.Singleton.Loading && Scene2d.Active?.GetPlayer(host) != null, 90),
                "No hero spawned in the first stage: " + _game.Run(() => ContextManager.Singleton.CurrentContext) + ". Output:\n" + _game.Output);
            _game.Run(() =>
            {
                Assert.Equal(GameSettings.Singleton.FirstStageName, ((Stage)ContextManager.Singleton.CurrentContext).Data.Name);
                var hero = (Player)Scene2d.Active.GetPlayer(host);
                Assert.Equal("Raphael", Hero(host.SelectedCharacter));
                Assert.IsType<Raphael>(hero);
                Assert.Equal("Raphael", hero.CharacterInfo.InternalName);
            });

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading, 60));
        }
    }
}
