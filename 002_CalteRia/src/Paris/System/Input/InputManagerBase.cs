/*
 * Polls the keyboard, up to six gamepads and the touch panel once per Tick, keeps the previous
 * poll beside the current one, and answers held, just-pressed and just-released queries by
 * comparing the two. Touch stands in for the mouse: the first touch drives drag tracking, pointer
 * position and click tests, and a VirtualStick built on first use supplies stick-like directions.
 * Gamepad rumble is timed per slot and re-applied each Tick until its timer runs out.
 * ApplyInputFrame overwrites the polled keyboard and first gamepad with recorded data, so it must
 * run after Tick to affect that frame. SomeonePressedSomething runs at the end of Tick and picks
 * the device type that IsInputTypeController() later reports.
 */
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Linq;

using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.System;
using CalteRia.System.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

#endregion

namespace Paris.System.Input
{
	//=============================================================================
	/// <summary>
	/// 
	/// </summary>
	//=============================================================================
	public abstract class InputManagerBase
	{
		#region Fields
		/// <summary>
		/// Per-axis threshold a stick must pass to count as a digital direction;
		/// GetGamePadDirection uses it when smooth is false.
		/// </summary>
		public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE = 0.5f;
		/// <summary>
		/// Square of the acceptance value (0.5 × 0.5), compared against LengthSquared so the smooth
		/// path needs no square root.
		/// </summary>
		public const float INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR = 0.25f;
		/// <summary>
		/// Number of gamepad slots polled; every per-controller array is this long, and button
		/// queries fold indices of 6 or more back to slot 0.
		/// </summary>
		public const int MAX_CONTROLLERS = 6;

		/// <summary>
		/// Set by the constructor to the most recently built instance; the static helpers that read
		/// Singleton depend on one having been created.
		/// </summary>
		static InputManager singleton = null;

		/// <summary>
		/// Selects the glyph set GetButtonType reports for controllers: 0, 1 and 2 map to three pad
		/// types, and any other value falls back to the first.
		/// </summary>
		public static int DisplayButtonsType;

		// keyboard state fields

		private KeyboardState keyboardState = Keyboard.GetState();
		/// <summary>
		/// Keyboard snapshot from the previous Tick; Reset also overwrites it with the current
		/// snapshot.
		/// </summary>
		private KeyboardState keyboardOldState = Keyboard.GetState();
		bool[] keyboardIgnore = new bool[256];
		Array _enumKeys = null;

		// gamepad state fields

		private GamePadState[] gamePadState = new GamePadState[MAX_CONTROLLERS];
		/// <summary>
		/// Previous-tick pad snapshots, compared with gamePadState for just-pressed and
		/// just-released tests and for stick and trigger edge detection.
		/// </summary>
		private GamePadState[] gamePadOldState = new GamePadState[MAX_CONTROLLERS];
		private GamePadCapabilities[] gamePadCapabilities = new GamePadCapabilities[MAX_CONTROLLERS];

		/// <summary>
		/// Per-slot rumble forces stored by SetRumble; Tick re-applies them while the slot's timer
		/// stays positive.
		/// </summary>
		float[] gamePadRumbleLeftForce = new float[MAX_CONTROLLERS];
		float[] gamePadRumbleRightForce = new float[MAX_CONTROLLERS];
		/// <summary>
		/// Remaining rumble time in the units of Tick's deltaTime; zero or less means the slot is
		/// idle.
		/// </summary>
		float[] gamePadRumbleTimer = new float[MAX_CONTROLLERS];
		/// <summary>
		/// Per-slot switch checked before vibration starts; a stop request with both forces at zero
		/// ignores it. Every slot starts enabled.
		/// </summary>
		bool[] allowRumble = new bool[MAX_CONTROLLERS];

		// fullscreen hotkey stuff

		private bool wasFullscreenHotkeyPressed = false;
		/// <summary>
		/// Alt+Enter state for this and the previous Tick, compared by
		/// IsFullscreenHotkeyJustPressed so it fires once per press.
		/// </summary>
		private bool isFullscreenHotkeyPressed = false;

		// i have to change things for touch. touch screen should count as mouse controls, etc. :S

		VirtualStick virtualStick = null;

		/// <summary>
		/// Touch snapshots of the previous and current Tick; every touch query compares these two.
		/// </summary>
		TouchCollection prevTouchState = TouchPanel.GetState();
		TouchCollection touchState = TouchPanel.GetState();
		/// <summary>
		/// Game-space position of the first touch at its last Pressed or Moved event, and the step
		/// since the one before; GetPanDirection exposes the step only while dragging.
		/// </summary>
		Vector2 lastTouchedPosition = Vector2.Zero;
		Vector2 dragDirection = Vector2.Zero;

		/// <summary>
		/// Last device type adopted by Tick; it starts as Touch and only ever changes to Touch or a
		/// controller type.
		/// </summary>
		ParisInputType inputType = ParisInputType.Touch;

		// mouse stuff

		private MouseState mouseState = Mouse.GetState();
		/// <summary>
		/// mouseOldState feeds the scroll comparisons; oldMousePos is rewritten each Tick from
		/// GetMousePosition and also by SetMousePosition and ResetMouse.
		/// </summary>
		private MouseState mouseOldState = Mouse.GetState();
		private Vector2 oldMousePos = Vector2.Zero;

		// replay stuff
		public int currentPlaybackFrameIndex = 0;
		public float playbackTime = 0.0f;

		/// <summary>
		/// Cleared at the start of every Tick, so once set it stays true only until the next Tick.
		/// </summary>
		public bool JustPressedBackHardware = false;

		public enum RecordingState
		{
			Idle,
			Recording,
			Playing
		}

		public RecordingState recordingState = RecordingState.Idle;


		#endregion

		#region Setup
		//-------------------------------------------------------------------------
		/// <summary>
		/// 
		/// </summary>
		//-------------------------------------------------------------------------
		public InputManagerBase()
		{
			// The cast requires the concrete object to be an InputManager, otherwise the
			// constructor throws InvalidCastException; each new instance replaces the previous
			// Singleton.
			singleton = (InputManager)this;
			IsJapanese = false;
			GameActive = true;

			// Cached once so per-tick key scans do not rebuild the array; IsPressingSomething
			// still calls Enum.GetValues on its own.
			_enumKeys = Enum.GetValues(typeof(Keys));

			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				allowRumble[i] = true;
				// Seeds the current pad state without a dead zone so the first Tick has an old
				// state to compare with; Tick polls with GamePadDeadZone.Circular afterwards.
				gamePadState[i] = GamePad.GetState((PlayerIndex)i);
			}
		}

		public static InputManager Singleton
		{
			get { return singleton; }
		}

		/// <summary>
		/// When false, Tick replaces keyboard and pad polls with empty states and stops rumble, so
		/// every press query reads as released; touch is still polled.
		/// </summary>
		public bool GameActive
		{
			get;
			set;
		}

		/// <summary>
		/// Indexed by controller slot; a replacement array must keep MAX_CONTROLLERS entries
		/// because rumble code indexes it by slot.
		/// </summary>
		public bool[] AllowRumble
		{
			get { return allowRumble; }
			set { allowRumble = value; }
		}

		public bool IsJapanese
		{
			get;
			set;
		}

		public bool RelativeMouseMovementActive
		{
			get;
			set;
		}

		public static bool DualStickMode
		{
			get;
			set;
		}

		public static int KeyboardControlPresetID
		{
			get;
			set;
		}

		/// <summary>
		/// Always true here; derived managers can override it to report when they are ready.
		/// </summary>
		public virtual bool Ready
		{
			get { return true; }
		}

		/// <summary>
		/// Set by Tick when the first touch moves more than 2 game units in one step, and cleared
		/// when that touch is released.
		/// </summary>
		public bool IsDragging
		{
			get;
			set;
		}

		/// <summary>
		/// Builds the stick on first access, which Tick triggers on its first run;
		/// Renderer.Singleton must exist by then.
		/// </summary>
		public VirtualStick VirtualStick
		{
			get
			{
				if (virtualStick == null)
				{
					TouchInit();
				}
				return virtualStick;
			}
		}

		/// <summary>
		/// Empty hook for derived managers.
		/// </summary>
		public virtual void Init()
		{

		}
		#endregion


