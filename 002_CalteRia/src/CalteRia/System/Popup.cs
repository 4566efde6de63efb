/*
 * Shows modal messages one at a time from a list kept in ascending priority order, where the last
 * entry is the one on screen. Show inserts each message after the last entry of lower priority,
 * and lays it out at once only if it lands at the end of the list. PreparePopup sizes the text
 * box, centres the window on the game resolution and sets the active buttons and prompts for the
 * message's type. Accept, Cancel, MenuActionX and the reconnect checks in Tick invoke the
 * message's callback and then call DequeueMessage, which removes the last entry and prepares the
 * next one. Init must run before Show, because it caches the named controls and their layout
 * offsets.
 */
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using Paris;


namespace CalteRia.System
{
	public class Popup : MenuBase
	{
		/// <summary>
		/// Width the dialog box switches to when the message wraps to five or more lines at its
		/// default width.
		/// </summary>
		const int BIG_POPUP_WIDTH = 264;

		public Popup() : base(MenuButtons.None, "Menu\\Project\\Popup")
		{
		}

		#region Properties

		public override Color ClearColor { get { return Color.Transparent; } }
		public override bool IsPopupMenu { get { return true; } }

		public MenuController MainController { get; set; } = null;

		/// <summary>
		/// There is no separate hide flag: the popup counts as shown whenever any message is
		/// queued.
		/// </summary>
		public bool Visible { get { return _popupQueue.Count > 0; } }

		/// <summary>
		/// The underlying context keeps ticking when nothing is shown, when the shown message asked
		/// for it, or while the network manager reports a connection.
		/// </summary>
		public bool TickBaseContext { get { return !Visible || CurrentPopup == null || CurrentPopup.TickBaseContext || NetworkManagerBase.Singleton.IsConnected; } }

		public bool DisconnectedControllerPopupActive { get { return CurrentPopup != null && CurrentPopup.Type == PopupType.ReconnectController; } }
		#endregion // Properties

		#region Variables

		/// <summary>
		/// Sorted by ascending PopupPriority, and equal priorities are in reverse arrival order, so
		/// the last element is always the message on screen.
		/// </summary>
		List<PopupMessage> _popupQueue = new List<PopupMessage>();		
		DialogControl _dialog = null;
		NinePatchControl _popupWindow = null;
		MenuObject _titleGroup = null;
		MenuTextControl _titleText = null;

		/// <summary>
		/// The offsets of the dialog and title from the window, taken from the authored layout in
		/// Init, are reapplied after PreparePopup moves the window.
		/// </summary>
		Vector2 _dialogOffsetFromWindow = Vector2.Zero;
		Vector2 _titleOffsetFromWindow = Vector2.Zero;
		Vector2 _dialogInitialBoxSize = Vector2.Zero;

		/// <summary>
		/// Set only for reconnect popups that offer a kick, so that Render draws the button icons
		/// for a controller that is still connected.
		/// </summary>
		PlayerController _kickDisplayController = null;

		TouchButtonControl _acceptTouch = null;
		TouchButtonControl _cancelTouch = null;
		/// <summary>
		/// The layout's default touch textures, restored by Show unless its
		/// resetStandardTouchButtonIcons argument is false.
		/// </summary>
		string _acceptTouchStandardIcon;
		string _acceptTouchStandardIconPressed;
		string _cancelTouchStandardIcon;
		string _cancelTouchStandardIconPressed;
		#endregion // Variables

		#region Public functions

		public FontID TextFont { get; set; } = new FontID();

