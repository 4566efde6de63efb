// Stand-in for the phone's touch screen (the touch stand-in): as an iOS simulator does, the window's
// left mouse button and pointer are one finger. Pressed, moved while held and released, they reach
// MonoGame's TouchPanel as that finger's touches, where the game reads them (TouchPanel.GetState).
// MonoGame DesktopGL does not turn the mouse into touches itself, so the host's event loop (SDL's,
// watched here) hands them on, on the game's thread, as iOS hands its touches to the game view:
// after the game's update, one press or release a frame's time (a refresh), so that a quick click
// lasts a step of the game's as a finger's tap does.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace UIKit
{
    public enum UITouchPhase : long
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
    }

    public static unsafe class TouchScreen
    {
        const uint SDL_MOUSEMOTION = 0x400;
        const uint SDL_MOUSEBUTTONDOWN = 0x401;
        const uint SDL_MOUSEBUTTONUP = 0x402;
        const byte SDL_BUTTON_LEFT = 1;
        /// <summary>The one finger's id.</summary>
        const int FingerId = 1;

        static readonly Queue<(UITouchPhase phase, Vector2 point)> pending = new Queue<(UITouchPhase, Vector2)>();
        static Action<int, TouchLocationState, Vector2> addEvent;
        static Finger finger;
        static bool held;

        /// <summary>
        /// Watches the events of MonoGame's SDL for the left mouse button and the pointer. SDL keeps
        /// a watch added before its start.
        /// </summary>
        internal static void Attach()
        {
            if (addEvent != null)
                return;
            var framework = typeof(TouchPanel).Assembly;
            addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) })
                .CreateDelegate<Action<int, TouchLocationState, Vector2>>();
            var sdl = (IntPtr)framework.GetType("Sdl").GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            var addEventWatch = (delegate* unmanaged[Cdecl]<delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int>, IntPtr, void>)NativeLibrary.GetExport(sdl, "SDL_AddEventWatch");
            addEventWatch(&OnEvent, IntPtr.Zero);
        }

        /// <summary>
        /// The finger touches the screen at a point of the window (in its pixels), moves to it, or
        /// leaves it there; the game gets it after its next update. Called on the game's thread.
        /// </summary>
        public static void Touch(UITouchPhase phase, Vector2 point)
        {
            if (finger == null)
            {
                var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                finger = new Finger(game);
                game.Components.Add(finger);
            }
            pending.Enqueue((phase, point));
        }

        /// <summary>Hands the pending touches to the TouchPanel once the game has updated: the
        /// moves, up to the next press or release, which ends the frame's share. A press or release
        /// waits until a frame's time (the game's TargetElapsedTime) has passed since the last one,
        /// as a screen reports touches once a refresh: an update that runs no step of the game
        /// reads no touches, and MonoGame drops a press released before it was read.</summary>
        sealed class Finger : GameComponent
        {
            TimeSpan sinceLastChange = TimeSpan.MaxValue;

            public Finger(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                if (sinceLastChange < Game.TargetElapsedTime)
                    sinceLastChange += gameTime.ElapsedGameTime;
                while (pending.Count > 0 && (pending.Peek().phase == UITouchPhase.Moved || sinceLastChange >= Game.TargetElapsedTime))
                {
                    var (phase, point) = pending.Dequeue();
                    var state = phase == UITouchPhase.Began ? TouchLocationState.Pressed : phase == UITouchPhase.Moved ? TouchLocationState.Moved : TouchLocationState.Released;
                    addEvent(FingerId, state, point);
                    if (phase != UITouchPhase.Moved)
                    {
                        sinceLastChange = TimeSpan.Zero;
                        break;
                    }
                }
            }
        }

        /// <summary>SDL_EventFilter: every SDL_MouseMotionEvent and SDL_MouseButtonEvent hold
        /// x and y at bytes 20 and 24; the button's number is at byte 16.</summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        static int OnEvent(IntPtr userdata, IntPtr sdlEvent)
        {
            uint type = *(uint*)sdlEvent;
            var point = new Vector2(*(int*)(sdlEvent + 20), *(int*)(sdlEvent + 24));
            if (type == SDL_MOUSEBUTTONDOWN && *(byte*)(sdlEvent + 16) == SDL_BUTTON_LEFT && !held)
            {
                held = true;
                Touch(UITouchPhase.Began, point);
            }
            else if (type == SDL_MOUSEMOTION && held)
            {
                Touch(UITouchPhase.Moved, point);
            }
            else if (type == SDL_MOUSEBUTTONUP && *(byte*)(sdlEvent + 16) == SDL_BUTTON_LEFT && held)
            {
                held = false;
                Touch(UITouchPhase.Ended, point);
            }
            return 1;
        }
    }
}
