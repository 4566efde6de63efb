using Microsoft.Xna.Framework;
using CalteRia.Graphics;
using CalteRia.System.Input;
using CalteRia.System.UGC;
using Paris.System;

namespace CalteRia
{
    public class CalteRia : Microsoft.Xna.Framework.Game
    {
        public delegate void UpdateDelegate(float gameTime);
        public delegate void DrawDelegate();

        public static CalteRia Instance;
        public static UIKit.UIWindow UiWindow;

        protected UpdateDelegate _updating = null;
        protected DrawDelegate _drawing = null;

        public CalteRia()
        {
            // The main thread names its type as the loading and save threads do, before any of
            // them starts, so Threading records it as the UI thread its checks compare with.
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Main);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Read after base.Initialize, once the services are registered.
            UiWindow = Services.GetService<UIKit.UIWindow>();

            VirtualKeyboard.Init();
        }

        protected override void Update(GameTime gameTime)
        {
            // Update and draw delegates receive elapsed time in seconds.
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_updating != null)
            {
                _updating(deltaTime);
            }
            base.Update(gameTime);
            UGCManager.Singleton.Tick(deltaTime);
            // Fixed time step is off while VSync is on, and it is re-evaluated every update.
            base.IsFixedTimeStep = !Renderer.Singleton.VSync;
        }

        protected override void Draw(GameTime gameTime)
        {
            if (_drawing != null)
            {
                _drawing();
            }
            // Debug stats tick even when no draw delegate is set.
            DebugStats.Tick(gameTime);
        }

        protected virtual void Uninit()
        {

        }

        public virtual void SetDefaultDelegates()
        {

        }

        public void SetDelegates(UpdateDelegate update, DrawDelegate draw)
        {
            // Clearing before += replaces any earlier handlers, so only one update and one draw
            // delegate ever run; null leaves that hook skipped.
            _updating = null;
            _updating += update;
            _drawing = null;
            _drawing += draw;
        }

        /// <summary>
        /// Runs the actions that other threads queued for the main thread and wait on
        /// (Threading.BlockOnUIThread). The main thread calls it while it waits for a lock such a
        /// thread may hold, so neither waits for the other forever.
        /// </summary>
        public void ProcessThreadingBlockedActions()
        {
            Microsoft.Xna.Framework.Threading.Run();
        }

        public virtual void InitSaves()
        {

        }
    }
}
