/*
 * Base class for a game HUD that owns a state machine, an optional on-screen button strip and the
 * menu controller that drives them. Each Tick advances the state machine, then turns controller
 * presses or strip clicks into calls to virtual menu actions that subclasses override. It then
 * watches for input from a different kind of device and switches the player, controller and button
 * prompts over to it. Render draws the state machine and, unless input is disabled, the strip; the
 * other render and network hooks are left empty for subclasses.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;


namespace CalteRia.Scene.HUD {
	public class GameHUD : ParisObject
	{
		protected bool _paused = false;
		protected MenuController _controller = null;
		protected FSM _fsm = new FSM();
		protected ButtonDisplay _buttonDisplay = null;

		//!!!! Using this while using the ButtonDisplay will probably break things, in that the Render() for the ButtonDisplay won't be hit.
		//Set IgnoreFreezeFrame to true and skip the ButtonDisplay->Render() in this class' Render() call.
		public virtual bool DisableInput	// Sometimes you just don't want to have the Input Handled here.
		{
			get;
			set;
		} = false;

		public bool IgnoreFreezeFrame {		// Freeze frame freezes the controller accepting inputs until context rendering is over
			get;
			set;
		} = false;	// some will turn this on if they don't want to be frozen.



		public GameHUD()
		{
		}

		public virtual bool Paused {
			get {
				return _paused;
			}
			set {
				_paused = value;
				// The Menu action set is reset on every assignment, even when the value does not
				// change.
				InputActionManager.Singleton.GetActionSet("Menu").Reset();
			}
		}

		public virtual MenuController PauseOwner {
			get {
				return _controller;
			}
			set {
				_controller = value;
				// The button strip follows the owner so its prompts match that controller.
				if(_buttonDisplay != null)
					_buttonDisplay.CurrentController = _controller;
			}
		}

		public virtual bool CanMenuPause => !Paused;

		public virtual bool ShouldUpdateGameTime { 
			get {
				return true;
			}
		}

		public virtual bool InMenu 
		{
			get => Paused;
		}

		public ButtonDisplay ButtonDisplay 
		{
			get => _buttonDisplay;
		}

		public override void Init()
		{
			base.Init();
			// Going through the Paused setter means Init also resets the Menu action set.
			Paused = false;
			_fsm.Init();
			// AddStates runs after _fsm.Init, so subclasses add their states to an initialised
			// machine.
			AddStates();
		}

		public virtual void ContextFadeIn()
		{

		}

		protected virtual void AddStates()
		{
			
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			LinkMessage((int)MessageType.LanguageChange);
		}

		public override void ProcessMessage( ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			switch((MessageType)messageType)
			{
				case MessageType.LanguageChange:
					OnLanguageChanged();
					break;
			}
		}

		public override void Uninit()
		{
			base.Uninit();
			_fsm.Uninit();
		}

		public virtual void Load()
		{
		}

		public virtual void PostReset()
		{

		}

		public virtual void Tick( float deltaTime)
		{
			_fsm.PreTick();
			_fsm.Tick(deltaTime);
			if(_controller != null)
			{
				// Controller input is skipped on a tick where the state machine reports a change.
				// Only the first matching button in this chain fires per tick.
				if (!DisableInput && !_fsm.HasChanged) {
					if (_controller.IsJustTriggered(_controller.MenuActionX))
						MenuActionX();
					else if (_controller.IsJustTriggered(_controller.MenuActionY))
						MenuActionY();
					else if (_controller.IsJustTriggered(_controller.MenuActionLB))
						MenuActionLB();
					else if (_controller.IsJustTriggered(_controller.MenuActionRB))
						MenuActionRB();
					else if (_controller.IsJustTriggered(_controller.MenuAccept))
						Accept();
					else if (_controller.IsJustTriggered(_controller.MenuCancel))
						Cancel();
					else if (_controller.IsJustTriggered(_controller.MenuActionLB))
						MenuPageLeft();
					else if (_controller.IsJustTriggered(_controller.MenuActionRB))
						MenuPageRight();
					else if (_controller.IsJustTriggered(_controller.MenuBack))
						MenuActionBack();
				}
			}

			if(_buttonDisplay != null)
			{
				_buttonDisplay.Tick(deltaTime);

				if (!DisableInput)
				{
					// Clicks are handled even when the state machine changed. They can fire an
					// action on the same tick as a controller press.
					if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionX)
						MenuActionX();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionY)
						MenuActionY();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionLB)
						MenuActionLB();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionRB)
						MenuActionRB();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.Accept)
						Accept();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.Cancel)
						Cancel();
					else if (_buttonDisplay.JustClickedButton == MenuButtons.Back)
						MenuActionBack();
				}
			}
            
			//---Reassign players to devices.
			ulong id = 0;
			// Polls every device; id receives the device that produced the input.
			ParisInputType inputType = InputManagerBase.Singleton.SomeonePressedSomething( true, true, out id);
			if(inputType != ParisInputType.None)
			{
                // With no current controller on the button renderer, Xbox prompts are taken as the
                // old type, so input from an Xbox-style device causes no switch.
                GamePadButtonType oldType = (Renderer.Singleton.ButtonRender.CurrentController != null) ? Renderer.Singleton.ButtonRender.CurrentController.GetButtonType() : GamePadButtonType.XBOX;
                GamePadButtonType newType = InputManagerBase.Singleton.GetButtonType(inputType);
				if( oldType != newType)
				{
					// Only player 0 is reassigned.
					if(PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null)
					{
						// Reassign local player in Single player game when new input detected
						PlayerManager.Singleton.Players[0].Reassign(inputType, id);
					}
					if(_controller != null)
					{
						_controller.SetInputType(inputType, id);
					}
					// This sets the renderer's controller to null when the HUD has no owner.
					Renderer.Singleton.ButtonRender.CurrentController = _controller;
					if(_buttonDisplay != null)
					{
						_buttonDisplay.RefreshLayout();
					}
				}
			}
		}

		public virtual void MenuActionX()
		{
		}

		public virtual void MenuActionY()
		{
		}

		public virtual void MenuActionLB()
		{
		}

		public virtual void MenuActionRB()
		{
		}

		public virtual void Accept()
		{
		}

		public virtual void Cancel()
		{
		}

		public virtual void MenuPageLeft()
		{
		}

		public virtual void MenuPageRight()
		{
		}

		public virtual void MenuActionBack()
		{
		}

		public virtual void OnLanguageChanged()
		{
		}

		public void SetupButtonDisplay(Vector2 origin, TextCase textCase = TextCase.Normal)
		{
			// Replaces any earlier strip. Labels are set here only for Accept and Cancel.
			_buttonDisplay = new ButtonDisplay(origin,  textCase);
			_buttonDisplay.SetLocID( MenuButtons.Accept, new LocID("mnuConfirm"));
			_buttonDisplay.SetLocID( MenuButtons.Cancel, new LocID("mnuBack"));
		}

		public void StartRender()
		{
			// With an owner, the strip layout is rebuilt only when its controller changes. Without
			// one, the default controller is applied and the layout is rebuilt on every call.
			if(_controller != null)
			{
				Renderer.Singleton.ButtonRender.CurrentController = _controller;
				if(_buttonDisplay != null && _buttonDisplay.CurrentController != _controller) {
					_buttonDisplay.CurrentController = _controller;
					_buttonDisplay.RefreshLayout();
				}
			}
			else
			{
				Renderer.Singleton.ButtonRender.CurrentController = MenuController.DefaultController;
				if(_buttonDisplay != null)
				{
					if(_buttonDisplay != null) {
						_buttonDisplay.CurrentController = MenuController.DefaultController;
						_buttonDisplay.RefreshLayout();
					}
				}
			}
		}

		public void StopRender()
		{

		}

		protected void RenderGameObjectForHUD()
		{
			foreach(GameObjectData go in Scene2d.Active.GameObject2dList)
			{
				GameObject2d gameObject = go.GameObject;
				// Missing or inactive objects are skipped.
				if(gameObject != null && gameObject.Active)
					gameObject.RenderHUD();
			}
		}

		public virtual void Render()
		{
			_fsm.Render();
			// The strip is skipped while input is disabled, which is why the warning on
			// DisableInput applies.
			if(_buttonDisplay != null && !DisableInput)
				_buttonDisplay.Render();
		}

		public virtual void RenderSecondaryView()
		{
		}

		public virtual void RenderMainHUDForCamera()
		{
		}

		public virtual void RenderOverDrapes()
		{

		}

		public virtual void RenderUnderGame()
		{
		}

		public virtual void RenderOverFade()
		{
		}

		public virtual void RenderWrapped()
		{
		}

		public virtual void WriteNetworkGameSync(BinaryWriter writer)
		{
		}

		public virtual bool ReadNetworkGameSync(BinaryReader reader)
		{
			// Returns true by default, reporting success for HUDs with nothing to sync.
			return true;
		}

		public virtual bool ReadContextMessage(BinaryReader reader)
		{
			return true;
		}
	}
}
