/*
 * Shows the character-unlocked screen. On Reset it moves every hero marked JustUnlocked in each
 * SaveGame save to Unlocked, flags only the saves it changed, and plays a voice clip. Accepting,
 * either from the touch button or through the base accept path, requests a SaveGame save and
 * switches to the main menu context. Init must run before Tick, because Tick shows or hides the
 * button that Init looks up.
 */
namespace Paris.Game.Menu
{
    #region Using Statements

    using global::System;
    using global::System.Collections.Generic;
    using global::CalteRia;
    using global::CalteRia.Audio;
    using global::CalteRia.Context;
    using global::CalteRia.Controller;
    using global::CalteRia.Menu;
    using global::CalteRia.Menu.Control;
    using global::CalteRia.Save;
    using global::Paris.Game.Data;
    using global::Paris.System.Input;
    using global::Microsoft.Xna.Framework;

    #endregion

    public class CharacterUnlockMenu : MenuBase
    {
        private TouchButtonControl acceptButton;

        // Constructor
        public CharacterUnlockMenu()
            : base(MenuButtons.Accept, "Menu\\Project\\CharacterUnlocked")
        {
        }

        public override void Init()
        {
            base.Init();

            // Set up icons in display
            ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
            ButtonDisplay.Icons.Init();

            ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");

            // The cast throws if the object named AcceptButton is not a TouchButtonControl. Tick
            // uses this field every frame, so it must be set here.
            this.acceptButton = (TouchButtonControl)_menu.GetMenuObjectByName("AcceptButton");

            // Set up controls
            this.acceptButton.PressCallback += new TouchButtonControl.OnPressCallback(this.Accept);
        }

        public override void Reset()
        {
            base.Reset();

            List<SaveGame> games = SaveSystemBase.Singleton.GetSavesOfType<SaveGame>(true);
            foreach (SaveGame save in games)
            {
                bool needsSave = false;

                foreach (HeroInfo hero in save.Heroes)
                {
                    // Only heroes in JustUnlocked become Unlocked; heroes in any other state are
                    // left alone, so running Reset again changes nothing.
                    if (hero.Lockstate == LockState.JustUnlocked)
                    {
                        hero.Lockstate = LockState.Unlocked;
                        needsSave = true;
                    }
                }

                // A save is flagged only if at least one of its heroes changed state, so saves
                // with nothing newly unlocked are not marked.
                if (needsSave == true)
                {
                    save.RequestSave = true;
                }
            }

            AudioManager.Singleton.PlaySound(AudioManager.Singleton.GetSFXIDByName("VO\\LevelComplete"), -1);
        }

        /// <summary>
        /// Matches the touch button's press callback signature and sends touch presses into the
        /// same accept path, with mouseClick set to true.
        /// </summary>
        public void Accept(TouchButtonControl control)
        {
            this.Accept(true);
        }

        public override bool Accept(bool mouseClick)
        {
            base.Accept(mouseClick);

            SaveSystemBase.Singleton.RequestSave(typeof(SaveGame));
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1.0f, Color.Black, false, true);

            return true;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // A null controller falls through to the else branch, so the button is hidden until a
            // touch controller is assigned.
            if (this.Controller != null && this.Controller.GetControllerType() == ParisInputType.Touch)
            {
                this.acceptButton.Visible = true;
            }
            else
            {
                this.acceptButton.Visible = false;
            }
        }
    }
}
