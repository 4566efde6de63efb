/*
 * Shows the end-of-run scoreboard for a custom arcade game and sends the player back to the main
 * menu on accept. Init looks up the layout's named controls and wires the touch back button. Reset
 * must run before display, because it rebuilds everything from GameInfo: one row per score item
 * whose character is known, each with its own palette-coloured portrait, then the total score, the
 * session time, the custom-game summary and the highest player count. Any total score not credited
 * to the listed players is appended to the player-count text. Tick keeps the back button matched
 * to the input type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.System.Input;

namespace Paris.Game.Menu;

public class CustomGameResultsMenu : MenuBase
{
	/// <summary>
	/// A scoreboard row: the portrait, then the player name at the text offset, then the score
	/// centred at a fixed column, all relative to the row position.
	/// </summary>
	private class CustomGameResultSelectionItem : TextSelectionItem
	{
		public AnimatedObject2d Portrait { get; }

		public CharacterInfo Character { get; }

		public int Score { get; }

		public CustomGameResultSelectionItem(AnimatedObject2d portrait, CharacterInfo character, string name, int score)
			: base(name, new FontID(), GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, locked: false)
		{
			// The offset constant is already a vector, so UnitX times (24, 0) component-wise gives
			// (24, 0).
			base.TextOffset = Vector2.UnitX * ENTRY_NAME_OFFSET_X;
			Portrait = portrait;
			Character = character;
			Score = score;
			base.Alignement = Renderer.Alignment.Left;
		}

		public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
		{
			// Rows can carry a null portrait, in which case only the text is drawn.
			if (Portrait != null)
			{
				Portrait.SetPosition(pos + base.Position2D + ENTRY_PORTRAIT_OFFSET);
				Portrait.Render();
			}
			base.Render(pos, selected, centered, renderPriority);
			// The score uses the same colour as the name for the current selection state, so the
			// whole row highlights together.
			Color currentColor = GetCurrentColor(selected);
			Renderer.Singleton.DrawTextAligned(base.SelectedFont.GetFontIndex(), pos + base.Position2D + Vector2.UnitX * ENTRY_SCORE_OFFSET_X, Score.ToString(), currentColor, base.OutlineSelectedColor, Renderer.Alignment.Centered, 1f, renderPriority);
		}
	}

	private const string PORTRAIT_UNKNOWN_PATH = "2d\\Animations\\Menu\\LevelComplete\\LevelComplete";

	/// <summary>
	/// The character's internal name fills both placeholders, giving a folder and a file of the
	/// same name.
	/// </summary>
	private const string PORTRAIT_CHARCTER_SPECIFIC_PATH = "2d\\Animations\\Menu\\LevelComplete\\{0}\\{0}";

	private List<AnimatedObject2d> _characterPortraits = new List<AnimatedObject2d>();

	private MenuTitleHeader _menuTitleHeader;

	private SelectionMenuControl _scoreboardSelection;

	private MenuTextControl _totalScoreValue;

	private MenuTextControl _totalTimeValue;

	private MenuTextControl _customGameTitle;

	private AnimatedObjectControl _customGameBadge;

	private NinePatchControl _customGameBackground;

	private CustomGameSummary _customGameSummary;

	private MenuTextControl _mostActivePlayerCountLabel;

	private FloatTextControl _mostActivePlayerCountValue;

	private TouchButtonControl _backTouchButton;

	/// <summary>
	/// The three offsets below are added to each row's on-screen position when it is rendered.
	/// </summary>
	private static readonly Vector2 ENTRY_PORTRAIT_OFFSET = new Vector2(8f, -4f);

	private static readonly Vector2 ENTRY_NAME_OFFSET_X = new Vector2(24f, 0f);

	private static readonly Vector2 ENTRY_SCORE_OFFSET_X = new Vector2(226f, 0f);

	public override bool DisableInput
	{
		get
		{
			// Input is blocked when the base menu blocks it, when MultiDash has focus, or when a
			// popup is visible.
			if (!base.DisableInput && !GameContextManager.Singleton.MultiDash.HasFocus)
			{
				return ContextManager.Singleton.Popup.Visible;
			}
			return true;
		}
	}

	public CustomGameResultsMenu()
		: base(MenuButtons.None, "Menu\\Project\\CustomGameResults")
	{
	}

	public override void Init()
	{
		base.Init();
		_menuTitleHeader = (MenuTitleHeader)_menu.GetMenuObjectByName("MenuTitle");
		_scoreboardSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ScoreboardSelection");
		_totalScoreValue = (MenuTextControl)_menu.GetMenuObjectByName("TotalScoreValue");
		_totalTimeValue = (MenuTextControl)_menu.GetMenuObjectByName("TotalTimeValue");
		_customGameTitle = (MenuTextControl)_menu.GetMenuObjectByName("CustomGameTitle");
		_customGameBadge = (AnimatedObjectControl)_menu.GetMenuObjectByName("CustomGameBadge");
		_customGameBackground = (NinePatchControl)_menu.GetMenuObjectByName("CustomGameBackground");
		_customGameSummary = (CustomGameSummary)_menu.GetMenuObjectByName("CustomGameSummary");
		_mostActivePlayerCountLabel = (MenuTextControl)_menu.GetMenuObjectByName("MostActivePlayerCountLabel");
		_mostActivePlayerCountValue = (FloatTextControl)_menu.GetMenuObjectByName("MostActivePlayerCountValue");
		_backTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("BackTouchButton");
		// Delegate.Combine appends to any callbacks already attached, so the touch back button
		// does the same thing as Accept.
		_backTouchButton.PressCallback = (TouchButtonControl.OnPressCallback)Delegate.Combine(_backTouchButton.PressCallback, (TouchButtonControl.OnPressCallback)delegate
		{
			Accept(mouseClick: true);
		});
		GameContextManager.Singleton.MultiDash.DisableGameCreation = true;
		GameContextManager.Singleton.MultiDash.Visible = true;
	}

	public override void Reset()
	{
		base.Reset();
		_characterPortraits.Clear();
		_scoreboardSelection.Clear();
		// The title shows cleared or game over depending on whether the arcade run was completed.
		_menuTitleHeader.Title = (GameInfo.Singleton.ArcadeClear ? new LocID("mnuGameCleared") : new LocID("mnuGameOver"));
		foreach (PlayerScoreItem arcadePlayerScoreItem in GameInfo.Singleton.ArcadePlayerScoreItems)
		{
			// The row's character is resolved from the score item's internal name.
			int characterIndexByInternalName = CharacterManager.Singleton.GetCharacterIndexByInternalName(arcadePlayerScoreItem.CharacterInternalName);
			// Score entries whose character is not found are skipped. The scoreboard can then have
			// fewer rows than score items, though their scores still count toward listedScore below.
			if (characterIndexByInternalName >= 0 && characterIndexByInternalName < CharacterManager.Singleton.Characters.Count)
			{
				CharacterInfo characterInfo = CharacterManager.Singleton.Characters[characterIndexByInternalName];
				AnimatedObject2d animatedObject2d = new AnimatedObject2d
				{
					AnimationSetPath = string.Format(PORTRAIT_CHARCTER_SPECIFIC_PATH, characterInfo.InternalName)
				};
				animatedObject2d.Init();
				// The animation name is the internal name followed by "portrait".
				animatedObject2d.CurrentAnimationName = characterInfo.InternalName + "portrait";
				// The classic-palette setting pins every portrait to texture 1 and ignores the
				// player's chosen palette.
				animatedObject2d.CurrentAnimationTextureID = (SettingsSaveGame.StaticForceClassicPalette ? 1 : arcadePlayerScoreItem.PaletteID);
				_characterPortraits.Add(animatedObject2d);
				_scoreboardSelection.Add(new CustomGameResultSelectionItem(animatedObject2d, characterInfo, arcadePlayerScoreItem.DisplayName, arcadePlayerScoreItem.Score)
				{
					SelectedFont = new FontID("AverageJoe"),
					UnselectedFont = new FontID("AverageJoe"),
					DisabledFont = new FontID("AverageJoe"),
					OutlineSelectedColor = Color.Black,
					OutlineUnselectedColor = Color.Black,
					OutlineDisabledColor = Color.Transparent
				});
			}
		}
		_totalScoreValue.OverrideString = GameInfo.Singleton.ArcadeScore.ToString();
		TimeSpan timeSpan = TimeSpan.FromSeconds(GameInfo.Singleton.ArcadeSessionTime);
		// Hours are shown only when the run lasted at least one hour. For example, 3725.5 seconds
		// shows as 01:02:05.50, and 125.5 seconds as 02:05.50.
		if (timeSpan.Hours > 0)
		{
			_totalTimeValue.OverrideString = $"{timeSpan:hh\\:mm\\:ss\\.ff}";
		}
		else
		{
			_totalTimeValue.OverrideString = $"{timeSpan:mm\\:ss\\.ff}";
		}
		// The badge sits 3 units to the right of the title text's measured end and keeps its
		// layout Y.
		_customGameBadge.Position2D = new Vector2(_customGameTitle.Position.X + (_customGameTitle.GetSize().X + 3f), _customGameBadge.InitialPosition.Y);
		string summaryDisplayText = CustomGameConfig.Singleton.ActiveProfile.GetSummaryDisplayText();
		_customGameSummary.Profile = CustomGameConfig.Singleton.ActiveProfile;
		_customGameSummary.ResizeContainer(_customGameBackground);
		// The count value is placed 8 units after the label's measured width, so it follows the
		// label whatever length the localised label text has.
		_mostActivePlayerCountValue.Position = _mostActivePlayerCountLabel.Position + Vector3.UnitX * (Renderer.Singleton.MeasureString(_mostActivePlayerCountLabel.TextFont.GetFontIndex(), _mostActivePlayerCountLabel.DisplayText).X + 8f);
		_mostActivePlayerCountValue.Value = GameInfo.Singleton.ArcadeHighestPlayerCount;
		_mostActivePlayerCountValue.FormatString = "{0}";
		int listedScore = 0;
		foreach (PlayerScoreItem scoreItem in GameInfo.Singleton.ArcadePlayerScoreItems)
		{
			listedScore += scoreItem.Score;
		}
		// unlistedScore is the part of the total not credited to any listed player. For example, a total of
		// 5000 with players on 3000 and 1500 gives 500.
		int unlistedScore = GameInfo.Singleton.ArcadeScore - listedScore;
		// The extra text appears only when more than one player was active at some point and part
		// of the score is unlisted. The amount is drawn in blue, and the colour is then set back
		// to white.
		if (GameInfo.Singleton.ArcadeHighestPlayerCount > 1 && unlistedScore > 0)
		{
			_mostActivePlayerCountValue.FormatString = "{0}  [color=" + ColorHelper.ToHexColorString(GameColors.Blue) + "](" + string.Format(global::CalteRia.System.Localisation.LocManager.Singleton.GetString("mnuScorePopupFormat"), unlistedScore) + ")[color=" + ColorHelper.ToHexColorString(Color.White) + "]";
		}
		// With focus cleared and only Accept active, the screen has no selectable focus and offers
		// only confirmation.
		_menu.Focus = null;
		ActiveButtons = MenuButtons.Accept;
		base.ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
		base.ButtonDisplay.Icons.Init();
		base.ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
		base.ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");
		base.ButtonDisplay.Font.ID = "NutshellNewsOutline";
		base.ButtonDisplay.TextOutlineColor = new Color(0, 80, 208, 255);
		base.ButtonDisplay.TextCase = TextCase.Uppercase;
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		// The back button appears only under touch input, and it stops responding whenever
		// DisableInput is true.
		_backTouchButton.Visible = base.Controller.GetControllerType() == ParisInputType.Touch;
		_backTouchButton.Interactable = !DisableInput;
	}

	public override bool Accept(bool mouseClick)
	{
		// Every accept, whether from a mouse click, a button press or the touch callback, goes to
		// the main-menu context named in GameSettings.
		ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1f, Color.Black, false, true);
		return true;
	}
}
