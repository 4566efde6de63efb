using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Helper;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using Paris.System.Input;
using UIKit;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// The game sets the engine's singletons (ContextManager, Renderer...), so the tests that need it
    /// share one start and run alone, after the tests that run in parallel.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Starts the game once, as the host does (the program's Main, with a fresh HOME), waits for the
    /// entry context, then runs the tests' actions on the game's thread, between two of its ticks.
    /// Needs a display (xvfb-run, as .ci/run does).
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly ConcurrentQueue<Action> _queued = new ConcurrentQueue<Action>();
        readonly StringWriter _output = new StringWriter();
        // Console's writer: it locks itself while it writes, so Output reads under the same lock.
        readonly TextWriter _console;
        readonly Thread _thread;
        Exception _mainError;
        // The game's own time, in TimeSpan ticks: the frames it has stepped, each at most 0.05 s as Paris.Tick clamps it.
        long _gameTime;

        public MethodInfo Main { get; }
        public bool EntryReached { get; }
        public string Home { get; }
        public string Output { get { lock (_console) return _output.ToString(); } }
        public double GameSeconds => TimeSpan.FromTicks(Interlocked.Read(ref _gameTime)).TotalSeconds;

        public GameFixture()
        {
            Home = Directory.CreateTempSubdirectory("paris-home").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            _console = TextWriter.Synchronized(_output);
            Console.SetOut(_console);

            Main = typeof(global::Paris.Paris).Assembly.EntryPoint;
            _thread = new Thread(() =>
            {
                try { Main.Invoke(null, new object[] { new string[0] }); }
                catch (Exception e) { _mainError = e; }
            });
            _thread.IsBackground = true;
            _thread.Start();

            var deadline = DateTime.UtcNow.AddMinutes(3);
            while (DateTime.UtcNow < deadline && _thread.IsAlive)
            {
                var cm = ContextManager.Singleton;
                var game = global::CalteRia.CalteRia.Instance;
                var settings = GameSettings.Singleton;
                if (cm != null && game != null && settings != null && cm.CurrentContext != null && !cm.Loading &&
                    cm.CurrentContext.GetType() == Helpers.GetType(settings.GameContextEntryPoint))
                {
                    EntryReached = true;
                    break;
                }
                Thread.Sleep(50);
            }
            if (EntryReached)
                HookUpdate(global::CalteRia.CalteRia.Instance);
        }

        /// <summary>Wraps the game's update delegate so that queued actions run first, on its thread.</summary>
        void HookUpdate(global::CalteRia.CalteRia game)
        {
            var field = typeof(global::CalteRia.CalteRia).GetField("_updating", BindingFlags.Instance | BindingFlags.NonPublic);
            var tick = (global::CalteRia.CalteRia.UpdateDelegate)field.GetValue(game);
            field.SetValue(game, new global::CalteRia.CalteRia.UpdateDelegate(dt =>
            {
                while (_queued.TryDequeue(out var action))
                    action();
                tick(dt);
                Interlocked.Add(ref _gameTime, TimeSpan.FromSeconds(Math.Min(dt, 0.05f)).Ticks);
            }));
        }

        /// <summary>Runs the function on the game's thread before its next tick and returns its result.</summary>
        public T Run<T>(Func<T> function, int timeoutSeconds = 30)
        {
            if (!EntryReached)
                Assert.Fail("The game did not start. Output:\n" + Output + _mainError);
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queued.Enqueue(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                    Assert.Fail("The game did not tick. Output:\n" + Output + _mainError);
            }
            if (error != null)
                throw new Exception("On the game's thread: " + error.Message, error);
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return true; });

        /// <summary>
        /// Checks the condition on the game's thread, a tick at a time, until it holds or the time is up:
        /// timeoutSeconds of the game's own time, which falls behind the clock while a frame takes over
        /// 0.05 s (a busy software renderer), and at most five times that on the clock.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, int timeoutSeconds = 60)
        {
            var end = GameSeconds + timeoutSeconds;
            var deadline = DateTime.UtcNow.AddSeconds(5 * timeoutSeconds);
            while (GameSeconds < end && DateTime.UtcNow < deadline)
            {
                if (Run(condition))
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>A finger taps the screen where the game draws the point (game coordinates).</summary>
        public void Tap(Vector2 point)
        {
            Run(() =>
            {
                var renderer = Renderer.Singleton;
                var onScreen = point * renderer.TotalScale + new Vector2(renderer.RenderArea.X, renderer.RenderArea.Y);
                TouchScreen.Touch(UITouchPhase.Began, onScreen);
                TouchScreen.Touch(UITouchPhase.Ended, onScreen);
            });
        }

        static readonly FieldInfo MenuField = typeof(MenuBase).GetField("_menu", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo ContainerField = typeof(CharacterSelect).GetField("_charContainer", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The menu's control of that name.</summary>
        public static T Control<T>(MenuBase menu, string name) where T : global::CalteRia.MenuObject =>
            (T)((global::CalteRia.GameMenu)MenuField.GetValue(menu)).GetMenuObjectByName(name);

        /// <summary>The host's panel of character select.</summary>
        public static CharacterSelectionPanel HostPanel(CharacterSelect select) =>
            ((CharacterSelectionContainer)ContainerField.GetValue(select)).Panels[PlayerManager.Singleton.LocalHostPlayer.PlayerID];

        /// <summary>A finger taps the middle of the menu's touch button of that name, which must be shown.</summary>
        public void TapButton(MenuBase menu, string name)
        {
            var zone = Run(() =>
            {
                var button = Control<TouchButtonControl>(menu, name);
                Assert.True(button.Visible, name + " is not shown.");
                return button.GetSelectionZone();
            });
            Tap(zone.Center.ToVector2());
        }

        /// <summary>Three taps on character select's Accept pick the host's hero, ready it and start the game, each step seen.</summary>
        public void AcceptHeroAndStart(CharacterSelect select)
        {
            TapButton(select, "AcceptButtonTouch");
            Assert.True(WaitUntil(() => HostPanel(select).IsSelectingPalette, 10), "Accept did not pick the hero.");
            TapButton(select, "AcceptButtonTouch");
            Assert.True(WaitUntil(() => HostPanel(select).IsReady, 10), "Accept did not ready the hero.");
            TapButton(select, "AcceptButtonTouch");
        }

        /// <summary>Opens story's character select as the title screen leaves it: one local touch player, story mode.</summary>
        public void EnterStoryCharacterSelect()
        {
            Context old = Run(() =>
            {
                PlayerManager.Singleton.RemoveAllPlayers();
                PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0, false);
                GameInfo.Singleton.GameMode = GameMode.Story;
                Context current = ContextManager.Singleton.CurrentContext;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 0f, Color.Black);
                return current;
            });
            Assert.True(WaitUntil(() => ContextManager.Singleton.CurrentContext is CharacterSelect && ContextManager.Singleton.CurrentContext != old && !ContextManager.Singleton.Loading, 60),
                "Character select was not reached. Output:\n" + Output);
        }

        public void Dispose()
        {
            global::CalteRia.CalteRia.Instance?.Exit();
            _thread.Join(TimeSpan.FromSeconds(20));
        }
    }
}