		public override void Init()
		{
			base.Init();

			// Each named object comes from the menu layout, and every other method assumes these
			// lookups and casts succeeded.
			_popupWindow = (NinePatchControl)_menu.GetMenuObjectByName("Popup");
			_dialog = (DialogControl)_menu.GetMenuObjectByName("DialogControl");
			_dialog.Dlg.ClearOnDone = false;
			_titleGroup = _menu.GetMenuObjectByName("TitleSection");
			_titleText = (MenuTextControl)_menu.GetMenuObjectByName("TitleText");

			// PreparePopup resets the box to this size before measuring each message, so a widened
			// popup does not leave the next one wide.
			_dialogInitialBoxSize = _dialog.BoxSize;
			_dialogOffsetFromWindow = _dialog.Position2D - _popupWindow.Position2D;
			_titleOffsetFromWindow = _titleGroup.Position2D - _popupWindow.Position2D;

			_acceptTouch = (TouchButtonControl)_menu.GetMenuObjectByName("AcceptTouch");
			_acceptTouch.PressCallback += AcceptTouch;
			_cancelTouch = (TouchButtonControl)_menu.GetMenuObjectByName("CancelTouch");
			_cancelTouch.PressCallback += CancelTouch;

			_acceptTouchStandardIcon = _acceptTouch.BackgroundTexturePath;
			_acceptTouchStandardIconPressed = _acceptTouch.BackgroundPressedTexturePath;
			_cancelTouchStandardIcon = _cancelTouch.BackgroundTexturePath;
			_cancelTouchStandardIconPressed = _cancelTouch.BackgroundPressedTexturePath;
		}

		public void SetupButtonDisplayBackground(global::CalteRia.Menu.Control.NinePatchControl background, Point backgroundPositionOffset, Point backgroundSizeOffset)
		{
			ButtonDisplay.Background = background;
			ButtonDisplay.BackgroundPositionOffset = backgroundPositionOffset;
			ButtonDisplay.BackgroundSizeOffset = backgroundSizeOffset;
			ButtonDisplay.RefreshLayout();
		}

		public void SetupButtonDisplayText(Color textColor, Color outlineColor, TextCase textCase)
		{
			ButtonDisplay.TextColor = textColor;
			ButtonDisplay.TextOutlineColor = outlineColor;
			ButtonDisplay.TextCase = textCase;
			ButtonDisplay.RefreshLayout();
		}

		public void SetButtonDisplayText(MenuButtons button, LocID loc)
		{
			ButtonDisplay.SetLocID(button, loc);
		}

		public void SetButtonDisplayFont(FontID fontID)
		{
			ButtonDisplay.Font = fontID;
		}

		public void SetButtonDisplayOrigin(Vector2 origin)
		{
			ButtonDisplay.Origin = origin;
		}

		public void SetButtonDisplayIconAnimationPath(string path)
		{
			ButtonDisplay.Icons.AnimationSetPath = path;
			ButtonDisplay.Icons.Init();
		}

		public void SetButtonDisplayIcon(MenuButtons button, string icon)
		{
			ButtonDisplay.SetIcon(button, icon);
		}

		/// <summary>
		/// Only Accept and Cancel have touch buttons, and any other value is ignored. Show
		/// overwrites these textures with the standard ones unless its reset flag is false.
		/// </summary>
		public void SetTouchButtonDisplayIcon(MenuButtons button, string nonpressed, string pressed)
		{
			if (button == MenuButtons.Accept)
			{
				_acceptTouch.BackgroundTexturePath = nonpressed;
				_acceptTouch.BackgroundPressedTexturePath = pressed;
			}
			else if (button == MenuButtons.Cancel)
			{
				_cancelTouch.BackgroundTexturePath = nonpressed;
				_cancelTouch.BackgroundPressedTexturePath = pressed;
			}
		}

		public enum PopupType
		{
			Ok,			// Player presses accept to dismiss
			OkBack,		// Player can press accept or cancel to dismiss
			/// <summary>
			/// Accept and Cancel do not dismiss this type. It closes through the reconnect checks
			/// in Tick, a kick, or MenuActionX.
			/// </summary>
			ReconnectController,
		}

		/// <summary>
		/// Members declared later rank higher, because Show compares priorities with &lt;.
		/// </summary>
		public enum PopupPriority
		{
			Regular,
			High,
			Urgent,
		}

		public delegate void PopupChoiceCallback(MenuButtons button);

		/// <summary>
		/// Passes an empty title, so PreparePopup hides the title section.
		/// </summary>
		public void Show(PopupPriority priority, string text, PopupType popupType, MenuController controller, PopupChoiceCallback callback = null, bool tickBaseContext = false, bool customPrompt = false, bool resetStandardTouchButtonIcons = true)
		{
			Show(priority, "", text, popupType, controller, callback, tickBaseContext, customPrompt, resetStandardTouchButtonIcons);
		}

