using System;
using System.IO;
using System.Threading;
using CalteRia.Context;
using CalteRia.System.Helper;
using Paris.Game.Data;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// The game sets the engine's singletons (ContextManager, Renderer...), so its start runs alone,
    /// after the tests that run in parallel.
    /// </summary>
    [CollectionDefinition("Start", DisableParallelization = true)]
    public class StartCollection
    {
    }

    [Collection("Start")]
    public class StartTests
    {
        /// <summary>
        /// Starts the game as the host does: the program's Main (ProgramIOS.Main) calls
        /// UIApplication.Main, which creates ProgramIOS and calls FinishedLaunching, which creates
        /// Paris and runs it. Once the context named by GameSettings.GameContextEntryPoint is the
        /// current one and loaded, the game's own Exit ends the loop and Main returns.
        /// Needs a display (xvfb-run, as .ci/run does).
        /// </summary>
        [Fact]
        public void StartReachesEntryContextThenExits()
        {
            var main = typeof(global::Paris.Paris).Assembly.EntryPoint;
            Assert.NotNull(main);
            Assert.Equal("ProgramIOS", main.DeclaringType.Name);

            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            bool reached = false;
            var watcher = new Thread(() =>
            {
                var deadline = DateTime.UtcNow.AddMinutes(3);
                while (DateTime.UtcNow < deadline)
                {
                    var cm = ContextManager.Singleton;
                    var game = global::CalteRia.CalteRia.Instance;
                    var settings = GameSettings.Singleton;
                    if (cm != null && game != null && settings != null && cm.CurrentContext != null && !cm.Loading &&
                        cm.CurrentContext.GetType() == Helpers.GetType(settings.GameContextEntryPoint))
                    {
                        reached = true;
                        game.Exit();
                        return;
                    }
                    Thread.Sleep(50);
                }
                global::CalteRia.CalteRia.Instance?.Exit();
            });
            watcher.IsBackground = true;
            watcher.Start();
            try
            {
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
            }
            watcher.Join(TimeSpan.FromSeconds(10));

            Assert.True(reached, "The entry context was not reached. Output:\n" + output);
        }
    }
}
