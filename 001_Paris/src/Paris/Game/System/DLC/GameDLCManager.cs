/*
 * Extends the engine's DLC manager to lay out and fade in the missing-DLC screen. SetupDLC caches
 * the child controls of the menu object named "DLC" plus its id and records their original sizes
 * and positions. On its Constructor step, StateMissingDLC disables the buttons, plays both texts,
 * sizes the two boxes to fit them, centres the pair vertically, and makes the background and
 * characters transparent. On Tick, it fades them in from the base manager's _fadeTimer. On
 * Destructor, it restores the recorded layout. A matching SetupDLC must therefore run first,
 * because the text and bullet controls are used without null checks.
 */
using CalteRia;
using Engine = CalteRia;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Menu.Control;
using CalteRia.System.DLC;
using Paris.System.FSM;
using System.Linq;
using Microsoft.Xna.Framework;
using System;

using FSM = Paris.System.FSM.FSM;

namespace Paris.Game.System.DLC;

/// <summary>
/// Manager to handle DLC
/// </summary>
public class GameDLCManager : Engine.System.DLC.DLCManager
{
	#region MenuObjects
	/// <summary>
	/// These are filled by SetupDLC; only the content background and the character group are
	/// null-checked later.
	/// </summary>
	MenuTextControl _dlcPreTitle;
	MenuTextControl _dlcTitle;
	NinePatchControl _dlcTextBox;
	DialogControl _dlcTextDialog;
	NinePatchControl _dlcBulletsBox;
	DialogControl _dlcBulletsDialog;
	AnimatedObjectControl _dlcContentBG;
	MenuObject _dlcCharacters;
	#endregion

	#region Load Values
	/// <summary>
	/// This layout is captured in SetupDLC so the Destructor step can undo the resizing and moving
	/// done on Constructor.
	/// </summary>
	Vector2 _previousBoxSize = Vector2.Zero;
	Rectangle _previousTextBoxSize = Rectangle.Empty;
	Vector3 _previousTextPos = Vector3.Zero;

	Vector2 _previousBulletsBoxSize = Vector2.Zero;
	Rectangle _previousBulletsTextSize = Rectangle.Empty;
	Vector3 _previousBulletsPos = Vector3.Zero;
	#endregion

	#region Singleton
	public GameDLCManager() : base()
	{

	}
	public static new GameDLCManager Singleton
	{
		get
		{
			if (_singleton == null) {
				_singleton = new GameDLCManager();
			}

			// The instance is stored in the base _singleton field, so this returns null if that
			// field already holds a manager of another type.
			return _singleton as GameDLCManager;
		}
	}
	#endregion

	/// <summary>
	/// Initializes the manager object.
	/// </summary>
	public override void Init()
	{
		base.Init();
	}

	/// <summary>
	/// Adds the FSM states to the menu's FSM
	/// </summary>
	protected override void AddStates()
	{
		base.AddStates();
	}

	/// <summary>
	/// Resets the manager
	/// </summary>
	public override void Reset()
	{
		base.Reset();
	}

