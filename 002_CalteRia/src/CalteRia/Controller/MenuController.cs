/*
 * Menu-level input controller that owns fifteen named menu actions and ticks them every frame
 * against the current input type and handle. DefaultController lazily creates one shared instance
 * and calls Reset on it, which is where every action object is built. Tick must therefore follow a
 * Reset, and Reset is also where the action names are fixed. When disconnection testing is on,
 * Tick raises a single reconnect popup before updating the actions. The controller index is
 * derived from the input type whenever SetInputType runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.System;
using static CalteRia.System.Popup;
using CalteRia.System.Localisation;
using Paris.System.Input;

namespace CalteRia.Controller
{
    public class MenuController : BaseController
    {
        /// <summary>
        /// Created on the first read of DefaultController and returned on every later read.
        /// </summary>
        private static MenuController _defaultControllerInstance = null;
        /// <summary>
        /// True by default; subclasses can switch off the reconnect-popup check through the
        /// protected setter.
        /// </summary>
        public bool TestControllerDisconnection { get; protected set; } = true;
        /// <summary>
        /// Refreshed only in SetInputType, so it can lag if _inputType changes some other way.
        /// </summary>
        protected int _controllerIndex = 0;

        public MenuController()
        {
        }

        public static MenuController DefaultController
        {
            get
            {
                if (_defaultControllerInstance == null)
                {
                    _defaultControllerInstance = new MenuController();
                    // The constructor here does nothing, so Reset is called explicitly to build
                    // the action objects before the shared instance is handed out.
                    _defaultControllerInstance.Reset();
                }
                return _defaultControllerInstance;
            }
        }

        /// <summary>
        /// These properties are assigned only in Reset, which replaces all fifteen with new objects
        /// each time it runs.
        /// </summary>
        public InputDirectionActionID MenuMove { get; private set; }
        public InputDirectionActionID MenuMoveSecondary { get; private set; }
        public InputActionID MenuAccept { get; private set; }
        public InputActionID MenuCancel { get; private set; }
        public InputActionID MenuUp { get; private set; }
        public InputActionID MenuDown { get; private set; }
        public InputActionID MenuLeft { get; private set; }
        public InputActionID MenuRight { get; private set; }
        public InputActionID MenuPause { get; private set; }
        public InputActionID MenuStart { get; private set; }
        public InputActionID MenuBack { get; private set; }
        public InputActionID MenuActionX { get; private set; }
        public InputActionID MenuActionY { get; private set; }
        public InputActionID MenuActionLB { get; private set; }
        public InputActionID MenuActionRB { get; private set; }

        public override void Reset()
        {
            base.Reset();

            // The strings passed here are the action names each ID is built from.
            MenuMove = new InputDirectionActionID("MenuMove");
            MenuMoveSecondary = new InputDirectionActionID("MenuMoveSecondary");
            MenuAccept = new InputActionID("MenuAccept");
            MenuCancel = new InputActionID("MenuCancel");

            MenuUp = new InputActionID("MenuMoveUp");
            MenuDown = new InputActionID("MenuMoveDown");
            MenuLeft = new InputActionID("MenuMOveLeft");
            MenuRight = new InputActionID("MenuMoveRight");

            MenuPause = new InputActionID("MenuPause");
            MenuStart = new InputActionID("MenuStart");
            MenuBack = new InputActionID("MenuBack");
            MenuActionX = new InputActionID("MenuActionX");
            MenuActionY = new InputActionID("MenuActionY");

            MenuActionLB = new InputActionID("MenuActionLB");
            MenuActionRB = new InputActionID("MenuActionRB");
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The popup is shown only while none is already active, so staying disconnected across
            // many ticks does not stack popups.
            if (TestControllerDisconnection)
            {
                if (InputManagerBase.Singleton.IsDisconnected(GetControllerType(), InputHandle))
                {
                    if (!Context.ContextManager.Singleton.Popup.DisconnectedControllerPopupActive)
                        Context.ContextManager.Singleton.Popup.Show(PopupPriority.Urgent, LocManager.Singleton.GetString("errControllerDisconnected"), PopupType.ReconnectController, this, null, true, false, true);
                }
            }

            // Every action is ticked in every frame, including the frame in which the reconnect
            // popup is raised.
            MenuMove.Tick(_inputType, InputHandle, deltaTime);
            MenuMoveSecondary.Tick(_inputType, InputHandle, deltaTime);
            MenuAccept.Tick(_inputType, InputHandle, deltaTime);
            MenuCancel.Tick(_inputType, InputHandle, deltaTime);

            MenuUp.Tick(_inputType, InputHandle, deltaTime);
            MenuDown.Tick(_inputType, InputHandle, deltaTime);
            MenuLeft.Tick(_inputType, InputHandle, deltaTime);
            MenuRight.Tick(_inputType, InputHandle, deltaTime);

            MenuPause.Tick(_inputType, InputHandle, deltaTime);
            MenuStart.Tick(_inputType, InputHandle, deltaTime);
            MenuBack.Tick(_inputType, InputHandle, deltaTime);
            MenuActionX.Tick(_inputType, InputHandle, deltaTime);
            MenuActionY.Tick(_inputType, InputHandle, deltaTime);

            MenuActionLB.Tick(_inputType, InputHandle, deltaTime);
            MenuActionRB.Tick(_inputType, InputHandle, deltaTime);
        }

        /// <summary>
        /// Only the named MenuAction values map to an action; MenuUp, MenuDown, MenuLeft, MenuRight
        /// and both direction actions cannot be reached through this switch.
        /// </summary>
        public InputActionID GetActionIDFromMenuAction(MenuAction button)
        {
            switch (button)
            {
                case MenuAction.Accept:
                    return MenuAccept;

                case MenuAction.Back:
                    return MenuBack;

                case MenuAction.Cancel:
                    return MenuCancel;

                // Move and any unlisted value get a newly constructed ID rather than one of this
                // controller's actions.
                case MenuAction.Move:
                default:
                    return new InputActionID(); // INVALID

                case MenuAction.PageLeft:
                    return MenuActionLB;

                case MenuAction.PageRight:
                    return MenuActionRB;

                case MenuAction.Pause:
                    return MenuPause;

                case MenuAction.Start:
                    return MenuStart;

                case MenuAction.X:
                    return MenuActionX;

                case MenuAction.Y:
                    return MenuActionY;
            }
        }

        public override void SetInputType(ParisInputType inputType, ulong handle)
        {
            base.SetInputType(inputType, handle);
            // The index is computed after the base call, so it reflects whatever _inputType the
            // base leaves behind.
            _controllerIndex = GetControllerIndex();
        }

        public override ParisInputType GetControllerType()
        {
            return _inputType;
        }

        public override GamePadButtonType GetButtonType()
        {
            return InputManagerBase.Singleton.GetButtonType(_inputType);
        }

        public int GetControllerIndex()
        {
            // The index is the input type's offset from Controller1 in the enum, so Controller1
            // gives 0. Keyboard and other non-controller types also return 0, so 0 alone does not
            // identify a controller.
            if (InputManagerBase.IsInputTypeController(_inputType))
                return (int)(_inputType - ParisInputType.Controller1);

            return 0;
        }

        public override void LogDump()
        {
            base.LogDump();
        }
    }
}
