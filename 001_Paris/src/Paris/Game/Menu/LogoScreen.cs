using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Data;

namespace Paris.Game.Menu
{
    /// <summary>
    /// The logos shown when the game starts (GameSettings.GameContextEntryPoint). After
    /// LOGO_DURATION seconds, or on Accept, the game moves on to the main menu.
    /// </summary>
    public class LogoScreen : MenuBase
    {
        private const float LOGO_DURATION = 3f;
        private const float FADE_DURATION = 1f;

        private float _timer;
        private bool _done;

        public LogoScreen() : base(MenuButtons.Accept, @"Menu\Project\LogoScreen")
        {
        }

        public override void Reset()
        {
            base.Reset();
            _timer = LOGO_DURATION;
            _done = false;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (_timer > 0f)
            {
                _timer -= deltaTime;
                if (_timer <= 0f)
                {
                    GoToMainMenu();
                }
            }
        }

        public override bool Accept(bool mouseClick)
        {
            GoToMainMenu();
            return base.Accept(mouseClick);
        }

        /// <summary>
        /// Requested once, whether the time ran out or the logos were skipped.
        /// </summary>
        private void GoToMainMenu()
        {
            if (_done)
            {
                return;
            }
            _done = true;
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, FADE_DURATION, Color.Black, false, true);
        }
    }
}
