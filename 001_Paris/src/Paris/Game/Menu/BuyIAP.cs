/*
 * Shows an overlay that offers to unlock the full game through the iOS purchase manager. Show
 * moves the state machine from Idle to MissingIAP, whose constructor builds the price or discount
 * label and enables the accept, back and start buttons. Hide and Cancel return it to Idle, and
 * nothing renders while Idle. Accept starts the premium purchase only in MissingIAP, once a Tick
 * has set _acceptPossible. OnPurchaseComplete and OnPurchaseFailed handle the outcome, and
 * RestorePurchases shows a wait popup that its callbacks replace with a result popup. Init must
 * run first, because it loads the layout and wires the three touch buttons.
 */
using System;
using Foundation;
using Firebase.RemoteConfig;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using static CalteRia.System.Popup;
using Paris.System.FSM;
using CalteRia.Menu;

namespace Paris.Game.Menu
{
public class BuyIAP : MenuBase
{
    protected enum States
    {
        Idle,
        MissingIAP,
    }

    protected AnimatedObjectControl _frame;
    protected TouchButtonControl _unlockGameButton;
    protected TouchButtonControl _notNowButton;
    protected TouchButtonControl _restorePurchasesButton;

    protected GroupControl _restorePurchasesGroup;
    protected GroupControl _unlockGroup;

    protected MenuTextControl _unlockGameText;
    protected MenuTextControl _unlockGameDescription;

    float _unlockGameTextYPos;
    float _notNowTextYPos;

    /// <summary>
    /// Refreshed from the state at the end of each Tick, so it can trail the state by up to one
    /// Tick. Accept checks it together with the state.
    /// </summary>
    bool _acceptPossible;

    /// <summary>
    /// Read by the MissingIAP constructor to choose between the continue-progress and
    /// one-time-payment descriptions.
    /// </summary>
    bool _fromWorldMap;

    public bool IsShowing => _fsm.IsInState((byte)States.MissingIAP);

    public BuyIAP() : base(MenuButtons.None, "")
    {
    }

    public static bool HasUnlockedIAP()
    {
        return true;
    }

    public override void Init()
    {
        base.Init();
        // The layout has to be loaded and initialised before any GetMenuObjectByName lookup. Each
        // explicit cast below throws if the named object has a different control type.
        _menu = ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\BuyIAP");
        _menu.Init();

        _frame = (AnimatedObjectControl)_menu.GetMenuObjectByName("Frame");
        _frame.Visible = false;

        _unlockGameButton = (TouchButtonControl)_menu.GetMenuObjectByName("UnlockGameButton");
        // A touch press goes through the same Accept used by the controller, with mouseClick set
        // to true.
        _unlockGameButton.PressCallback += delegate (TouchButtonControl control)
        {
            Accept(true);
        };
        _unlockGameText = (MenuTextControl)_menu.GetMenuObjectByName("UnlockGameText");
        _unlockGameDescription = (MenuTextControl)_menu.GetMenuObjectByName("UnlockGameDescription");

        _notNowButton = (TouchButtonControl)_menu.GetMenuObjectByName("NotNowButton");
        _notNowButton.PressCallback += delegate (TouchButtonControl control)
        {
            Cancel();
        };

        _restorePurchasesButton = (TouchButtonControl)_menu.GetMenuObjectByName("RestorePurchasesButton");
        _restorePurchasesButton.PressCallback += delegate (TouchButtonControl control)
        {
            RestorePurchases();
        };
    }

    public override void Reset()
    {
        base.Reset();

        _menu.Reset();

        // Reset forces Idle, so the overlay is hidden and draws nothing until the next Show.
        _fsm.SetState((byte)States.Idle);
    }

    public override void Render()
    {
        // In Idle even the base rendering is skipped.
        if (_fsm.IsInState((byte)States.Idle))
        {
            return;
        }

        base.Render();
    }

    public void Show(bool fromWorldMap = false)
    {
        // The flag is stored before the state change so the MissingIAP constructor can read it.
        // When the overlay is already showing, the state change is skipped and only the flag is
        // updated.
        _fromWorldMap = fromWorldMap;
        if (!_fsm.IsInState((byte)States.MissingIAP))
        {
            _fsm.ChangeState((byte)States.MissingIAP);
        }
    }

    public void Hide()
    {
        if (!_fsm.IsInState((byte)States.Idle))
        {
            _fsm.ChangeState((byte)States.Idle);
        }
    }

    public override bool Accept(bool mouseClick)
    {
        // The method returns true whenever this branch runs, whether or not the purchase flow
        // started, so base.Accept is not reached. Only the already-in-flow result gets a popup,
        // with the <store> placeholder filled in; any other start result shows nothing here.
        if (_acceptPossible && _fsm.IsInState((byte)States.MissingIAP))
        {
            var result = iOSServices.PurchaseManager.PurchaseSku(iOSPurchaseManager.SKU_PREMIUM);

            if (result == iOSPurchaseManager.PurchaseFlowStartResult.ErrorAlreadyInPurchaseFlow)
            {
                string alertExtraDescription = LocManager.Singleton.GetString("mnuAuthError") + "\n" + LocManager.Singleton.GetString("mnuAuthErrorDesc");
                alertExtraDescription = alertExtraDescription.Replace("<store>", "AppStore");

                ContextManager.Singleton.Popup.Show(
                    PopupPriority.Regular, alertExtraDescription, PopupType.Ok, Controller, (MenuButtons button) => { });
            }
            return true;
        }

        return base.Accept(mouseClick);
    }