		#region Update
		//-------------------------------------------------------------------------
		/// <summary>
		/// Updates the input manager.
		/// </summary>
		//-------------------------------------------------------------------------
		public virtual void Tick(float deltaTime)
		{
			// Cleared first so the flag lasts at most one frame.
			JustPressedBackHardware = false;

			// store the old state (saved).

			keyboardOldState = keyboardState;

			// get the input states (not saved).
			//------------------------------------
			if (GameActive)
			{
				// Poll only while active; an empty KeyboardState reads every key as released.
				keyboardState = Keyboard.GetState();
			}
			else
			{
				keyboardState = new KeyboardState();
			}

			// Local result of SomeonePressedSomething; it hides the field of the same name, which
			// is assigned through this. at the end.
			ParisInputType inputType;

			// check for keys that we don't want to register past this point.
			for (int i = 0; i < keyboardIgnore.Length; i++)
			{
				keyboardIgnore[i] = false;   //reset all keys.
			}

			wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
			// Holding Enter with either Alt raises the hotkey flag for this Tick;
			// IsFullscreenHotkeyJustPressed turns it into a single edge.
			if (this.IsKeyPressed(Keys.Enter) && (this.IsKeyPressed(Keys.LeftAlt) || this.IsKeyPressed(Keys.RightAlt)))
			{
				isFullscreenHotkeyPressed = true;
				keyboardIgnore[(int)Keys.Enter] = true;
			}
			else
			{
				isFullscreenHotkeyPressed = false;
			}

			// record the current gamepad state.
			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				// The old state is copied before polling so just-pressed tests compare this Tick
				// with the last.
				gamePadOldState[i] = gamePadState[i];

				if (GameActive)
				{
					gamePadState[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

					// A disabled slot reads as a blank state, and any running rumble is cut once.
					if (IsControllerDisabled(i))
					{
						gamePadState[i] = new GamePadState();

						if (gamePadRumbleTimer[i] > 0)
						{
							gamePadRumbleTimer[i] = 0.0f;
							ApplyRumble(ParisInputType.ControllerMin + i, 0, 0);
						}
					}
					else
					{
						// Running rumble counts down by deltaTime, or ends at once if the slot's
						// rumble was disallowed. Example: duration 0.5 and deltaTime 0.2 leave
						// 0.3, then 0.1, then -0.1, so the motors are re-driven on two Ticks and
						// stopped on the third.
						if (gamePadRumbleTimer[i] > 0.0f)
						{
							if (!AllowRumble[i])
							{
								gamePadRumbleTimer[i] = 0.0f;
							}
							else
							{
								gamePadRumbleTimer[i] -= deltaTime;
							}

							if (gamePadRumbleTimer[i] <= 0.0f)
							{
								ApplyRumble(ParisInputType.ControllerMin + i, 0, 0);
							}
							else
							{
								// Re-sent every Tick while the timer runs, keeping the motors at
								// the stored forces.
								ApplyRumble(ParisInputType.ControllerMin + i, gamePadRumbleLeftForce[i], gamePadRumbleRightForce[i]);
							}
						}
					}
				}
				else
				{
					// Inactive game: blank pads, zero timers and stopped motors for every slot.
					gamePadState[i] = new GamePadState();
					gamePadRumbleTimer[i] = 0.0f;

					ApplyRumble(ParisInputType.ControllerMin + i, 0, 0);
				}
			}


			// store the last mouse position and grab which size screen it is.

			oldMousePos = GetMousePosition();

			// store the mouse position and the last position.
			prevTouchState = touchState;
			touchState = TouchPanel.GetState();
			// The previous touch snapshot has just been shifted; VirtualStick is then advanced by
			// deltaTime, and this first access is what creates it.
			VirtualStick.Tick(deltaTime);
			// recalculate drag direction and update the previously touched position if we touched the screen

			foreach (TouchLocation touchLocation in touchState)
			{
				// Only the first touch location is handled, since the loop breaks after one pass;
				// its position is converted to game space.
				Vector2 localPos = TouchScreenToGamePos(touchLocation.Position);

				switch (touchLocation.State)
				{
					case TouchLocationState.Pressed:
						lastTouchedPosition = localPos;
						break;

					case TouchLocationState.Moved:
						// Drag step in game units between consecutive Moved events; a step longer
						// than 2 starts dragging, but a shorter step does not clear it, only
						// Released does.
						dragDirection = localPos - lastTouchedPosition;
						lastTouchedPosition = localPos;
						if (dragDirection.Length() > 2.0f)
							IsDragging = true;
						break;

					case TouchLocationState.Released:
						IsDragging = false;
						break;
				}

				// we only want the first touch
				break;
			}

			// are they pressing something? what type? update the last input method with the result.

			ulong handle;
			// The handle is discarded; both mouse clicks and movement count toward picking the
			// device.
			inputType = SomeonePressedSomething(true, true, out handle);

			// Keyboard and None results leave the previous type in place, so a tick with no input
			// keeps the last device.
			if (inputType == ParisInputType.Touch || IsInputTypeController(inputType))
			{
				this.inputType = inputType;
			}
		}
		//-------------------------------------------------------------------------
		/// <summary>
		/// 
		/// </summary>
		//-------------------------------------------------------------------------
		public void FillInputFrame(ref KeyboardRecorder i_keyboard, ref GamePadRecorder i_gamePad)
		{
			//record the information
			i_keyboard.UpdateKeys(keyboardState);
			// Captures the current keyboard and the slot 0 pad into the recorders; called after
			// Tick, it records what the game reads this frame.
			i_gamePad.UpdateGamePad(gamePadState[0]);
		}
		/// <summary>
		/// Drops the listed keys from the current snapshot only; the next Tick repolls and brings
		/// them back.
		/// </summary>
		public void ApplyDisableKeys(List<Keys> DisabledKeys)
		{
			var stateToIgnore = keyboardState.GetPressedKeys().Except(DisabledKeys);
			keyboardState = new KeyboardState(stateToIgnore.ToArray<Keys>());
		}
		/// <summary>
		/// Builds the replayed key set as enabled keys the player really holds, plus recorded keys,
		/// minus disabled keys. Example: enabled {Escape}, live {Escape, A}, recorded {Left},
		/// disabled {} gives {Escape, Left}, so live A is dropped and live Escape passes through.
		/// </summary>
		public void ApplyInputFrame(KeyboardRecorder i_keyboardNext, List<Keys> i_enabledKeys, List<Keys> i_disabledKeys, GamePadRecorder i_gamePad, GamePadRecorder i_gamePadPrev = null)
		{
			var stateToIgnore = i_enabledKeys.Intersect(keyboardState.GetPressedKeys()).Union(i_keyboardNext.GetPressedKeys()).Except(i_disabledKeys);
			keyboardState = new KeyboardState(stateToIgnore.ToArray<Keys>());

			// Only slot 0 is rebuilt from the recorder; the other slots keep their polled state.
			for (int i = 0; i < 1; i++) //just player 1 for now
			{
				gamePadState[i] = new GamePadState(i_gamePad.ThumbSticks, i_gamePad.Triggers, i_gamePad.Buttons, i_gamePad.DPad);
			}
		}
		#endregion


		#region Touch
		/// <summary>
		/// Places the virtual stick over the left third of the bottom half of the device
		/// resolution, in screen space; for 1920×1080 that is the rectangle (0, 540, 640, 540).
		/// </summary>
		private void TouchInit()
		{
			Renderer renderer = Renderer.Singleton;
			Vector2 resolution = renderer.DeviceResolution;

			virtualStick = new VirtualStick(new Rectangle(0, (int)(resolution.Y / 2), (int)(resolution.X / 3), (int)(resolution.Y / 2)));
		}

		// Has to be the same functions as IsKeyPress(), IsButtonPress(), IsMouseButtonPress().

		public bool IsTouchingScreen()
		{
			// Any location in the current snapshot counts, whatever its state.
			return touchState.Count > 0;
		}
		/// <summary>
		/// Edge test on counts only: true on the Tick the snapshot goes from empty to non-empty.
		/// </summary>
		public bool DidJustTouchScreen()
		{
			return (prevTouchState.Count == 0 && touchState.Count > 0);
		}
		public bool IsPressedPosition(Rectangle position)
		{
			return CheckTouchCollection(position, touchState);
		}
		/// <summary>
		/// Inside the rectangle now and not last Tick; touch positions are converted to game space
		/// before the test.
		/// </summary>
		public bool IsJustPressedPosition(Rectangle position)
		{
			return (CheckTouchCollection(position, touchState) && !CheckTouchCollection(position, prevTouchState));
		}
		public bool IsReleasedPosition(Rectangle position)
		{
			return (!CheckTouchCollection(position, touchState) && CheckTouchCollection(position, prevTouchState));
		}
		/// <summary>
		/// Like IsReleasedPosition, but it also requires no touch anywhere on screen, so a lift
		/// while another finger stays down does not count.
		/// </summary>
		public bool IsJustReleasedPosition(Rectangle position)
		{
			return (!CheckTouchCollection(position, touchState) && CheckTouchCollection(position, prevTouchState) && !IsTouchingScreen());
		}