		public void Show(PopupPriority priority, string title, string text, PopupType popupType, MenuController controller, PopupChoiceCallback callback, bool tickBaseContext = false, bool customPrompt = false, bool resetStandardTouchButtonIcons = true)
		{
			PopupMessage message = new PopupMessage(priority, title, text, popupType, controller, callback, tickBaseContext, customPrompt);

			// Need to insert at end of same-priority stack
			int index = 0;
			// Scans from the end for the last entry with lower priority. For example, a High
			// message added to [Regular, High, High] stops at index 0 and is inserted at 1, so it
			// waits behind the earlier High messages. An Urgent message goes to index 3 and is
			// shown at once. A Regular message added to [Regular, High] finds nothing lower and
			// goes to index 0.
			for (int i = _popupQueue.Count - 1; i >= 0; --i)
			{
				if (_popupQueue[i].Priority < priority)
				{
					index = i + 1;
					break;
				}
			}

			_popupQueue.Insert(index, message);

			if (resetStandardTouchButtonIcons)
			{
				_acceptTouch.BackgroundTexturePath = _acceptTouchStandardIcon;
				_acceptTouch.BackgroundPressedTexturePath = _acceptTouchStandardIconPressed;
				_cancelTouch.BackgroundTexturePath = _cancelTouchStandardIcon;
				_cancelTouch.BackgroundPressedTexturePath = _cancelTouchStandardIconPressed;
			}

			// This is true only when the queue was empty or the new priority is above every queued
			// one. A popup it displaces stays queued, is shown again after this one is dismissed,
			// and its callback is not invoked.
			if (index == _popupQueue.Count - 1)
			{
				// Play this immediately if it's the new top of the stack
				PreparePopup();
			}
		}

		private void AcceptTouch(TouchButtonControl control)
		{
			Accept(true);
		}

		private void CancelTouch(TouchButtonControl control)
		{
			Cancel();
		}

		public void ClearAllPopups()
		{
			_popupQueue.Clear();
		}

