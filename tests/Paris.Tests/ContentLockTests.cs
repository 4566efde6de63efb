using System.Reflection;
using System.Threading;
using CalteRia;
using Paris.Game.System;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class ContentLockTests
    {
        readonly GameFixture _game;

        public ContentLockTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// At the start, the game's thread loads the stage list (StageList.Load in StartInit) while a
        /// preload thread may hold the content lock: it waits, running the threads' blocked actions
        /// (CalteRia.ProcessThreadingBlockedActions) as the game's main thread, and loads once the
        /// lock is free.
        /// </summary>
        [Fact]
        public void GameThreadWaitsForTheContentLockALoadingThreadHolds()
        {
            object contentLock = typeof(ParisContentManager).GetField("mLock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            using var held = new ManualResetEventSlim();
            var loader = new Thread(() =>
            {
                lock (contentLock)
                {
                    held.Set();
                    Thread.Sleep(300);
                }
            });
            loader.Start();
            held.Wait();

            Assert.True(_game.Run(() =>
            {
                StageList.Load();
                return StageList.Singleton != null;
            }));
            loader.Join();
        }
    }
}