	/// <summary>
	/// Sets up a DLC menu object
	/// </summary>
	protected override void SetupDLC(MenuObject obj, int id)
	{
		base.SetupDLC(obj, id);

		// Only the object whose name is "DLC" followed by id is cached, so id 2 matches "DLC2";
		// each matching call overwrites the previous references.
		if (obj.Name == "DLC" + id) {
			_dlcPreTitle = (MenuTextControl)obj.GetChildObject("PreTitle");
			_dlcTitle = (MenuTextControl)obj.GetChildObject("Title");
			_dlcTextBox = (NinePatchControl)obj.GetChildObject("TextBox");
			_dlcTextDialog = (DialogControl)obj.GetChildObject("TextDialog");
			_dlcBulletsBox = (NinePatchControl)obj.GetChildObject("BulletsBox");
			_dlcBulletsDialog = (DialogControl)obj.GetChildObject("BulletsDialog");
			_dlcContentBG = (AnimatedObjectControl)obj.GetChildObject("ContentBG");
			_dlcCharacters = (GroupControl)obj.GetChildObject("Characters");

			// store original setup vars
			_previousBoxSize = _dlcTextDialog.BoxSize;
			_previousTextBoxSize = _dlcTextBox.Size;
			_previousTextPos = _dlcTextBox.Position;

			_previousBulletsBoxSize = _dlcBulletsDialog.BoxSize;
			_previousBulletsTextSize = _dlcBulletsBox.Size;
			_previousBulletsPos = _dlcBulletsBox.Position;
		}
	}
	public override void StateMissingDLC(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateMissingDLC(stateStep, deltaTime);

		if (stateStep == FSM.StateStep.Constructor) {
			// prevents buttons from being pressed
			ActiveButtons = MenuButtons.None;

			// Set the dialogs to the text
			_dlcTextDialog.Dlg.Play(_dlcTextDialog.Text.GetString());
			_dlcBulletsDialog.Dlg.Play(_dlcBulletsDialog.Text.GetString());

			var boxMargin = 8;
			var textTopBtmMargin = 4;
			var boxTopBtmMargin = 4; // this is in the NinePatch definition, but we need it here to get the res + size

			// setup text box size and position
			_dlcTextDialog.BoxSize = _dlcTextDialog.BoxSize.WithY(_dlcTextDialog.Dlg.LineCount * _dlcTextDialog.LineOffset.Y + boxMargin);
			_dlcTextBox.Size = _dlcTextBox.Size.WithSize(_dlcTextDialog.BoxSize);

			// setup bullet box size and position
			_dlcBulletsDialog.BoxSize = new Vector2(_dlcBulletsDialog.Dlg.WidestLineSize + boxMargin, _dlcBulletsDialog.Dlg.LineCount * _dlcBulletsDialog.LineOffset.Y + boxMargin);
			_dlcBulletsBox.Size = _dlcBulletsBox.Size.WithSize(_dlcBulletsDialog.BoxSize);

			var topSize = _dlcTextDialog.BoxSize.Y;
			var btmSize = _dlcBulletsDialog.BoxSize.Y;
			var totalSize = topSize + btmSize + textTopBtmMargin;
			// The two boxes plus the 4-pixel gap are centred, then shifted up by the 4-pixel
			// nine-patch margin. With a resolution height of 360 and heights of 44 and 32, the
			// total is 80 and y = floor(180 - 40) - 4 = 136.
			_dlcTextBox.Position = _dlcTextBox.Position.WithY(MathF.Floor(( EngineSettings.Singleton.GameResolution.Y / 2) - (totalSize / 2))- boxTopBtmMargin);
			// The bullets sit 4 pixels below the text box's bottom, at 136 + 44 + 4 = 184 in the
			// example above.
			_dlcBulletsBox.Position = _dlcBulletsBox.Position.WithY(_dlcTextBox.Position.Y + _dlcTextBox.Size.Height + textTopBtmMargin);

			// Setup animations
			if (_dlcContentBG != null) {
				// Starting transparent keeps these hidden until Tick sets their colour.
				_dlcContentBG.Animator.AnimColor = Color.Transparent;
			}
			if (_dlcCharacters != null) {
				foreach (var character in _dlcCharacters.Children) {
					if (character is AnimatedObjectControl anim) {
						anim.Animator.AnimColor = Color.Transparent;
					}
				}
			}
		}
		if (stateStep == FSM.StateStep.Tick) {
			// Animate the content background
			var displayAt = 0.6f;
			var displayDuration = 0.5f;
			// Progress stays 0 until the timer reaches 0.6, then rises linearly to 1 at 1.1; at
			// 0.85 it is 0.5. The characters use the same shape from 1.0 to 1.5.
			var displayProg = ParisMath.Clamp((_fadeTimer - displayAt) / displayDuration, 0, 1);

			// Animate the characters
			var charDisplayAt = 1.0f;
			var charDisplayDuration = 0.5f;
			var charDisplayProg = ParisMath.Clamp((_fadeTimer - charDisplayAt) / charDisplayDuration, 0, 1);

			// Animate
			if (_dlcContentBG != null) {
				_dlcContentBG.Animator.AnimColor = ParisMath.Lerp(Color.Black, Color.White, displayProg);
			}

			// Animate the characters
			if (_dlcCharacters != null) {
				foreach (var character in _dlcCharacters.Children) {
					if (character is AnimatedObjectControl anim) {
						anim.Animator.AnimColor = ParisMath.Lerp(Color.Black, Color.White, charDisplayProg);
						// Characters slide from 8 units up-left of their initial position back to
						// it as their progress goes from 0 to 1.
						anim.Position = anim.InitialPosition + ParisMath.Lerp(new Vector3(-8f, -8f, 0f), Vector3.Zero, charDisplayProg);
					}
				}
			}
		}
		if (stateStep == FSM.StateStep.Destructor) {
			// Here the base manager's coloured box is cleared, then the Constructor's resizing and
			// positioning is undone.
			_coloredBoxControl.OverrideColor = Color.Transparent;

			// reset the dialogs to their original values
			_dlcTextDialog.BoxSize = _previousBoxSize;
			_dlcTextBox.Size = _previousTextBoxSize;
			_dlcTextBox.Position = _previousTextPos;

			_dlcBulletsDialog.BoxSize = _previousBulletsBoxSize;
			_dlcBulletsBox.Size = _previousBulletsTextSize;
			_dlcBulletsBox.Position = _previousBulletsPos;
		}
	}
}