		/// <summary>
		/// Does nothing when the queue is empty, which is how DequeueMessage ends after the last
		/// message.
		/// </summary>
		void PreparePopup()
		{
			if (_popupQueue.Count > 0)
			{
				PopupMessage popup = CurrentPopup;

				// Set text
				_dialog.BoxSize = _dialogInitialBoxSize;
				// The text is played and jumped to its end so that LineCount covers the whole
				// wrapped message before the box is sized.
				_dialog.Dlg.Play(popup.Message, null);
				_dialog.Dlg.GoToEndOfBlock();

				_titleGroup.Visible = !String.IsNullOrEmpty(popup.Title);
				_titleText.OverrideString = popup.Title;

				// Switch to bigger width if needed
				if (_dialog.Dlg.LineCount >= 5)
				{
					_dialog.BoxSize = _dialog.BoxSize.WithX(BIG_POPUP_WIDTH);
					_dialog.Dlg.Play(popup.Message, null);
					_dialog.Dlg.GoToEndOfBlock();
				}

				// Compute boundaries
				int boxWidth = (int)_dialog.BoxSize.X;
				int textHeight = _dialog.Dlg.LineCount * (int)_dialog.LineOffset.Y;
				// For example, 3 lines with LineOffset.Y 12 and TextOffset.Y 8 give 36 + 16 + 10 =
				// 62 pixels.
				int boxHeight = textHeight + (int)_dialog.TextOffset.Y * 2 + 10;

				int titleSectionHeight = 0;
				if (_titleGroup.Visible)
				{
					Rectangle TitleBounds = _titleGroup.GetSelectionZone();
					int titleHeight = TitleBounds.Height;
					// The title and the window still hold their previous positions here, and the
					// title keeps its fixed offset from the window, so this is that offset plus
					// the title's height.
					titleSectionHeight = (int)(TitleBounds.Y - _popupWindow.Position.Y) + titleHeight;
					boxHeight += titleSectionHeight;
				}

				// Centres the box on the game resolution and rounds to whole pixels. For example,
				// width 480 and box width 264 give x = 108.
				_popupWindow.Position = new Vector3((float)Math.Round((EngineSettings.Singleton.GameResolution.X - boxWidth) * 0.5f), (float)Math.Round((EngineSettings.Singleton.GameResolution.Y - boxHeight) * 0.5f), 0);
				// Keeps the X and Y of the size rectangle and replaces only its width and height.
				_popupWindow.Size = new Rectangle(_popupWindow.Size.X, _popupWindow.Size.Y, boxWidth, boxHeight);

				_titleGroup.Position = _titleGroup.Position.WithY(_titleOffsetFromWindow.Y + _popupWindow.Position.Y);

				// The dialog is pushed down by the title section's height, and its box shrinks by
				// the same amount at the next line.
				_dialog.Position = new Vector3(_popupWindow.Position.X + _dialogOffsetFromWindow.X, _popupWindow.Position.Y + _dialogOffsetFromWindow.Y + titleSectionHeight, 0);
				_dialog.BoxSize = new Vector2(boxWidth, boxHeight - titleSectionHeight);

				// Setup button display
				Renderer renderer = Renderer.Singleton;
				// The popup's controller drives both the button icons and the menu's input, and it
				// may be null.
				renderer.ButtonRender.CurrentController = popup.Controller;

				_menu.Controller = popup.Controller;
				this.Controller = popup.Controller;

				// Reset to empty
				ActiveButtons = MenuButtons.None;

				_kickDisplayController = null;
				_acceptTouch.Visible = false;
				_cancelTouch.Visible = false;

				// Add A for kick if applicable
				if (popup.Type == PopupType.ReconnectController && CanKick())
				{
					List<PlayerInfo> players = PlayerManager.Singleton.Players;
					foreach (PlayerInfo player in players)
					{
						if (player != null && player.IsLocalPlayer)
						{
							MainController controller = player.Controller;
							if (controller != null && controller is PlayerController kickController && !InputManagerBase.Singleton.IsDisconnected(controller.GetControllerType(), controller.InputHandle))
							{
								_kickDisplayController = kickController;		// Save this to display when other controllers are complaining
							}
						}
					}	

					ActiveButtons |= MenuButtons.MenuActionX;
					if (!popup.CustomButtonPrompts) ButtonDisplay.SetLocID(MenuButtons.MenuActionX, new LocID("mnuNetworkKick"));
				}

				// Add accept/cancel
				if (popup.Type == PopupType.Ok || popup.Type == PopupType.OkBack)
				{
					ActiveButtons |= MenuButtons.Accept;
					// Touch buttons appear only for touch input, and Tick keeps this in step each
					// frame.
					if (this.Controller?.GetControllerType() == ParisInputType.Touch) _acceptTouch.Visible = true;
					if (!popup.CustomButtonPrompts) ButtonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuConfirm"));
				}

				if (popup.Type == PopupType.OkBack)
				{
					ActiveButtons |= MenuButtons.Cancel;
					if (this.Controller?.GetControllerType() == ParisInputType.Touch) _cancelTouch.Visible = true;
					if (!popup.CustomButtonPrompts) ButtonDisplay.SetLocID(MenuButtons.Cancel, new LocID("mnuBack"));
				}

				// Pauses the current context, passing the popup's controller.
				if (popup.Type == PopupType.ReconnectController && popup.Controller != null) ContextManager.PauseCurrentContext(popup.Controller);

				ButtonDisplay.RefreshLayout();
			}
		}