		/// <summary>
		/// Tests raw screen coordinates against the rectangle, unlike the position tests above,
		/// which convert to game space first.
		/// </summary>
		public bool IsPressedVirtualInput(ParisVirtualButton virtualButton, Rectangle rectangle)
		{
			return CheckTouchCollection(rectangle, touchState, true);
		}
		public bool IsJustPressedVirtualInput(ParisVirtualButton virtualButton, Rectangle rectangle)
		{
			return (CheckTouchCollection(rectangle, touchState, true) && !CheckTouchCollection(rectangle, prevTouchState, true));
		}
		public bool IsReleasedVirtualInput(ParisVirtualButton virtualButton, Rectangle rectangle)
		{
			return (!CheckTouchCollection(rectangle, touchState, true) && CheckTouchCollection(rectangle, prevTouchState, true));
		}

		bool CheckTouch(Rectangle target, TouchLocation touchLocation, bool screenSpace = false)
		{
			Vector2 pos = screenSpace ? touchLocation.Position : TouchScreenToGamePos(touchLocation.Position);
			return target.Contains(pos);
		}
		/// <summary>
		/// True when any touch in the collection lands inside target; an empty collection yields
		/// false.
		/// </summary>
		bool CheckTouchCollection(Rectangle target, TouchCollection touchCollection, bool screenSpace = false)
		{
			if (touchCollection.Count > 0)
			{
				foreach (TouchLocation touchLocation in touchCollection)
				{
					if (CheckTouch(target, touchLocation, screenSpace))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Maps screen pixels to game units: subtract the render area's top-left, then divide by
		/// TotalScale. Example: top-left (160, 0), scale 2 and touch (560, 300) give (200, 150).
		/// </summary>
		public Vector2 TouchScreenToGamePos(Vector2 position)
		{
			Renderer renderer = Renderer.Singleton;
			position -= ParisMath.TopLeft(renderer.RenderArea);
			position /= renderer.TotalScale;
			return position;
		}

		/// <summary>
		/// Zero unless dragging; otherwise the last per-event drag step, which keeps its value
		/// until the next Moved event.
		/// </summary>
		public Vector2 GetPanDirection()
		{
			if (IsDragging == false)
				return Vector2.Zero;
			return dragDirection;
		}

		/// <summary>
		/// Raw screen position of the first touch, or Vector2.Zero when nothing touches.
		/// </summary>
		Vector2 GetMainTouchPosition()
		{
			if (touchState.Count > 0)
			{
				TouchLocation touchLocation = touchState[0];
				bool realTouchPosition = true;

				if (realTouchPosition)
				{
					return touchLocation.Position;
				}
			}
			return Vector2.Zero;
		}
		#endregion


		#region Controller
		/// <summary>
		/// Reports every player index as signed in.
		/// </summary>
		public bool IsSignedIn(PlayerIndex i_playerIndex)
		{
			return true;
		}
		/// <summary>
		/// DONT CALL ME, just use the PlayerManager.Singleton.Controllers ;)
		/// </summary>
		public virtual int HasPluggedInController(out ulong handle)
		{
			// Returns the first enabled, connected slot, or -1 when there is none; handle is
			// always 0.
			handle = 0;

			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				if (!IsControllerDisabled(i) && gamePadState[i].IsConnected)
					return i;
			}

			return -1;
		}
		#endregion


		#region Disconnects

		/// <summary>
		/// Reports false for every key, whatever rawScancode is; the modifier helpers and the
		/// keyboard scans below all go through this method and its two siblings.
		/// </summary>
		public bool IsKeyPressed(Keys key, bool rawScancode = false)
		{
			return false;
		}

		public bool IsKeyJustPressed(Keys key, bool rawScancode = false)
		{
			return false;
		}

		public bool IsKeyJustReleased(Keys key, bool rawScancode = false)
		{
			return false;
		}

		/// <summary>
		/// Anything after ControllerMax in the enum never counts as disconnected, and while
		/// inactive no device does; otherwise the enum value is used directly as the pad slot.
		/// </summary>
		public virtual bool IsDisconnected(ParisInputType input, ulong handle)
		{
			if (input > ParisInputType.ControllerMax)
				return false; // touch and None arent disconnected :)

			if (!GameActive)
				return false; // this messes up UICanvas

			int type = (int)input;

			return !gamePadState[type].IsConnected;
		}
		#endregion


		#region FNA Button
		/// <summary>
		/// The ParisButton overloads translate to the FNA Buttons value first; an unmapped
		/// ParisButton becomes Buttons.None.
		/// </summary>
		public bool IsButtonPressed(ParisInputType inputType, ParisButton button)
		{
			return IsButtonPressed((int)inputType, ParisButtonToFNAButton(button));
		}
		public bool IsButtonPressed(ParisInputType inputType, Buttons button)
		{
			return IsButtonPressed((int)inputType, button);
		}
		/// <summary>
		/// Slots of MAX_CONTROLLERS or more fold to slot 0, and a disconnected slot reports nothing
		/// as pressed.
		/// </summary>
		public bool IsButtonPressed(int playerID, Buttons button)
		{
			int playerNumber = playerID;
			if (playerNumber >= MAX_CONTROLLERS)
				playerNumber = 0;

			if (!gamePadState[playerNumber].IsConnected) return false;

			return gamePadState[playerNumber].IsButtonDown(button);
		}

		//================================================

		public bool IsButtonJustPressed(ParisInputType inputType, ParisButton button)
		{
			return IsButtonJustPressed((int)inputType, ParisButtonToFNAButton(button));
		}
		public bool IsButtonJustPressed(ParisInputType inputType, Buttons button)
		{
			return IsButtonJustPressed((int)inputType, button);
		}
		/// <summary>
		/// Down in this Tick's snapshot and up in the previous one, so it is true on the first Tick
		/// of a press.
		/// </summary>
		public bool IsButtonJustPressed(int playerID, Buttons button)
		{
			int playerNumber = playerID;
			if (playerNumber >= MAX_CONTROLLERS)
				playerNumber = 0;

			if (!gamePadState[playerNumber].IsConnected) return false;

			return ((gamePadState[playerNumber].IsButtonDown(button)) && !(gamePadOldState[playerNumber].IsButtonDown(button)));
		}

		//================================================

		public bool IsButtonJustReleased(ParisInputType inputType, ParisButton button)
		{
			return IsButtonJustReleased((int)inputType, ParisButtonToFNAButton(button));
		}
		public bool IsButtonJustReleased(ParisInputType inputType, Buttons button)
		{
			return IsButtonJustReleased((int)inputType, button);
		}
		/// <summary>
		/// Up now and down last Tick; the connection check uses only the current state, so a pad
		/// unplugged while a button was held reports no release.
		/// </summary>
		public bool IsButtonJustReleased(int playerID, Buttons button)
		{
			int playerNumber = playerID;
			if (playerNumber >= MAX_CONTROLLERS)
				playerNumber = 0;

			if (!gamePadState[playerNumber].IsConnected) return false;

			return ((!gamePadState[playerNumber].IsButtonDown(button)) && (gamePadOldState[playerNumber].IsButtonDown(button)));
		}

		//================================================

		public GamePadThumbSticks GetThumbsticks(int playerID)
		{
			// Same slot folding as the button queries, but with no connection check.
			int playerNumber = playerID;
			if (playerNumber >= MAX_CONTROLLERS)
				playerNumber = 0;

			return gamePadState[playerNumber].ThumbSticks;
		}

		public GamePadTriggers GetTriggers(int playerID)
		{
			int playerNumber = playerID;
			if (playerNumber >= MAX_CONTROLLERS)
				playerNumber = 0;

			return gamePadState[playerNumber].Triggers;
		}

		//================================================

		public bool IsCtrlPressed()
		{
			// Either Control key; like the other two modifier helpers, it goes through
			// IsKeyPressed.
			return (IsKeyPressed(Keys.LeftControl) || IsKeyPressed(Keys.RightControl));
		}

		public bool IsAltPressed()
		{
			return (IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt));
		}

		public bool IsShiftPressed()
		{
			return (IsKeyPressed(Keys.LeftShift) || IsKeyPressed(Keys.RightShift));
		}
		#endregion


		#region Mouse
		/// <summary>
		/// Maps a ParisMouseButton to the matching field of the current mouse snapshot; unlisted
		/// values read as Released.
		/// </summary>
		internal ButtonState GetMouseButtonState(ParisMouseButton button)
		{
			switch (button)
			{
				case ParisMouseButton.Left: return mouseState.LeftButton;
				case ParisMouseButton.Middle: return mouseState.MiddleButton;
				case ParisMouseButton.Right: return mouseState.RightButton;
				case ParisMouseButton.X1: return mouseState.XButton1;
				case ParisMouseButton.X2: return mouseState.XButton2;
			}

			return ButtonState.Released;
		}

		internal ButtonState GetMouseButtonOldState(ParisMouseButton button)
		{
			switch (button)
			{
				case ParisMouseButton.Left: return mouseOldState.LeftButton;
				case ParisMouseButton.Middle: return mouseOldState.MiddleButton;
				case ParisMouseButton.Right: return mouseOldState.RightButton;
				case ParisMouseButton.X1: return mouseOldState.XButton1;
				case ParisMouseButton.X2: return mouseOldState.XButton2;
			}

			return ButtonState.Released;
		}

		/// <summary>
		/// Only the left button is answered, and from touch: true while any current touch is in the
		/// Released state.
		/// </summary>
		public bool IsMouseButtonClicked(ParisMouseButton button)
		{
			ButtonState state = GetMouseButtonState(button);

			if (button == ParisMouseButton.Left)
			{
				if (touchState.Count > 0)
				{
					for (int i = 0; i < touchState.Count; i++)
					{
						if (touchState[i].State == TouchLocationState.Released)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when a touch is Released now and the touch at the same index was Pressed or Moved
		/// last Tick; both snapshots must be non-empty.
		/// </summary>
		public bool IsMouseButtonJustClicked(ParisMouseButton button)
		{
			ButtonState state = GetMouseButtonState(button);
			ButtonState oldState = GetMouseButtonOldState(button);

			if (touchState.Count > 0 && prevTouchState.Count > 0)
			{
				for (int i = 0; i < touchState.Count; i++)
				{
					if (touchState[i].State == TouchLocationState.Released &&
					   (prevTouchState[i].State == TouchLocationState.Pressed || prevTouchState[i].State == TouchLocationState.Moved))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Same rule as IsMouseButtonClicked: left button only, true while any touch is Released.
		/// </summary>
		public bool IsMouseButtonJustReleased(ParisMouseButton button)
		{
			ButtonState state = GetMouseButtonState(button);
			ButtonState oldState = GetMouseButtonOldState(button);

			if (button == ParisMouseButton.Left)
			{
				if (touchState.Count > 0)
				{
					for (int i = 0; i < touchState.Count; i++)
					{
						if (touchState[i].State == TouchLocationState.Released)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the first Moved touch that has a previous location and returns its step in raw
		/// screen pixels, zeroing each component under 2. Example: step (1.5, -4) gives (0, -4).
		/// Zero when no such touch exists.
		/// </summary>
		public Vector2 GetMouseDeltaPosition(int playerId = 0)
		{
			foreach (TouchLocation touchLocation in touchState)
			{
				TouchLocation tl = new TouchLocation();
				if (touchLocation.State == TouchLocationState.Moved && touchLocation.TryGetPreviousLocation(out tl))
				{
					Vector2 delta = (touchLocation.Position - tl.Position);
					if (Math.Abs(delta.X) < 2.0f)
					{
						delta.X = 0.0f;
					}
					if (Math.Abs(delta.Y) < 2.0f)
					{
						delta.Y = 0.0f;
					}
					return delta;
				}
			}

			return Vector2.Zero;
		}

		Vector2 GetRotatedPosition(Vector2 l_vPosition, DisplayOrientation l_orientation)
		{
			// for some reason pos doesnt get rotated... :S

			switch (l_orientation)
			{
				case DisplayOrientation.LandscapeLeft:
					return new Vector2(l_vPosition.Y, l_vPosition.X);

				case DisplayOrientation.LandscapeRight:
					return new Vector2(480 - l_vPosition.Y, l_vPosition.X);
			}

			return l_vPosition;
		}

		/// <summary>
		/// Retrieve mouse position from the main TouchLocation point.
		/// </summary>
		public Vector2 GetMousePosition()
		{
			// Game-space position of the first touch. With no touch it converts (0, 0), which
			// gives the screen origin in game space, not necessarily zero; with top-left (160, 0)
			// and scale 2 that is (-80, 0).
			Renderer renderer = Renderer.Singleton;
			Vector2 resolution = renderer.DeviceResolution;

			return TouchScreenToGamePos(GetMainTouchPosition());
		}

		/// <summary>
		/// Acts only while the system cursor is hidden, the game is active and the target differs
		/// from the mouse snapshot; it scales game units to device pixels and stores the result in
		/// oldMousePos. Example: game 480×270, device 1920×1080, (100, 50) becomes (400, 200).
		/// </summary>
		public void SetMousePosition(Vector2 position)
		{
			if (!Renderer.Singleton.IsMouseVisible && GameActive)
			{
				if (mouseState.X != (int)position.X || mouseState.Y != (int)position.Y)
				{
					Renderer renderer = Renderer.Singleton;
					Vector2 resolution = renderer.DeviceResolution;

					int x = (int)(position.X / EngineSettings.Singleton.GameResolution.X * resolution.X);
					int y = (int)(position.Y / EngineSettings.Singleton.GameResolution.Y * resolution.Y);

					oldMousePos = new Vector2(x, y);
				}
			}
		}

		/// <summary>
		/// Scales oldMousePos by GameResolution divided by DeviceResolution, then hands it to
		/// ParisMath.GetFloor. Example: device 1920×1080, game 480×270, (101, 50) scales to (25.25,
		/// 12.5) before that call.
		/// </summary>
		public Vector2 GetOldMousePosition()
		{
			return ParisMath.GetFloor((oldMousePos / Renderer.Singleton.DeviceResolution) * EngineSettings.Singleton.GameResolution);
		}

		/// <summary>
		/// Compares the cumulative wheel values of the two mouse snapshots; equal values count as
		/// neither direction.
		/// </summary>
		public bool MouseScrolledUp()
		{
			return mouseState.ScrollWheelValue > mouseOldState.ScrollWheelValue;
		}

		public bool MouseScrolledDown()
		{
			return mouseState.ScrollWheelValue < mouseOldState.ScrollWheelValue;
		}
		#endregion


		#region FNA Get Axis
		/// <summary>
		/// The four Stick directions read the analog virtual stick; any other axis maps to DPad,
		/// which GetDirectionFromVirtualStick answers with zero. With smooth set, the raw vector is
		/// fetched at threshold 0 and rejected by its length as a whole, giving a round dead zone
		/// instead of a per-axis one.
		/// </summary>
		public float GetTouchAxis(ParisVirtualButton axis, float deadzone, Vector2 position, bool justPressed, bool analog, bool smooth = false)
		{
			ParisVirtualButton button = axis == ParisVirtualButton.StickDown || axis == ParisVirtualButton.StickLeft || axis == ParisVirtualButton.StickRight || axis == ParisVirtualButton.StickUp ? ParisVirtualButton.Stick : ParisVirtualButton.DPad;
			Vector2 direction = Vector2.Zero;
			if (smooth)
			{
				// we send in 0 as the deadzone so we get the actual vector thats coming in. This allows the axis to have smooth deadzones.
				// the sign is returned for the direction vector so it keeps the direction even when the deadzone is applied.

				direction = GetDirectionFromVirtualStick(button, 0.0f, position, justPressed, analog);

				if (direction.LengthSquared() < deadzone * deadzone)
				{
					return 0.0f;
				}
			}
			else
			{
				direction = GetDirectionFromVirtualStick(button, deadzone, position, justPressed, analog);
			}

			// Each direction returns only its own signed part: Down and Left give negative values,
			// Up and Right positive ones, and the opposite sign yields 0.
			switch (axis)
			{
				case ParisVirtualButton.StickDown: return direction.Y < 0.0f ? direction.Y : 0.0f;
				case ParisVirtualButton.StickUp: return direction.Y > 0.0f ? direction.Y : 0.0f;

				case ParisVirtualButton.StickLeft: return direction.X < 0.0f ? direction.X : 0.0f;
				case ParisVirtualButton.StickRight: return direction.X > 0.0f ? direction.X : 0.0f;

			}
			return 0.0f;
		}

		/// <summary>
		/// The enum value is used directly as the pad slot. Triggers skip the stick path, and
		/// anything that is neither a stick direction nor a trigger returns 0.
		/// </summary>
		public float GetGamePadAxis(ParisInputType i_controllerType, ParisButton axis, float deadzone, bool justPressed = false, bool analog = false, bool smooth = false)
		{
			int playerID = (int)i_controllerType;
			ParisButton button = ParisButton.Count; // temp to get the type of axis

			switch (axis)
			{
				case ParisButton.LeftStickUp:
				case ParisButton.LeftStickDown:
				case ParisButton.LeftStickLeft:
				case ParisButton.LeftStickRight:
					button = ParisButton.LeftStick;
					break;

				case ParisButton.RightStickUp:
				case ParisButton.RightStickDown:
				case ParisButton.RightStickLeft:
				case ParisButton.RightStickRight:
					button = ParisButton.RightStick;
					break;

				case ParisButton.LeftTrigger:
				case ParisButton.RightTrigger:
					return GetValueFromTrigger(playerID, axis, deadzone, justPressed, analog);

				default:
					return 0; // not able to get trigger input this way
			}

			Vector2 direction = Vector2.Zero;
			if (smooth)
			{
				// we send in 0 as the deadzone so we get the actual vector thats coming in. This allows the axis to have smooth deadzones.
				// the sign is returned for the direction vector so it keeps the direction even when the deadzone is applied.
				direction = GetDirectionFromStick(playerID, button, 0.0f, justPressed, analog);
				// Round dead zone on the raw vector. Example: deadzone 0.2 and stick (0.1, 0.1)
				// give 0.02 < 0.04, so 0; stick (0.15, 0.15) gives 0.045 and passes.
				if (direction.LengthSquared() < deadzone * deadzone)
				{
					return 0.0f;
				}
			}
			else
			{
				// Non-smooth path: each axis is tested against deadzone on its own, which makes a
				// square dead zone.
				direction = GetDirectionFromStick(playerID, button, deadzone, justPressed, analog);
			}

			// Up takes positive Y and Down negative Y, matching GetDirectionFromStick.
			switch (axis)
			{
				case ParisButton.LeftStickUp:
				case ParisButton.RightStickUp:
					return direction.Y > 0.0f ? direction.Y : 0.0f;
				case ParisButton.LeftStickDown:
				case ParisButton.RightStickDown:
					return direction.Y < 0.0f ? direction.Y : 0.0f;
				case ParisButton.LeftStickLeft:
				case ParisButton.RightStickLeft:
					return direction.X < 0.0f ? direction.X : 0.0f;
				case ParisButton.LeftStickRight:
				case ParisButton.RightStickRight:
					return direction.X > 0.0f ? direction.X : 0.0f;
			}
			return 0;
		}
		#endregion


		#region FNA Get Direction/Value
		/// <summary>
		/// The d-pad gives unit components, with Left beating Right and Up beating Down, and Y
		/// positive for Up. Sticks use the 0.5 acceptance value: with smooth the whole vector must
		/// reach length 0.5, without it each axis must pass 0.5. Example: stick (0.4, 0.4) has
		/// length squared 0.32, so the smooth path keeps it while the per-axis path returns zero.
		/// </summary>
		internal Vector2 GetGamePadDirection(ParisInputType i_controllerType, ParisButton button, bool justPressed, bool analog, bool smooth = false)
		{
			Vector2 direction = Vector2.Zero;
			int playerID = (int)i_controllerType;
			switch (button)
			{
				case ParisButton.DPad:
					if (justPressed ? IsButtonJustPressed(playerID, Buttons.DPadLeft) : IsButtonPressed(playerID, Buttons.DPadLeft)) direction.X = -1;
					else if (justPressed ? IsButtonJustPressed(playerID, Buttons.DPadRight) : IsButtonPressed(playerID, Buttons.DPadRight)) direction.X = 1;

					if (justPressed ? IsButtonJustPressed(playerID, Buttons.DPadUp) : IsButtonPressed(playerID, Buttons.DPadUp)) direction.Y = 1;
					else if (justPressed ? IsButtonJustPressed(playerID, Buttons.DPadDown) : IsButtonPressed(playerID, Buttons.DPadDown)) direction.Y = -1;
					break;

				case ParisButton.LeftStick:
				case ParisButton.RightStick:
					if (smooth)
					{
						// smooth analog stick inputs
						direction = GetDirectionFromStick(playerID, button, 0.0f, justPressed, analog);
						if (direction.LengthSquared() < INPUTMANAGER_THUMBSTICK_ACCEPTANCE_SQR)
						{
							direction = Vector2.Zero;
						}
					}
					else
					{
						// like d-pad input
						direction = GetDirectionFromStick(playerID, button, INPUTMANAGER_THUMBSTICK_ACCEPTANCE, justPressed, analog);
					}
					break;
			}
			return direction;
		}

		//i_bAnalog - determines whether to return exact analog values or percentages. Annoying, but we need it
		internal Vector2 GetDirectionFromStick(int controllerID, ParisButton button, float threshold, bool justPressed, bool analog)
		{
			// If we didn't get the input on this update, it doesn't matter that we're checking for it just pressed.
			if (controllerID >= gamePadState.Length)
				return Vector2.Zero;

			// The d-pad has no stick vector, so it yields zero here, as do slots at or past
			// MAX_CONTROLLERS.
			if (button == ParisButton.DPad)
				return Vector2.Zero;

			// The current position goes through GetThumbsticks; the old one is read directly from
			// the previous snapshot.
			Vector2 thumbStickPos = button == ParisButton.LeftStick ? GetThumbsticks(controllerID).Left : GetThumbsticks(controllerID).Right;
			Vector2 thumbStickOldPos = button == ParisButton.LeftStick ? gamePadOldState[controllerID].ThumbSticks.Left : gamePadOldState[controllerID].ThumbSticks.Right;
			Vector2 result = new Vector2();

			// Each axis passes only beyond ±threshold and gives the raw value when analog,
			// otherwise ±1. With justPressed it counts only if last Tick was not already past the
			// threshold on the same side. Example: threshold 0.5, new X 0.7: old 0.3 maps to 0, so
			// X is set; old 0.6 maps to 1 and X stays 0; old -0.8 maps to 0, so a flip from left
			// to right counts as new.
			if (thumbStickPos.X < -threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.X) != (thumbStickOldPos.X > -threshold ? 0 : Math.Sign(thumbStickOldPos.X)))
					result.X = analog ? thumbStickPos.X : -1;
			}
			else if (thumbStickPos.X > threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.X) != (thumbStickOldPos.X < threshold ? 0 : Math.Sign(thumbStickOldPos.X)))
					result.X = analog ? thumbStickPos.X : 1;
			}

			if (thumbStickPos.Y < -threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.Y) != (thumbStickOldPos.Y > -threshold ? 0 : Math.Sign(thumbStickOldPos.Y)))
					result.Y = analog ? thumbStickPos.Y : -1;
			}
			else if (thumbStickPos.Y > threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.Y) != (thumbStickOldPos.Y < threshold ? 0 : Math.Sign(thumbStickOldPos.Y)))
					result.Y = analog ? thumbStickPos.Y : 1;
			}

			return result;
		}

		//i_bAnalog - determines whether to return exact analog values or percentages. Annoying, but we need it
		public Vector2 GetDirectionFromVirtualStick(ParisVirtualButton button, float threshold, Vector2 position, bool justPressed, bool analog)
		{
			// Same threshold, analog and edge rules as GetDirectionFromStick, applied to the
			// virtual stick's current and previous Direction; DPad yields zero.
			if (button == ParisVirtualButton.DPad)
				return Vector2.Zero;

			if (VirtualStick == null)
				return Vector2.Zero;

			Vector2 thumbStickPos = VirtualStick.Direction;
			Vector2 thumbStickOldPos = VirtualStick.OldDirection;
			Vector2 result = new Vector2();

			if (thumbStickPos.X < -threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.X) != (thumbStickOldPos.X > -threshold ? 0 : Math.Sign(thumbStickOldPos.X)))
					result.X = analog ? thumbStickPos.X : -1;
			}
			else if (thumbStickPos.X > threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.X) != (thumbStickOldPos.X < threshold ? 0 : Math.Sign(thumbStickOldPos.X)))
					result.X = analog ? thumbStickPos.X : 1;
			}

			if (thumbStickPos.Y < -threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.Y) != (thumbStickOldPos.Y > -threshold ? 0 : Math.Sign(thumbStickOldPos.Y)))
					result.Y = analog ? thumbStickPos.Y : -1;
			}
			else if (thumbStickPos.Y > threshold)
			{
				if (!justPressed || Math.Sign(thumbStickPos.Y) != (thumbStickOldPos.Y < threshold ? 0 : Math.Sign(thumbStickOldPos.Y)))
					result.Y = analog ? thumbStickPos.Y : 1;
			}

			return result;
		}

		//i_bAnalog - determines whether to return exact analog values or percentages. Annoying, but we need it
		internal float GetValueFromTrigger(int controllerID, ParisButton button, float threshold, bool justPressed, bool analog)
		{
			// If we didn't get the input on this update, it doesn't matter that we're checking for it just pressed.
			if (controllerID >= gamePadState.Length)
				return 0;

			// Only the two triggers are accepted; slots at or past MAX_CONTROLLERS return 0.
			if (button != ParisButton.LeftTrigger && button != ParisButton.RightTrigger)
				return 0;

			float triggerValue = (button == ParisButton.LeftTrigger ? GetTriggers(controllerID).Left : GetTriggers(controllerID).Right);
			float triggerOldValue = (button == ParisButton.LeftTrigger ? gamePadOldState[controllerID].Triggers.Left : gamePadOldState[controllerID].Triggers.Right);

			float result = 0;

			// The value must exceed threshold, and with justPressed the previous value must have
			// been below it. Example: threshold 0.3, old 0.2, new 0.5 gives 1, or 0.5 when analog;
			// old 0.35 gives 0.
			if (triggerValue > threshold)
			{
				if (!justPressed || triggerOldValue < threshold)
					result = analog ? triggerValue : 1;
			}

			return result;
		}
		#endregion


		#region FNA Rumble
		private void ApplyRumble(ParisInputType controllerType, float leftMotor, float rightMotor)
		{
			if (IsInputTypeController(controllerType))
			{
				// Stop requests, with both forces at 0, go through even when rumble is disallowed
				// or the game is inactive; other requests need both permissions.
				if ((AllowRumble[controllerType - ParisInputType.ControllerMin] && GameActive) || (leftMotor == 0.0f && rightMotor == 0.0f))
				{
					int playerIndex = (int)controllerType;

					// For a pad with exactly one motor, both values become the larger one, so a
					// request on either side still reaches it. Example: 0.3 and 0.8 become 0.8 and
					// 0.8.
					if (gamePadCapabilities[playerIndex].HasLeftVibrationMotor && !gamePadCapabilities[playerIndex].HasRightVibrationMotor ||
						!gamePadCapabilities[playerIndex].HasLeftVibrationMotor && gamePadCapabilities[playerIndex].HasRightVibrationMotor)
					{
						float temp = Math.Max(leftMotor, rightMotor);
						leftMotor = rightMotor = temp;
					}

					GamePad.SetVibration((PlayerIndex)playerIndex, leftMotor, rightMotor);
				}
			}
		}

		/// <summary>
		/// Maps a level to one force from EngineSettings for both motors; None returns at once and
		/// leaves any running rumble alone.
		/// </summary>
		public void SetRumble(ParisInputType controllerType, ulong handle, RumbleLevel rumble, float duration)
		{
			float rumbleForce = 0;

			switch (rumble)
			{
				case RumbleLevel.None: return;
				case RumbleLevel.Light: rumbleForce = EngineSettings.Singleton.LightRumble; break;
				case RumbleLevel.Mid: rumbleForce = EngineSettings.Singleton.MidRumble; break;
				case RumbleLevel.Big: rumbleForce = EngineSettings.Singleton.BigRumble; break;
			}

			SetRumble(controllerType, handle, rumbleForce, rumbleForce, duration);
		}

		// OVERRIDE ME
		public virtual void SetRumble(ParisInputType controllerType, ulong handle, float leftMotor, float rightMotor, float duration)
		{
			// ParisInputType.Max fans out to each local player's controller through this same
			// method.
			if (controllerType == ParisInputType.Max) // all controllers
			{
				foreach (var player in PlayerManager.Singleton.Players)
				{
					if (player.IsLocalPlayer && player.Controller != null)
						SetRumble(player.Controller.GetControllerType(), player.Controller.InputHandle, leftMotor, rightMotor, duration);
				}
			}

			// Stores the forces and duration so Tick can re-drive and later stop the motors, then
			// starts them at once; nothing is stored when rumble is disallowed or the game is
			// inactive.
			if (IsInputTypeController(controllerType))
			{
				if (AllowRumble[controllerType - ParisInputType.ControllerMin] && GameActive)
				{
					int playerIndex = (controllerType - ParisInputType.ControllerMin);

					gamePadRumbleLeftForce[playerIndex] = leftMotor;
					gamePadRumbleRightForce[playerIndex] = rightMotor;
					gamePadRumbleTimer[playerIndex] = duration;
					ApplyRumble(controllerType, leftMotor, rightMotor);
				}
			}
		}
		#endregion


		#region Reset
		/// <summary>
		/// Polls the mouse directly and stores its position in device pixels as oldMousePos,
		/// together with the fresh snapshot.
		/// </summary>
		public void ResetMouse()
		{
			oldMousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
			mouseState = Mouse.GetState();
		}

		/// <summary>
		/// Makes the current keyboard and hotkey state the previous one, so a key held across the
		/// reset gives no just-pressed edge; pad and touch snapshots are left as they are.
		/// </summary>
		public void Reset()
		{
			// save the current frames keys as the last frame so inputs like IsKeyPressed(), IsButtonPressed(), and IsMouseButtonPressed() dont act up. :D

			keyboardOldState = keyboardState;
			wasFullscreenHotkeyPressed = isFullscreenHotkeyPressed;
		}

		#endregion

		//==================================================================================
		public GamePadButtonType GetButtonType(ParisInputType i_controllerType)
		{
			// Controllers take their type from DisplayButtonsType; Keyboard gets its own type, and
			// anything else, Touch and None included, gets TOUCH.
			if (IsInputTypeController(i_controllerType))
			{
				switch (DisplayButtonsType)
				{
					case 0: return GamePadButtonType.XBOXONE;
					case 1: return GamePadButtonType.PS5;
					case 2: return GamePadButtonType.SWITCH_PRO;
				}

				return GamePadButtonType.XBOXONE;
			}
			if (i_controllerType == ParisInputType.Keyboard)
				return GamePadButtonType.KEYBOARD;

			return GamePadButtonType.TOUCH;
		}

		/// <summary>
		/// True when any player's controller reports the Keyboard type.
		/// </summary>
		public bool SomeoneUsingKeyboard()
		{
			foreach (var player in PlayerManager.Singleton.Players)
			{
				if (player.Controller != null && player.Controller.GetControllerType() == ParisInputType.Keyboard)
					return true;
			}

			return false;
		}


		/// <summary>
		/// Convenience form that does not require an active controller.
		/// </summary>
		public ParisInputType SomeonePressedStart(bool i_bAllowMouseClick, out ulong handle)
		{
			handle = 0;
			return SomeonePressedStart(i_bAllowMouseClick, false, out handle);
		}

		/// <summary>
		/// With i_bRequireControllerActive, asks each player's MainController for a just-triggered
		/// MenuStart and returns that controller's type; every player must have a controller, since
		/// it is dereferenced without a check. Otherwise Start on pad slots 0 to 4, or any touch,
		/// reports Touch.
		/// </summary>
		public virtual ParisInputType SomeonePressedStart(bool i_bAllowMouseClick, bool i_bRequireControllerActive, out ulong handle)
		{
			// ALL INPUT MANAGERS WILL OVERRIDE THIS FUNCTION :D
			handle = 0;

			if (i_bRequireControllerActive)
			{
				for (int i = 0; i < PlayerManager.Singleton.Players.Count; i++)
				{
					MainController mainController = PlayerManager.Singleton.Players[i].Controller;
					if (mainController.IsJustTriggered(mainController.MenuStart))
						return PlayerManager.Singleton.Players[i].Controller.GetControllerType();
				}
			}
			else
			{
				// check the controllers old system for input

				for (int i = 0; i < 5; i++)
				{
					if (Singleton.IsButtonJustPressed(i, Buttons.Start))
					{
						return ParisInputType.Touch;
					}
				}
				if (IsTouchingScreen())
				{
					return ParisInputType.Touch;
				}

			}

			return ParisInputType.None;
		}

		/// <summary>
		/// Reports Touch for a just-pressed A on pad slots 0 to 4 or for any touch, otherwise None.
		/// </summary>
		public virtual ParisInputType SomeonePressedA(bool i_bAllowMouseClick, bool i_bNotAnActivePlayer, out ulong handle)
		{
			handle = 0;

			// check the controllers old system for input
			for (int i = 0; i < 5; i++)
			{
				if (Singleton.IsButtonJustPressed(i, Buttons.A))
				{
					return ParisInputType.Touch;
				}
			}

			if (IsTouchingScreen())
			{
				return ParisInputType.Touch;
			}

			return ParisInputType.None;
		}

		/// <summary>
		/// Empty hook for derived managers.
		/// </summary>
		public virtual void ActivateSet(string set, ParisInputType input, ulong handle)
		{
		}

		/// <summary>
		/// Held-state check: face buttons, Back or Start for a controller type; for Keyboard, any
		/// key outside F1–F24, CapsLock, NumLock and PrintScreen. Other types report false.
		/// </summary>
		public virtual bool IsPressingSomething(ParisInputType parisInput, ulong handle)
		{
			if (parisInput >= ParisInputType.ControllerMin && parisInput <= ParisInputType.ControllerMax)
			{
				if (IsButtonPressed(parisInput, Buttons.A) ||
					IsButtonPressed(parisInput, Buttons.B) ||
					IsButtonPressed(parisInput, Buttons.X) ||
					IsButtonPressed(parisInput, Buttons.Y) ||
					IsButtonPressed(parisInput, Buttons.Back) ||
					IsButtonPressed(parisInput, Buttons.Start))
				{
					return true;
				}
			}
			else if (parisInput == ParisInputType.Keyboard)
			{
				foreach (Keys key in Enum.GetValues(typeof(Keys)))
				{
					if (key >= Keys.F1 && key <= Keys.F24 || key == Keys.CapsLock || key == Keys.NumLock || key == Keys.PrintScreen)
						continue;



					if (IsKeyPressed(key, true))
					{
						return true;
					}
				}
			}


			return false;
		}

		/// <summary>
		/// Returns the first device with fresh input, checked in order: pad slots, keyboard, mouse,
		/// touch. Pad face buttons, Back and Start count on a just-pressed edge; with allowMoving,
		/// a held d-pad or stick direction also counts, since GetGamePadDirection is asked for held
		/// state.
		/// </summary>
		public virtual ParisInputType SomeonePressedSomething(bool allowMouseClick, bool allowMoving, out ulong handle)
		{
			handle = 0;

			// look for controllers first because they are more useful and specific in this instance (keyboard at the menu)

			for (int i = 0; i < MAX_CONTROLLERS; i++)
			{
				if (IsButtonJustPressed(i, Buttons.A) ||
					IsButtonJustPressed(i, Buttons.B) ||
					IsButtonJustPressed(i, Buttons.X) ||
					IsButtonJustPressed(i, Buttons.Y) ||
					IsButtonJustPressed(i, Buttons.Back) ||
					IsButtonJustPressed(i, Buttons.Start))
				{
					return (ParisInputType.ControllerMin + i);
				}

				if (allowMoving)
				{
					// Held directions use the 0.5 per-axis acceptance, so small stick drift does
					// not claim the device.
					if (GetGamePadDirection(ParisInputType.ControllerMin + i, ParisButton.DPad, false, true) != Vector2.Zero ||
						GetGamePadDirection(ParisInputType.ControllerMin + i, ParisButton.LeftStick, false, true) != Vector2.Zero ||
						GetGamePadDirection(ParisInputType.ControllerMin + i, ParisButton.RightStick, false, true) != Vector2.Zero ||
						IsButtonJustPressed(i, Buttons.DPadLeft) ||
						IsButtonJustPressed(i, Buttons.DPadRight) ||
						IsButtonJustPressed(i, Buttons.DPadUp) ||
						IsButtonJustPressed(i, Buttons.DPadDown) ||
						IsButtonJustPressed(i, Buttons.LeftShoulder) ||
						IsButtonJustPressed(i, Buttons.RightShoulder) ||
						IsButtonJustPressed(i, Buttons.LeftTrigger) ||
						IsButtonJustPressed(i, Buttons.RightTrigger) ||
						IsButtonJustPressed(i, Buttons.LeftStick) ||
						IsButtonJustPressed(i, Buttons.RightStick))
					{
						return (ParisInputType.ControllerMin + i);
					}
				}
			}

			bool bEither_ALT_KeyIsPressed = (IsKeyPressed(Keys.LeftAlt) || IsKeyPressed(Keys.RightAlt));
			bool bEither_CTRL_KeyIsPressed = (IsKeyPressed(Keys.LeftControl) || IsKeyPressed(Keys.RightControl));
			bool bEither_SHIFT_KeyIsPressed = (IsKeyPressed(Keys.LeftShift) || IsKeyPressed(Keys.RightShift));
			bool bEither_WINKEY_KeyIsPressed = (IsKeyPressed(Keys.LeftWindows) || IsKeyPressed(Keys.RightWindows));

			// Keyboard and mouse count only while no modifier is held, so modifier chords do not
			// switch devices.
			if (!bEither_ALT_KeyIsPressed && !bEither_CTRL_KeyIsPressed && !bEither_SHIFT_KeyIsPressed && !bEither_WINKEY_KeyIsPressed)
			{
				foreach (Keys key in _enumKeys)
				{
					// Function, lock and PrintScreen keys never count; arrows count only when
					// movement is allowed.
					if (key >= Keys.F1 && key <= Keys.F24 || key == Keys.CapsLock || key == Keys.NumLock || key == Keys.PrintScreen)
						continue;

					if (!allowMoving && (key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down))
						continue;

					if (IsKeyJustPressed(key, true))
					{
						return ParisInputType.Keyboard;
					}
				}

				// The mouse is reported as Keyboard: a just-completed left or right click when
				// clicks are allowed, or any pointer motion when movement is allowed.
				if (EngineSettings.Singleton.MenuAllowMouse)
				{
					if ((allowMouseClick && (IsMouseButtonJustClicked(ParisMouseButton.Left) || IsMouseButtonJustClicked(ParisMouseButton.Right))) ||
						(allowMoving && GetMouseDeltaPosition(0) != Vector2.Zero))
					{
						return ParisInputType.Keyboard;
					}
				}
			}


			// Touch is the fallback; any current touch location counts, even one being released.
			if (IsTouchingScreen())
			{
				return ParisInputType.Touch;
			}

			return ParisInputType.None;
		}

		/// <summary>
		/// First just-pressed button in a fixed priority order; left stick directions are reported
		/// as the matching d-pad button. With nothing pressed it returns (Buttons)(-1), not
		/// Buttons.None, so callers must test for that value.
		/// </summary>
		public Buttons ControllerPressedKey(int i_joystickID)
		{
			if (IsButtonJustPressed(i_joystickID, Buttons.A)) return Buttons.A;
			else if (IsButtonJustPressed(i_joystickID, Buttons.B)) return Buttons.B;
			else if (IsButtonJustPressed(i_joystickID, Buttons.X)) return Buttons.X;
			else if (IsButtonJustPressed(i_joystickID, Buttons.Y)) return Buttons.Y;
			else if (IsButtonJustPressed(i_joystickID, Buttons.Back))
				return Buttons.Back;
			else if (IsButtonJustPressed(i_joystickID, Buttons.Start))
				return Buttons.Start;
			else if (IsButtonJustPressed(i_joystickID, Buttons.LeftShoulder))
				return Buttons.LeftShoulder;
			else if (IsButtonJustPressed(i_joystickID, Buttons.RightShoulder))
				return Buttons.RightShoulder;
			else if (IsButtonJustPressed(i_joystickID, Buttons.LeftTrigger))
				return (Buttons.LeftTrigger);
			else if (IsButtonJustPressed(i_joystickID, Buttons.RightTrigger))
				return (Buttons.RightTrigger);
			else if (IsButtonJustPressed(i_joystickID, Buttons.LeftStick))
				return Buttons.LeftStick;
			else if (IsButtonJustPressed(i_joystickID, Buttons.RightStick))
				return Buttons.RightStick;
			else if (IsButtonJustPressed(i_joystickID, Buttons.DPadDown) || IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickDown))
				return Buttons.DPadDown;
			else if (IsButtonJustPressed(i_joystickID, Buttons.DPadUp) || IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickUp))
				return Buttons.DPadUp;
			else if (IsButtonJustPressed(i_joystickID, Buttons.DPadLeft) || IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickLeft))
				return Buttons.DPadLeft;
			else if (IsButtonJustPressed(i_joystickID, Buttons.DPadRight) || IsButtonJustPressed(i_joystickID, Buttons.LeftThumbstickRight))
				return Buttons.DPadRight;

			return (Buttons)(-1);
		}
		/// <summary>
		/// First just-pressed key in enum order, or Keys.None.
		/// </summary>
		public Keys KeyboardJustPressedKey(bool rawScancode = false)
		{
			foreach (Keys key in _enumKeys)
			{
				if (IsKeyJustPressed(key, rawScancode))
					return key;
			}
			return Keys.None;
		}
		/// <summary>
		/// Rising edge: true only on the Tick the Alt+Enter combination starts.
		/// </summary>
		public bool IsFullscreenHotkeyJustPressed()
		{
			return (isFullscreenHotkeyPressed && !wasFullscreenHotkeyPressed);
		}
		/// <summary>
		/// Stick clicks map to the StickClick values; any button not listed returns
		/// ParisButton.Count as the no-button value.
		/// </summary>
		public static ParisButton FNAButtonToParisButton(Buttons button)
		{
			switch (button)
			{
				case Buttons.A: return ParisButton.A;
				case Buttons.B: return ParisButton.B;
				case Buttons.X: return ParisButton.X;
				case Buttons.Y: return ParisButton.Y;
				case Buttons.DPadUp: return ParisButton.DPadUp;
				case Buttons.DPadDown: return ParisButton.DPadDown;
				case Buttons.DPadLeft: return ParisButton.DPadLeft;
				case Buttons.DPadRight: return ParisButton.DPadRight;
				case Buttons.Start: return ParisButton.Start;
				case Buttons.Back: return ParisButton.Back;
				case Buttons.BigButton: return ParisButton.BigButton;
				case Buttons.LeftShoulder: return ParisButton.LeftShoulder;
				case Buttons.RightShoulder: return ParisButton.RightShoulder;
				case Buttons.RightTrigger: return ParisButton.RightTrigger;
				case Buttons.LeftTrigger: return ParisButton.LeftTrigger;
				case Buttons.LeftStick: return ParisButton.LeftStickClick;
				case Buttons.RightStick: return ParisButton.RightStickClick;
				case Buttons.LeftThumbstickUp: return ParisButton.LeftStickUp;
				case Buttons.LeftThumbstickDown: return ParisButton.LeftStickDown;
				case Buttons.LeftThumbstickLeft: return ParisButton.LeftStickLeft;
				case Buttons.LeftThumbstickRight: return ParisButton.LeftStickRight;
				case Buttons.RightThumbstickUp: return ParisButton.RightStickUp;
				case Buttons.RightThumbstickDown: return ParisButton.RightStickDown;
				case Buttons.RightThumbstickLeft: return ParisButton.RightStickLeft;
				case Buttons.RightThumbstickRight: return ParisButton.RightStickRight;
			}

			return ParisButton.Count; // none
		}
		/// <summary>
		/// Inverse of FNAButtonToParisButton; unmapped values, including the whole-stick DPad,
		/// LeftStick and RightStick, return Buttons.None.
		/// </summary>
		public static Buttons ParisButtonToFNAButton(ParisButton button)
		{
			switch (button)
			{
				case ParisButton.A: return Buttons.A;
				case ParisButton.B: return Buttons.B;
				case ParisButton.X: return Buttons.X;
				case ParisButton.Y: return Buttons.Y;
				case ParisButton.DPadUp: return Buttons.DPadUp;
				case ParisButton.DPadDown: return Buttons.DPadDown;
				case ParisButton.DPadLeft: return Buttons.DPadLeft;
				case ParisButton.DPadRight: return Buttons.DPadRight;
				case ParisButton.Start: return Buttons.Start;
				case ParisButton.Back: return Buttons.Back;
				case ParisButton.BigButton: return Buttons.BigButton;
				case ParisButton.LeftShoulder: return Buttons.LeftShoulder;
				case ParisButton.RightShoulder: return Buttons.RightShoulder;
				case ParisButton.RightTrigger: return Buttons.RightTrigger;
				case ParisButton.LeftTrigger: return Buttons.LeftTrigger;
				case ParisButton.LeftStickClick: return Buttons.LeftStick;
				case ParisButton.RightStickClick: return Buttons.RightStick;
				case ParisButton.LeftStickUp: return Buttons.LeftThumbstickUp;
				case ParisButton.LeftStickDown: return Buttons.LeftThumbstickDown;
				case ParisButton.LeftStickLeft: return Buttons.LeftThumbstickLeft;
				case ParisButton.LeftStickRight: return Buttons.LeftThumbstickRight;
				case ParisButton.RightStickUp: return Buttons.RightThumbstickUp;
				case ParisButton.RightStickDown: return Buttons.RightThumbstickDown;
				case ParisButton.RightStickLeft: return Buttons.RightThumbstickLeft;
				case ParisButton.RightStickRight: return Buttons.RightThumbstickRight;
			}

			return Buttons.None; // none
		}

		/// <summary>
		/// True for the three values that stand for a whole direction source rather than a single
		/// button.
		/// </summary>
		public static bool IsDirectionalButton(ParisButton button)
		{
			return button == ParisButton.DPad || button == ParisButton.LeftStick || button == ParisButton.RightStick;
		}

		/// <summary>
		/// Classifies the pad type, but every branch as written returns false, so
		/// ApplySwapAcceptCancelSetting returns its button unchanged.
		/// </summary>
		public bool ShouldSwapAcceptCancel(ParisInputType controllerType)
		{
			// Check if this is PS4, PS3 - if so and in japanese region do not swap acceptcancel
			bool isPS = false;
			bool isSwitch = false;

			GamePadButtonType buttonType = Singleton.GetButtonType(controllerType);
			switch (buttonType)
			{
				case GamePadButtonType.PS4:
				case GamePadButtonType.PS3:
				case GamePadButtonType.PS5:
					isPS = true;
					break;
			}
			switch (buttonType)
			{
				case GamePadButtonType.SWITCH:
				case GamePadButtonType.SWITCH_LJOYCON:
				case GamePadButtonType.SWITCH_RJOYCON:
				case GamePadButtonType.SWITCH_PRO:
					isSwitch = true;
					break;
			}

			if (IsJapanese && isPS)
			{
				return false; // LOCALIZATION
			}
			else if (isSwitch)
			{
				return false; // LOCALIZATION
			}

			return false;
		}

		/// <summary>
		/// Swaps A and B when ShouldSwapAcceptCancel says so; other buttons pass through.
		/// </summary>
		public ParisButton ApplySwapAcceptCancelSetting(ParisInputType controllerType, ParisButton button)
		{
			if (ShouldSwapAcceptCancel(controllerType))
			{
				switch (button)
				{
					case ParisButton.A: return ParisButton.B;
					case ParisButton.B: return ParisButton.A;
				}
			}
			return button;
		}

		/// <summary>
		/// Inclusive range check on the enum order between ControllerMin and ControllerMax.
		/// </summary>
		public static bool IsInputTypeController(ParisInputType type)
		{
			return (type >= ParisInputType.ControllerMin && type <= ParisInputType.ControllerMax);
		}

		public static bool IsInputTypeController(int type)
		{
			return (type >= (int)ParisInputType.ControllerMin && type <= (int)ParisInputType.ControllerMax);
		}

		/// <summary>
		/// Asks whether the last device type that Tick adopted on the singleton is a controller.
		/// </summary>
		public static bool IsInputTypeController()
		{
			return IsInputTypeController(Singleton.inputType);
		}

		/// <summary>
		/// Derived managers override this; Tick treats a disabled slot as blank and stops its
		/// rumble, and HasPluggedInController skips it.
		/// </summary>
		protected virtual bool IsControllerDisabled(int type)
		{
			// No controller is disabled by default.
			return false;
		}

	}
}
