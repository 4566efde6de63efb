using CalteRia.Context;
using CalteRia.System.Helper;
using Paris.Game.Data;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture _game;

        public StartTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// The game starts as the host does: the program's Main (ProgramIOS.Main) calls
        /// UIApplication.Main, which creates ProgramIOS and calls FinishedLaunching, which creates
        /// Paris and runs it, until the context named by GameSettings.GameContextEntryPoint is the
        /// current one and loaded.
        /// </summary>
        [Fact]
        public void StartReachesEntryContext()
        {
            Assert.Equal("ProgramIOS", _game.Main.DeclaringType.Name);
            Assert.True(_game.EntryReached, "The entry context was not reached. Output:\n" + _game.Output);
            Assert.True(_game.Run(() => ContextManager.Singleton.CurrentContext != null));
        }
    }
}
