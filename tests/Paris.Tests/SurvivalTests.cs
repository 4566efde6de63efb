using System.Reflection;
using CalteRia.Context;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.Game.Triggers;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Survival starts from CharacterSelect: SurvivalInfo.Start picks the dimension, the
    /// SurvivalContext's manager loads its scene, prepares and starts the first wave, and its
    /// spawn-in cutscene brings the hero in.
    /// </summary>
    [Collection("Game")]
    public class SurvivalTests
    {
        static readonly MethodInfo LaunchGame = typeof(CharacterSelect).GetMethod("LaunchGame", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly GameFixture _game;

        public SurvivalTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void SurvivalStartLoadsTheDimensionStartsItsFirstWaveAndLandsTheHeroOnItsFloor()
        {
            // As the main menu leaves it for CharacterSelect: survival mode, a fresh run, a player.
            _game.Run(() =>
            {
                if (PlayerManager.Singleton.Players.Count == 0)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0, false);
                GameInfo.Singleton.GameMode = GameMode.Survival;
                GameInfo.Singleton.ResetSurvival();
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 0f, Color.Black);
            });
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is CharacterSelect && !ContextManager.Singleton.Loading),
                "CharacterSelect was not reached. Output:\n" + _game.Output);

            // The host's hero is picked, and the game launched as Ready does.
            _game.Run(() =>
            {
                ((GamePlayerInfo)PlayerManager.Singleton.NetworkedHostPlayer).SelectedCharacter = 0;
                LaunchGame.Invoke(ContextManager.Singleton.CurrentContext, null);
            });
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is SurvivalContext survival && !ContextManager.Singleton.Loading &&
                                              survival.Manager.CurrentWave != null, 60),
                "The survival run did not start its first wave. Output:\n" + _game.Output);

            var (dimension, waveType, waveDimension, block) = _game.Run(() =>
            {
                var manager = ((SurvivalContext)ContextManager.Singleton.CurrentContext).Manager;
                return (GameInfo.Singleton.SurvivalInfo.CurrentDimension.Name, manager.CurrentWave.WaveType, manager.CurrentWave.DimensionID,
                    CalteRia.Scene.Scene2d.Active.GetGameObject2dByName(manager.CurrentWave.NamePrefix + "Block") as CameraBlockTrigger);
            });
            Assert.Equal("Sewers", dimension);
            // The first wave is drawn among the dimension's moderate ones.
            Assert.Equal(SurvivalWaveType.ModerateBattle, waveType);
            Assert.Equal(dimension, waveDimension);
            // The dimension's scene is the active one, with the wave's camera block in it.
            Assert.NotNull(block);

            // The hero spawns at the spawn portal and hops to the spawn point; when the arena
            // opens it stands there on the floor, unhurt (not fallen into a hole).
            Assert.True(_game.WaitUntil(() => ((SurvivalContext)ContextManager.Singleton.CurrentContext).Manager.IsInArena, 30),
                "The first arena did not open. Output:\n" + _game.Output);
            var (z, hp, maxHP) = _game.Run(() =>
            {
                var hero = (Player)CalteRia.Scene.Scene2d.Active.GetPlayer(PlayerManager.Singleton.NetworkedHostPlayer);
                return (hero.Position.Z, hero.HP, hero.MaxHP);
            });
            Assert.Equal(0f, z);
            Assert.Equal(maxHP, hp);

            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
        }
    }
}