		public override void Tick(float deltaTime)
		{
			// Does nothing while the queue is empty, so an empty popup neither takes input nor
			// updates touch buttons.
			if (Visible)
			{
				base.Tick(deltaTime);

				// Touch button visibility is rechecked every frame because the controller's input
				// type can change while a popup is shown.
				if (this.Controller?.GetControllerType() != ParisInputType.Touch)
				{
					_acceptTouch.Visible = false;
					_cancelTouch.Visible = false;
				}
				else if (CurrentPopup != null && (CurrentPopup.Type == PopupType.Ok || CurrentPopup.Type == PopupType.OkBack))
				{
					_acceptTouch.Visible = true;
					if (CurrentPopup.Type == PopupType.OkBack)
					{
						_cancelTouch.Visible = true;
					}
				}

				// Check for a controller reconnect
				if (CurrentPopup != null && CurrentPopup.Type == PopupType.ReconnectController && InputManagerBase.Singleton.GameActive)
				{
					if (_menu.Controller != null)
					{
						bool accepted = false;

						// Check if our original controller reconnected
						if (!_menu.Controller.Disconnected())
						{
							accepted = true;
						}
						else
						{
							// Check if their controller is still assigned to a player - may require a kick
							bool playerStillExists = false;
							foreach (PlayerInfo player in PlayerManager.Singleton.Players)
							{
								if (player != null && player.IsLocalPlayer && player.Controller == _menu.Controller)
								{
									playerStillExists = true;
									break;
								}
							}

							if (!playerStillExists) accepted = true;

							// Check for another controller continuing
							ulong newHandle = 0;
							ParisInputType type = InputManagerBase.Singleton.SomeonePressedA(false, true, out newHandle);
							if (type != ParisInputType.None)
							{
								_menu.Controller.SetInputType(type, newHandle);

								// Reset accept so that they don't immediately accept something in the game they came back to
								_menu.Controller.MenuAccept.Action.Reset();

								accepted = true;
							}
						}

						// A kick is checked every frame, even when nothing has been accepted, and
						// takes precedence over acceptance. The callback receives MenuActionX
						// instead of Accept.
						if (HandleKick())
						{
							CurrentPopup.Callback?.Invoke(MenuButtons.MenuActionX);
							DequeueMessage();

						}
						else if (accepted)
						{
							CurrentPopup.Callback?.Invoke(MenuButtons.Accept);
							DequeueMessage();
						}
					}
				}
			}
		}

		/// <summary>
		/// A kick needs more than one local player and a host player whose controller is present
		/// and connected.
		/// </summary>
		public bool CanKick()
		{
			if (PlayerManager.Singleton.GetLocalPlayerCount() <= 1) return false;	// Can't kick if there's only one player

			PlayerInfo hostPlayer = PlayerManager.Singleton.LocalHostPlayer;
			if (hostPlayer == null || hostPlayer.Controller == null || hostPlayer.Controller.Disconnected()) return false;			// Can't kick if host player is gone
			return true;
		}

		/// <summary>
		/// Triggered by the first local player in list order whose MenuActionX was just pressed. It
		/// removes every non-host local player whose controller is missing or disconnected, then
		/// gives the kicking player's controller to the menu. It returns true only when a kick
		/// happened.
		/// </summary>
		private bool HandleKick()
		{
			if (!CanKick()) return false;

			List<PlayerInfo> players = PlayerManager.Singleton.Players;

			// Check if a new controller needs to be assigned
			PlayerInfo kickPlayer = null;
			for (int i = 0; i < players.Count; ++i)
			{
				PlayerInfo player = players[i];
				if (player != null && player.IsLocalPlayer && player.Controller != null && player.Controller.MenuActionX.IsJustTriggered(player.Controller.GetControllerType()))
				{
					kickPlayer = player;
					break;
				}
			}

			// Check for a kick from any other connected controller
			if (kickPlayer != null && kickPlayer.Controller != null)
			{
				PlayerInfo hostPlayer = PlayerManager.Singleton.LocalHostPlayer;

				// Clear out all locals controllers
				for (int i = players.Count - 1; i >= 0; --i)
				{
					PlayerInfo removePlayer = players[i];
					if (removePlayer != null && removePlayer.IsLocalPlayer)
					{
						MainController removeController = removePlayer.Controller;
						if (removeController == null || InputManagerBase.Singleton.IsDisconnected(removeController.GetControllerType(), removeController.InputHandle))
						{
							if (removePlayer != hostPlayer) PlayerManager.Singleton.RemovePlayer(removePlayer.PlayerID);
						}
					}
				}

				// Set to current controller
				_menu.Controller = kickPlayer.Controller;

				// Reset accept so that they don't immediately accept something in the game they came back to
				_menu.Controller.MenuActionX.Action.Reset();

				return true;
			}

			return false;
		}

