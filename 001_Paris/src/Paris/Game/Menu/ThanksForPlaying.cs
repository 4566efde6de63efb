/*
 * Shows a closing menu with an Accept button and music, then returns to the main-menu context.
 * Tick leaves with a 2.5-second black fade once the purchase menu reports it is not showing.
 * Accept leaves with a 0.5-second fade. Both paths go through DoneThanks.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Data;
using Paris.Game.Menu;

namespace Paris.Game.Menu
{
    public class ThanksForPlaying : MenuBase
    {
        bool isIAPPopupShowing;

        public ThanksForPlaying() : base(MenuButtons.None, @"Menu\Project\ThanksForPlaying")
        {
            
        }

        public override void Init()
        {
            base.Init();
            // The animation path has to be set before Icons.Init, so the Accept icon can then be
            // set.
            base.ButtonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
            base.ButtonDisplay.Icons.Init();
            base.ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");

            GameContextManager.Singleton.BuyIAPMenu.Show(false);
        }

        public override void Reset()
        {
            base.Reset();

            // Fades out the current track over 0.2 seconds before the intro-then-loop music
            // starts.
            AudioManager.Singleton.StopMusic(0.2f);
            AudioManager.Singleton.PlayMusic("MISC_How_To_Play_Loop", "MISC_How_To_Play_Intro", false, false, 1f);
            base.ButtonDisplay.ActiveButtons = MenuButtons.Accept;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (!GameContextManager.Singleton.BuyIAPMenu.IsShowing)
            {
                DoneThanks(false);
                return;
            }
        }

        private void DoneThanks(bool skipped)
        {
            // Fade length: a skip by Accept gives 0.5 seconds, and the automatic exit gives 2.5
            // seconds.
            float fadeOut = skipped ? 0.5f : 2.5f;
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, fadeOut, Color.Black, false, true);

        }

        public override bool Accept(bool mouseClick)
        {
            // The context switch is requested before the base class handles the button.
            DoneThanks(true);
            return base.Accept(mouseClick);
        }
    }   
}
