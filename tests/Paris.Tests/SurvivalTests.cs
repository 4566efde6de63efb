using System.Linq;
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
using Paris.Game.Triggers;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Survival starts from CharacterSelect: SurvivalInfo.Start picks the dimension, the
    /// SurvivalContext's manager loads its scene, prepares and starts the first wave, and its
    /// spawn-in cutscene brings the hero in. The reward vote: once a wave is cleared the manager
    /// opens the wave's two portals, a hero who walks into one votes for it (SurvivalPortal's own
    /// touch check), and the winner's reward leads to the next wave.
    /// </summary>
    [Collection("Game")]
    public class SurvivalTests
    {
        static readonly MethodInfo LaunchGame = typeof(CharacterSelect).GetMethod("LaunchGame", BindingFlags.Instance | BindingFlags.NonPublic);

        static SurvivalManager Manager => (ContextManager.Singleton.CurrentContext as SurvivalContext)?.Manager;

        readonly GameFixture _game;

        public SurvivalTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// As the main menu leaves it for CharacterSelect (survival mode, a fresh run, a player), then
        /// the host's hero is picked and the game launched as Ready does.
        /// </summary>
        void LaunchRun()
        {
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
            _game.Run(() =>
            {
                ((GamePlayerInfo)PlayerManager.Singleton.NetworkedHostPlayer).SelectedCharacter = 0;
                LaunchGame.Invoke(ContextManager.Singleton.CurrentContext, null);
            });
        }

        [Fact]
        public void SurvivalStartLoadsTheDimensionStartsItsFirstWaveAndLandsTheHeroOnItsFloor()
        {
            LaunchRun();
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

        [Fact]
        public void HeroWalkingIntoARewardPortalVotesForItAndTheNextWaveStarts()
        {
            LaunchRun();
            Assert.True(_game.WaitUntil(() => Manager != null && !ContextManager.Singleton.Loading && Manager.IsInArena, 90),
                "The first arena did not open. Output:\n" + _game.Output);

            // The wave's enemies go down; the manager celebrates and opens the reward portals.
            _game.Run(() =>
            {
                foreach (Enemy enemy in Scene2d.Active.GetGameObjectsOfType<Enemy>().Cast<Enemy>().Where(e => e.Active))
                    enemy.Kill();
            });
            Assert.True(_game.WaitUntil(() => Manager.IsInPortalRewardSelection &&
                                              Scene2d.Active.GetGameObjectsOfType<SurvivalPortal>().Cast<SurvivalPortal>().Count(p => p.IsOpen) == 2, 30),
                "The reward portals did not open. Output:\n" + _game.Output);

            // The hero steps onto one of them, as a walk there does.
            var (waves, voted) = _game.Run(() =>
            {
                var portal = Scene2d.Active.GetGameObjectsOfType<SurvivalPortal>().Cast<SurvivalPortal>().First(p => p.IsOpen);
                var hero = (Player)Scene2d.Active.GetPlayer(PlayerManager.Singleton.NetworkedHostPlayer);
                hero.Position = portal.Position;
                return (GameInfo.Singleton.SurvivalInfo.WaveCount, portal);
            });
            Assert.True(_game.WaitUntil(() => voted.Votes.Contains((GamePlayerInfo)PlayerManager.Singleton.NetworkedHostPlayer), 5),
                "The portal took no vote. Output:\n" + _game.Output);

            Assert.True(_game.WaitUntil(() => GameInfo.Singleton.SurvivalInfo.WaveCount == waves + 1 && Manager != null && Manager.IsInArena, 60),
                "The next wave did not start. Output:\n" + _game.Output);

            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
        }
    }
}
