/*
 * Shows an end-of-level card whose animation comes from the static LevelID and plays the outro
 * music once Init runs. It returns to the world map context after a fixed number of ticks, or at
 * once when the player accepts or cancels.
 */
using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Data;

namespace Paris.Game.Menu
{
    public class OutroCard : MenuBase
    {
        private const int OUTRO_CARD_TIME = 500;

        /// <summary>
        /// Must be set before Reset runs, because Reset copies it into the card's current animation
        /// name.
        /// </summary>
        public static string LevelID = "";

        private int _timer;

        AnimatedObjectControl _card;
        
        public OutroCard()
            : base(MenuButtons.None, "Menu\\Project\\OutroCard")
        {

        }

        public override void Init()
        {
            base.Init();

            _timer = 0;

            _card = (AnimatedObjectControl)_menu.GetMenuObjectByName("Card");
            AudioManager.Singleton.PlayMusic("LevelOutro", false, false);
        }

        public override void Reset()
        {
            base.Reset();
            _card.Animator.CurrentAnimationName = LevelID;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // Counts ticks, not seconds: deltaTime is unused, so the switch fires on the 501st
            // Tick after Init and its real duration depends on the tick rate.
            if (_timer >= OUTRO_CARD_TIME)
            {
                _timer = 0;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1.0f, Color.Black, false, true);
            }
            else
            {
                _timer++;
            }
        }

        public override bool Accept(bool mouseClick)
        {
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1.0f, Color.Black, false, true);

            return base.Accept(mouseClick);
        }

        public override bool Cancel()
        {
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextWorldMap, 1.0f, Color.Black, false, true);

            return base.Cancel();
        }


    }
}