    public override bool Cancel()
    {
        // Hide runs before the base cancel handling, so the overlay is back in Idle first.
        Hide();

        return base.Cancel();
    }


    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // The state machine ticks after the base, and then the frame visibility and
        // _acceptPossible are taken from the state it leaves.
        _fsm.Tick(deltaTime);

        _frame.Visible = _fsm.IsInState((byte)States.MissingIAP);

        _acceptPossible = _fsm.IsInState((byte)States.MissingIAP);

    }

    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(StateIdle);
        _fsm.AddState(StateMissingIAP);
    }

    public void RestorePurchases()
    {
        // A wait popup is shown first. Both callbacks call Popup.Accept(false) before showing
        // their result popup. Zero SKUs gives the nothing-to-restore message and one or more gives
        // the restored message; pressing OK on either hides the overlay. On error only a failure
        // popup is shown and the overlay stays open.
        string alertExtraDescription = LocManager.Singleton.GetString("mnuPleaseWait");

        ContextManager.Singleton.Popup.Show(
            PopupPriority.Regular, alertExtraDescription, PopupType.Ok, Controller);

        iOSServices.PurchaseManager.RestoreCompletedPurchases((string[] skus) =>
        {
            ContextManager.Singleton.Popup.Accept(false);
            if (skus.Length == 0)
            {
                alertExtraDescription = LocManager.Singleton.GetString("mnuNoPurchaseToRestore");
            }
            else if (skus.Length >= 1)
            {
                alertExtraDescription = LocManager.Singleton.GetString("mnuPurchaseRestored");
            }
            ContextManager.Singleton.Popup.Show(
                PopupPriority.Regular, alertExtraDescription, PopupType.Ok, Controller, (MenuButtons button) =>
                {
                    Hide();
                });

        }, (NSError error) =>
        {
            ContextManager.Singleton.Popup.Accept(false);

            alertExtraDescription = LocManager.Singleton.GetString("mnuRestorePurchasesFailed");

            ContextManager.Singleton.Popup.Show(
                PopupPriority.Regular, alertExtraDescription, PopupType.Ok, Controller);
        });
    }

    public void OnPurchaseComplete(string[] skus)
    {
        // Any completed purchase hides the overlay, whatever SKUs are reported.
        Hide();
    }

    public void OnPurchaseFailed(string[] skus)
    {
        // A failed purchase shows an error popup and leaves the overlay open, so the player can
        // try again.
        string alertExtraDescription = LocManager.Singleton.GetString("mnuPurchaseError") + "\n" + LocManager.Singleton.GetString("mnuPurchaseErrorDesc");

        ContextManager.Singleton.Popup.Show(
                PopupPriority.Regular, alertExtraDescription, PopupType.Ok, Controller);
    }

    #region States

    public virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Leaving the prompt disables every menu button.
                ActiveButtons = MenuButtons.None;
                break;
            case FSM.StateStep.PostTick:
            case FSM.StateStep.Render:
            case FSM.StateStep.Destructor:
            case FSM.StateStep.Tick:
                break;
        }
    }

    public virtual void StateMissingIAP(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _frame.Visible = true;
                ActiveButtons = MenuButtons.Accept | MenuButtons.Back | MenuButtons.MenuStart;

                if (_fromWorldMap)
                {
                    _unlockGameDescription.OverrideString = LocManager.Singleton.GetString("mnuContinueProgress");
                }
                else
                {
                    _unlockGameDescription.OverrideString = LocManager.Singleton.GetString("mnuOneTimePayment");
                }

                // The label starts as the unlock text followed by the premium SKU's store price.
                _unlockGameText.OverrideString = LocManager.Singleton.GetString("mnuUnlockFullGame") + " " + iOSServices.PurchaseManager.GetSkuPrice(iOSPurchaseManager.SKU_PREMIUM);
                // The discount rate is received from RemoteConfig
                NSNumber numValue = RemoteConfig.SharedInstance.GetConfigValue("SpecialDiscountRate").NumberValue;
                int result = numValue.Int32Value;
                if (result > 0)
                {
                    _unlockGameText.OverrideString = LocManager.Singleton.GetString("mnuUnlockFullGame") + "\n" + LocManager.Singleton.GetString("mnuDiscount").Replace("<X>", $"{result}");
                }
                break;
            case FSM.StateStep.Tick:
                // The menu layout only ticks while the prompt is showing.
                _menu.Tick(deltaTime);
                break;
            case FSM.StateStep.PostTick:
            case FSM.StateStep.Render:
                break;
            case FSM.StateStep.Destructor:
                // The frame is hidden on leaving the state, matching the per-Tick visibility
                // update.
                _frame.Visible = false;
                break;
        }
    }

    #endregion

}
}