		/// <summary>
		/// The shown message is the last entry, so removing the end dismisses it. PreparePopup then
		/// lays out the next message, or does nothing if none is left.
		/// </summary>
		private void DequeueMessage()
		{
			if (_popupQueue.Count > 0) _popupQueue.RemoveAt(_popupQueue.Count - 1);
			PreparePopup();
		}

		public override bool Accept(bool mouseClick)
		{
			PopupMessage popup = CurrentPopup;
			if (popup != null)
			{
				switch (popup.Type)
				{
					case PopupType.Ok:
					case PopupType.OkBack:
						{
							AudioManager.Singleton.PlaySound(ConfirmSound);
							popup.Callback?.Invoke(MenuButtons.Accept);
							DequeueMessage();
							// Reset after dequeuing, so the next popup or the menu underneath does
							// not also act on this press.
							_menu.Controller?.MenuAccept.Action.Reset();
							return true;
						}
				}
			}
			// Reached for reconnect popups or an empty queue. A handled press returns early and
			// skips the base behaviour.
			return base.Accept(mouseClick);
		}

		/// <summary>
		/// Only OkBack responds to Cancel. Unlike Accept, base.Cancel still runs after a handled
		/// press.
		/// </summary>
		public override bool Cancel()
		{
			PopupMessage popup = CurrentPopup;
			if (popup != null)
			{
				switch (popup.Type)
				{
					case PopupType.OkBack:
					{
						AudioManager.Singleton.PlaySound(CancelSound);
						popup.Callback?.Invoke(MenuButtons.Cancel);
						DequeueMessage();
						_menu.Controller?.MenuCancel.Action.Reset();
					}
					break;
				}
			}
			return base.Cancel();
		}

		/// <summary>
		/// Only reconnect popups respond to this button, and base.MenuActionX runs in every case.
		/// </summary>
		public override void MenuActionX()
		{
			PopupMessage popup = CurrentPopup;
			if (popup != null)
			{
				switch (popup.Type)
				{
					case PopupType.ReconnectController:
						{
							AudioManager.Singleton.PlaySound(ConfirmSound);
							popup.Callback?.Invoke(MenuButtons.MenuActionX);
							DequeueMessage();
							_menu.Controller?.MenuActionX.Action.Reset();
						}
						break;
				}
			}
			base.MenuActionX();
		}

		/// <summary>
		/// Swaps in the kick display controller just for drawing, so the button prompts show a
		/// connected device's icons, then restores the input controller.
		/// </summary>
		public override void Render()
		{
			if (Visible)
			{
				MenuController controller = this.Controller;

				if (_kickDisplayController != null) this.Controller = _kickDisplayController;

				base.Render();
				this.Controller = controller;
			}
		}

		/// <summary>
		/// Returns null when the queue is empty. Otherwise it returns the last entry, which is the
		/// highest priority and earliest arrival among that priority.
		/// </summary>
		PopupMessage CurrentPopup { get { if (_popupQueue.Count == 0) return null; return _popupQueue[_popupQueue.Count - 1]; } }

		#endregion // Public functions

		#region Messages

		/// <summary>
		/// Holds the arguments of one Show call. They are set once and are read-only from outside.
		/// </summary>
		class PopupMessage
		{
			public PopupPriority Priority { get; private set; }
			public PopupType Type { get; private set; }
			public string Title { get; private set; }
			public string Message { get; private set; }
			public PopupChoiceCallback Callback { get; private set; }
			public MenuController Controller { get; private set; }

			public bool TickBaseContext { get; private set; }
			public bool CustomButtonPrompts { get; private set; }
			public PopupMessage(PopupPriority priority, string title, string message, PopupType type, MenuController controller, PopupChoiceCallback callback, bool tickBaseContext, bool customButtonPrompts)
			{
				Title = title;
				Priority = priority;
				Message = message;
				Callback = callback;
				Type = type;
				Controller = controller;
				TickBaseContext = tickBaseContext;
				CustomButtonPrompts = customButtonPrompts;
			}
		}

		#endregion // Messages
	}
}
