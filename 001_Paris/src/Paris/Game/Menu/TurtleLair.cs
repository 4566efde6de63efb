/*
 * Runs a four-page lair menu: an achievements dojo, a power level table, a living room with
 * per-episode stats, and a library of collectibles and cameos. A finite state machine switches
 * pages; LB and RB step the state byte up or down and wrap between Dojo and Library. Init finds
 * each control by name, hooks up touch callbacks, fills the dojo list and the library carousel,
 * and loads one animator per character. Every page reads the local host player's save. Touch
 * arrows set "just pressed" flags that the living room tick later reads and clears. Show enters
 * the menu, while Cancel and Reset drop it to Hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalteRia.Menu.Control;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using CalteRia.Save;
using CalteRia.Controller;
using CalteRia.System.Localisation;
using CalteRia.System;
using CalteRia.Audio;
using Microsoft.Xna.Framework.Input;
using CalteRia.Menu;
using CalteRia;
using Paris.System.Input;
using Paris.Game.Menu.Control;
using CalteRia.System.Achievements;
using Paris.Game.System.Achievements;
using Paris.Game.System;
using CalteRia.Data;
using Paris.Game.Actor;
using CalteRia.Graphics;
using Paris.Game.Data;
using Paris.Game.System.Progression;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using System.IO;
using CalteRia.Context;
using CalteRia.System.DLC;

namespace Paris.Game.Menu
{
	internal class TurtleLair : MenuBase
	{
		/// <summary>
		/// MenuActionLB and MenuActionRB do arithmetic on these byte values, so Dojo through
		/// Library must stay contiguous. Hidden and Count sit past Library, so cycling never
		/// reaches them. AddStates registers the handlers in this same order.
		/// </summary>
		protected enum States
		{
			Dojo,
			PowerLevelMenu,
			LivingRoom,
			Library,
			Hidden,
			Count
		}

		/// <summary>
		/// Rows per power level page. PressedDown derives the page count from it, and Render
		/// derives the first row's index from it.
		/// </summary>
		private const int POWERLEVEL_ITEM_PER_PAGE = 5;

		private GroupControl _dojo;
		private GroupControl _livingRoom;
		private GroupControl _library;
		private GroupControl _powerLevelMenu;

		private MenuTitleHeader _dojoTitle;
		private SelectionMenuControl _dojoSelection;

		private MenuTitleHeader _livingRoomTitle;

		private MenuTitleHeader _libraryTitle;
		private MenuTitleHeader _powerLevelTitle;

		private CarouselControl _libraryCarousel;
		private NinePatchControl _libraryDescBox;
		private DialogControl _libraryDescription;
		private MenuTextControl _libraryFoundIn;

		private MenuTextControl _episodeNumberText;
		private MenuTextControl _episodeTitleText;
		/// <summary>
		/// Filled from ChallengeText1 to ChallengeText3 in Init; UpdateLivingRoom indexes slots 0
		/// to 2.
		/// </summary>
		private List<DialogControl> _challengesTexts = new List<DialogControl>();
		/// <summary>
		/// Tick1 to Tick4: slots 0 to 2 mark completed challenges, and slot 3 marks a stage whose
		/// collectibles are all picked up.
		/// </summary>
		private List<AnimatedObjectControl> _ticks = new List<AnimatedObjectControl>();
		/// <summary>
		/// One-based episode index passed to GetStageDataByIndex; StateLivingRoom sets it back to 1
		/// on every entry.
		/// </summary>
		private int _livingRoomLvlNumber = 1;
		/// <summary>
		/// Set by LockDojo; nothing in this class clears it, so Show keeps LB and RB off and Tick
		/// keeps the general arrows hidden.
		/// </summary>
		private bool _lockInDojo;

		private AnimatedObjectControl _powerLevelArrowUp;
		private AnimatedObjectControl _powerLevelArrowDown;

		private TouchButtonControl _navigationArrowLeft;
		private TouchButtonControl _navigationArrowRight;

		private TouchButtonControl _livingRoomArrowLeft;
		private TouchButtonControl _livingRoomArrowRight;

		private TouchButtonControl _libraryArrowLeft;
		private TouchButtonControl _libraryArrowRight;

		private TouchButtonControl _powerLevelRoomArrowUp;
		private TouchButtonControl _powerLevelRoomArrowDown;

		private TouchButtonControl _dojoArrowUp;
		private TouchButtonControl _dojoArrowDown;

		private TouchButtonControl _backButtonTouch;

		/// <summary>
		/// Set by touch callbacks. StateLivingRoom's tick reads and clears the left and right flags
		/// on a later frame.
		/// </summary>
		private bool touchMenuLeftJustPressed = false;
		private bool touchMenuRightJustPressed = false;
		private bool touchMenuUpJustPressed = false;
		private bool touchMenuDownJustPressed = false;

		private MenuObject _collectibleGroup;
		private MenuTextControl _collectibleValueText;

		/// <summary>
		/// True while the state machine is in the Hidden state, which Reset and Cancel enter.
		/// </summary>
		public bool Hidden
		{
			get
			{
				return _fsm.IsInState((byte)States.Hidden);
			}
		}

		/// <summary>
		/// Also blocks input while the multi dash has focus or a popup is showing; touch callbacks
		/// check this before acting.
		/// </summary>
		public override bool DisableInput
		{
			get
			{
				return base.DisableInput || GameContextManager.Singleton.MultiDash.HasFocus || ContextManager.Singleton.Popup.Visible;
			}
		}

		/// <summary>
		/// Zero-based page of the power level table, set to 0 whenever that page is entered.
		/// </summary>
		private int _powerLevelPage;
		/// <summary>
		/// Count of unlocked heroes, worked out in the power level constructor and used to centre
		/// the hero strip.
		/// </summary>
		private int _powerLevelCharacterCount;

		private List<AnimationID> _powerLevelCharacterAnim = new List<AnimationID>();
		private AnimationID _powerLevelsAnims = new AnimationID("Numbers");

		/// <summary>
		/// One animator per CharacterManager character, in that order. Render indexes it by
		/// position in saveData.Heroes, so the two lists are read as parallel.
		/// </summary>
		private List<AnimatedObject2d> _powerLevelCharacterAnimators = new List<AnimatedObject2d>();
		/// <summary>
		/// Shared animator that draws each hero's power level number, moved to each hero's position
		/// in turn.
		/// </summary>
		private AnimatedObject2d _powerLevelAnimator = new AnimatedObject2d();
		private AnimationID _powerLevelsNumbersAnim = new AnimationID("Numbers");

		private static readonly FontID POWERLEVEL_TEXT_FONT = new FontID("NutshellNewsOutline");

		private static readonly int LVL_COUNT = 16;

		/// <summary>
		/// Two-digit, zero-padded episode key: episode 7 becomes "lvlEpisodeName07" and episode 12
		/// becomes "lvlEpisodeName12".
		/// </summary>
		private static readonly string LVL_EPISODE_NAME = "lvlEpisodeName{0}";
		private static readonly string LOCID_COLLECTIBLE_TITLE = "mnuCollectibles";
		private static readonly LocID FOUND_IN_LOC = new LocID("mnuFoundIn");
		private static readonly LocID FOUND_IN_PLURAL_LOC = new LocID("mnuFoundInPlural");

		/// <summary>
		/// Starts with Back, LB and RB active and loads the menu layout from the given resource
		/// path.
		/// </summary>
		public TurtleLair()
			: base(MenuButtons.Back | MenuButtons.MenuActionLB | MenuButtons.MenuActionRB, @"Menu\Project\TurtleLair")
		{
		}

		public override void Init()
		{
			base.Init();

			ButtonDisplay.TextOutlineColor = new Color(0, 80, 208, 255);

			// Every control is found by name and cast, so a control renamed or retyped in the
			// layout makes the cast fail here.
			_dojo = (GroupControl)_menu.GetMenuObjectByName("Dojo");
			_livingRoom = (GroupControl)_menu.GetMenuObjectByName("LivingRoom");
			_library = (GroupControl)_menu.GetMenuObjectByName("Library");
			_powerLevelMenu = (GroupControl)_menu.GetMenuObjectByName("PowerLevelRoom");

			_dojo.Visible = false;
			_livingRoom.Visible = false;
			_library.Visible = false;
			_powerLevelMenu.Visible = false;

			_dojoTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("DojoTitle");
			_dojoSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("DojoSelection");

			// Adds one selection item per achievement, in the manager's order. StateDojo later
			// refreshes each item's status from the save.
			foreach(AchievementInfo info in AchievementManagerBase.Singleton.Achievements)
			{
				AchievementSelectionItem item = new AchievementSelectionItem(info);
				_dojoSelection.Add(item, -1);
			}

			_livingRoomTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("LivingRoomTitle");

			_libraryTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("LibraryTitle");
			_powerLevelTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("PowerLevelTitle");

			_episodeNumberText = (MenuTextControl)_menu.GetMenuObjectByName("EpisodeNumberText");
			_episodeTitleText = (MenuTextControl)_menu.GetMenuObjectByName("EpisodeTitleText");

			for(int i = 1; i <= 3; ++i)
			{
				_challengesTexts.Add(
					(DialogControl)_menu.GetMenuObjectByName("ChallengeText" + i));
			}

			for(int i = 1; i <= 4; ++i)
			{
				_ticks.Add(
					(AnimatedObjectControl)_menu.GetMenuObjectByName("Tick" + i));
				// Ticks start hidden until UpdateLivingRoom sets them for a stage.
				_ticks[i - 1].Visible = false;
			}

			_libraryCarousel = (CarouselControl)_menu.GetMenuObjectByName("LibraryCarousel");
			_libraryDescBox = (NinePatchControl)_menu.GetMenuObjectByName("LibraryDescBox");
			_libraryDescription = (DialogControl)_menu.GetMenuObjectByName("LibraryDescription");
			_libraryFoundIn = (MenuTextControl)_menu.GetMenuObjectByName("LibraryFoundIn");
			_collectibleGroup = _menu.GetMenuObjectByName("Collectibles");
			_collectibleValueText = (MenuTextControl)_menu.GetMenuObjectByName("CollectibleValueText");

			_powerLevelArrowDown = (AnimatedObjectControl)_menu.GetMenuObjectByName("PowerArrowDown");
			_powerLevelArrowUp = (AnimatedObjectControl)_menu.GetMenuObjectByName("PowerArrowUp");

			// The icon set is given its path and initialised before SetIcon asks it for the
			// "BackWhite" icon.
			ButtonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
			ButtonDisplay.Icons.Init();
			ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");

			ButtonDisplay.TextCase = TextCase.Uppercase;

			ButtonDisplay.Font = new FontID("NutshellNewsOutline");

			_navigationArrowLeft = (TouchButtonControl)_menu.GetMenuObjectByName("GeneralArrowLeftTouch");
			_navigationArrowLeft.PressCallback += GeneralArrowLeftTouch;

			_navigationArrowRight = (TouchButtonControl)_menu.GetMenuObjectByName("GeneralArrowRightTouch");
			_navigationArrowRight.PressCallback += GeneralArrowRightTouch;

			_livingRoomArrowLeft = (TouchButtonControl)_menu.GetMenuObjectByName("LivingRoomArrowLeftTouch");
			_livingRoomArrowLeft.PressCallback += LivingRoomLeftTouch;

			_livingRoomArrowRight = (TouchButtonControl)_menu.GetMenuObjectByName("LivingRoomArrowRightTouch");
			_livingRoomArrowRight.PressCallback += LivingRoomRightTouch;

			_libraryArrowLeft = (TouchButtonControl)_menu.GetMenuObjectByName("LibraryArrowLeftTouch");
			_libraryArrowLeft.PressCallback += LibraryLeftTouch;

			_libraryArrowRight = (TouchButtonControl)_menu.GetMenuObjectByName("LibraryArrowRightTouch");
			_libraryArrowRight.PressCallback += LibraryRightTouch;

			_dojoArrowDown = (TouchButtonControl)_menu.GetMenuObjectByName("DojoArrowDownTouch");
			_dojoArrowDown.PressCallback += DojoArrowDownTouch;

			_dojoArrowUp = (TouchButtonControl)_menu.GetMenuObjectByName("DojoArrowUpTouch");
			_dojoArrowUp.PressCallback += DojoArrowUpTouch;

			_powerLevelRoomArrowDown = (TouchButtonControl)_menu.GetMenuObjectByName("PowerLevelRoomArrowDownTouch");
			_powerLevelRoomArrowDown.PressCallback += PowerLevelRoomDownTouch;

			_powerLevelRoomArrowUp = (TouchButtonControl)_menu.GetMenuObjectByName("PowerLevelRoomArrowUpTouch");
			_powerLevelRoomArrowUp.PressCallback += PowerLevelRoomUpTouch;

			_backButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("BackButtonTouch");
			// The touch back button goes through Cancel, so it stops the music and hides the menu
			// just like the Back button.
			_backButtonTouch.PressCallback += delegate (TouchButtonControl control)
			{
				Cancel();
			};

			// Builds the carousel only while it is empty. If no save is present at this point, the
			// carousel stays empty.
			UpdateLibrary();

			// The numbers animation reads its frames from this animator, so Source is set only
			// after Init.
			_powerLevelAnimator.AnimationSetPath = @"2d\Animations\Menu\Pause\PowerLevel\PowerLevel";
			_powerLevelAnimator.Init();
			_powerLevelsNumbersAnim.Source = _powerLevelAnimator;

			foreach(CharacterInfo info in CharacterManager.Singleton.Characters)
			{
				AnimatedObject2d animObj = new AnimatedObject2d();
				// Path.Combine may insert forward slashes, which are replaced with backslashes.
				// For internal name N this gives 2d\Animations\Menu\Pause\PowerLevel\N\N.
				animObj.AnimationSetPath = Path.Combine(
												@"2d\Animations\Menu\Pause\PowerLevel",
												info.InternalName,
												info.InternalName).Replace(@"/", @"\");


				animObj.Init();
				animObj.Reset();

				_powerLevelCharacterAnimators.Add(animObj);
			}

			// The dojo is the first page after Init; Reset and Show set the state again later.
			_fsm.SetState((byte)States.Dojo);
		}

		/// <summary>
		/// Going to Hidden zeros ActiveButtons through StateHidden's constructor.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			_fsm.SetState((byte)States.Hidden);
		}

		/// <summary>
		/// Releases the shared and per-character animators. The list is cleared so that a later
		/// Init does not stack a second set on top.
		/// </summary>
		public override void Uninit()
		{
			base.Uninit();

			_powerLevelAnimator.Uninit();

			foreach(var anim in _powerLevelCharacterAnimators)
			{
				anim.Uninit();
			}
			_powerLevelCharacterAnimators.Clear();
		}

		/// <summary>
		/// Keeps the player on the dojo page: removing LB and RB makes MenuActionLB and
		/// MenuActionRB return early, and the general arrows are hidden.
		/// </summary>
		public void LockDojo()
		{
			_lockInDojo = true;
			ActiveButtons &= ~(MenuButtons.MenuActionLB | MenuButtons.MenuActionRB);

			_navigationArrowLeft.Visible = false;
			_navigationArrowRight.Visible = false;
		}

		/// <summary>
		/// Added in the same order as the States enum, after the base states.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateDojo));
			_fsm.AddState(new FSM.State(StatePowerLevel));
			_fsm.AddState(new FSM.State(StateLivingRoom));
			_fsm.AddState(new FSM.State(StateLibrary));
			_fsm.AddState(new FSM.State(StateHidden));
		}

		/// <summary>
		/// Shows only the dojo group, so the first page is visible before Show changes state.
		/// </summary>
		public void PreShow()
		{
			_dojo.Visible = true;
			_powerLevelMenu.Visible = false;
			_livingRoom.Visible = false;
			_library.Visible = false;
		}

		/// <summary>
		/// Both general arrows go through MenuActionLB or MenuActionRB, so the active-button check
		/// still applies to touch.
		/// </summary>
		public void GeneralArrowLeftTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
				MenuActionLB();
		}

		public void GeneralArrowRightTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
				MenuActionRB();
		}

		/// <summary>
		/// Pages the power level table back one page and does nothing on other pages or on page 0.
		/// The up arrow hides on reaching page 0, and the down arrow always reappears.
		/// </summary>
		public override void PressedUp()
		{
			base.PressedUp();
			if(_fsm.IsInState((byte)States.PowerLevelMenu))
			{
				if(_powerLevelPage > 0)
				{
					_powerLevelPage--;
					_powerLevelArrowUp.Visible = (_powerLevelPage != 0);
					_powerLevelArrowDown.Visible = true;
				}
			}
		}

		public override void PressedDown()
		{
			base.PressedDown();
			if(_fsm.IsInState((byte)States.PowerLevelMenu))
			{
				// Rounds up to cover a partial last page: 12 items gives ceil(2.4) = 3 pages,
				// numbered 0 to 2. An empty list gives 0 pages, so the next check fails and
				// nothing moves.
				int pages = (int)Math.Ceiling(PowerLevelList.Singleton.Items.Count / (float)POWERLEVEL_ITEM_PER_PAGE);
				if(_powerLevelPage < pages - 1)
				{
					_powerLevelPage++;

					_powerLevelArrowUp.Visible = true;
					_powerLevelArrowDown.Visible = (_powerLevelPage < pages - 1);
				}
			}
		}

		/// <summary>
		/// Rebuilds the active buttons from scratch, so a lock set by LockDojo survives reopening.
		/// Every touch arrow is hidden here, but Tick shows them again from the next frame.
		/// </summary>
		public void Show()
		{
			ActiveButtons = MenuButtons.Back;
			if (_lockInDojo == false)
			{
				ActiveButtons |= MenuButtons.MenuActionLB | MenuButtons.MenuActionRB;
			}

			_navigationArrowLeft.Visible = false;
			_navigationArrowRight.Visible = false;

			_livingRoomArrowLeft.Visible = false;
			_livingRoomArrowRight.Visible = false;

			_libraryArrowLeft.Visible = false;
			_libraryArrowRight.Visible = false;

			_powerLevelRoomArrowUp.Visible = false;
			_powerLevelRoomArrowDown.Visible = false;

			_dojoArrowUp.Visible = false;
			_dojoArrowDown.Visible = false;

			_backButtonTouch.Visible = false;

			// Music
			AudioManager.Singleton.PlayMusic("MISC_Turtle_Lair_Loop", "MISC_Turtle_Lair_Intro", true, true, 1f);

			// ChangeState rather than SetState, so the current state's destructor and the dojo
			// constructor both run.
			_fsm.ChangeState((byte)States.Dojo);
		}

		/// <summary>
		/// Fades the music out over 0.2 seconds, hides the menu, then lets the base class handle
		/// the cancel.
		/// </summary>
		public override bool Cancel()
		{
			AudioManager.Singleton.StopMusic(0.2f);

			_fsm.ChangeState((byte)States.Hidden);
			return base.Cancel();
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			// The general room arrows appear only when the controller is the touch screen and the
			// lair is not locked to the dojo. They are re-evaluated every frame, which overrides the
			// hiding done in Show.
			bool mouseCursorVisible = (_menu.Controller != null) && _menu.Controller.GetControllerType() == ParisInputType.Touch && _lockInDojo == false;
			
			_navigationArrowLeft.Visible = mouseCursorVisible;
			_navigationArrowRight.Visible = mouseCursorVisible;

			// Room arrows follow their group's visibility whatever the controller type is, so
			// exactly the shown page's touch arrows are visible.
			_dojoArrowDown.Visible = _dojoArrowUp.Visible = _dojo.Visible;
			_libraryArrowLeft.Visible = _libraryArrowRight.Visible = _library.Visible;
			_powerLevelRoomArrowDown.Visible = _powerLevelRoomArrowUp.Visible = _powerLevelMenu.Visible;
			_livingRoomArrowLeft.Visible = _livingRoomArrowRight.Visible = _livingRoom.Visible;

			// The back button shows only for touch and cannot be pressed while the multi dash has
			// focus.
			_backButtonTouch.Visible = Controller.GetControllerType() == ParisInputType.Touch;
			_backButtonTouch.Interactable = GameContextManager.Singleton.MultiDash.HasFocus == false;
		}

		public override void MenuActionLB()
		{
			// No LB if it is not active
			if((ActiveButtons & MenuButtons.MenuActionLB) == 0)
				return;

			// Steps one page back: PowerLevelMenu (1) goes to Dojo (0), and Dojo (0) wraps to
			// Library (3).
			byte newState = _fsm.CurrentState;
			if(newState == (byte)States.Dojo)
				newState = (byte)States.Library;
			else
				newState--;

			_fsm.ChangeState(newState);
		}

		public override void MenuActionRB()
		{
			// No RB if it is not active
			if((ActiveButtons & MenuButtons.MenuActionRB) == 0)
				return;

			// Steps one page forward: LivingRoom (2) goes to Library (3), and Library (3) wraps to
			// Dojo (0).
			byte newState = _fsm.CurrentState;
			if(newState == (byte)States.Library)
				newState = (byte)States.Dojo;
			else
				newState++;

			_fsm.ChangeState(newState);
		}

		/// <summary>
		/// Moves the episode index for gamepad input, skipping stages that have no entry in the
		/// save's LevelsInfo. With 5 non-debug stages, stepping forward from 5 sets the index to 1
		/// and returns without checking the save. Stepping back from 1 wraps to 5 and keeps
		/// searching. Returning to the starting index resets it to 1, and a missing stage stops the
		/// search.
		/// </summary>
		private void UpdateLivingRoomNumber(bool increment)
		{
			SaveGame saveData = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
			int initLevelNumber = _livingRoomLvlNumber;

			SaveGameLevelInfo saveInfoLevel = null;
			StageData stageData = null;
			do
			{
				// Counts only stages that are not debug-only; the count is worked out again on
				// each pass of the loop.
				int numberOfLevel = StageList.Singleton.Items.FindAll(x => x.IsDebugOnly == false).Count;
				if(increment)
				{
					_livingRoomLvlNumber++;
					if(_livingRoomLvlNumber > numberOfLevel)
					{
						_livingRoomLvlNumber = 1;
						return;
					}
				}
				else
				{
					_livingRoomLvlNumber--;
					if(_livingRoomLvlNumber < 1)
					{
						_livingRoomLvlNumber = numberOfLevel;
					}
				}

				// fail safe
				if(_livingRoomLvlNumber == initLevelNumber)
				{
					_livingRoomLvlNumber = 1;
					return;
				}

				stageData = StageList.Singleton.GetStageDataByIndex(_livingRoomLvlNumber);
				if(stageData == null)
					return;

				saveInfoLevel = saveData.LevelsInfo.Find(x => x.StageName == stageData.ID);

			} while(saveInfoLevel == null);
		}

		/// <summary>
		/// Refreshes every living room widget for _livingRoomLvlNumber and leaves them unchanged if
		/// no stage has that index. A stage with no save record shows all ticks off and 0
		/// collected.
		/// </summary>
		private void UpdateLivingRoom()
		{
			SaveGame saveData = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
			StageData stageData = StageList.Singleton.GetStageDataByIndex(_livingRoomLvlNumber);
			if(stageData == null)
				return;

			SaveGameLevelInfo saveInfoLevel = saveData.LevelsInfo.Find(x => x.StageName == stageData.ID);

			// The localised episode label is used as a format string, with the episode number
			// placed at {0}.
			_episodeNumberText.OverrideString = string.Format(_episodeNumberText.Text.GetString(), _livingRoomLvlNumber);
			string id = string.Format(LVL_EPISODE_NAME, _livingRoomLvlNumber < 10 ? ("0" + _livingRoomLvlNumber) : _livingRoomLvlNumber.ToString());
			_episodeTitleText.Text = new LocID(id);

			List<ChallengeInfo> challenges = stageData.GetChallenges();
			for(int i = 0; i < 3; ++i)
			{
				// Stages with fewer than three challenges show the fixed text "MISSING CHALLENGE"
				// in the extra slots.
				_challengesTexts[i].Dlg.Play(challenges.Count <= i ? "MISSING CHALLENGE" : stageData.GetChallenges()[i].GetChallengeTitle(), null);
				_challengesTexts[i].Dlg.GoToEndOfBlock();

				if(saveInfoLevel == null)
				{
					_ticks[i].Visible = false;
				}
				else
				{
					// A tick shows only if the challenge exists and its Id is in the save's
					// ChallengesCompleted.
					_ticks[i].Visible = challenges.Count > i && saveInfoLevel.ChallengesCompleted.Contains(stageData.GetChallenges()[i].Id);
				}
			}

			// The total counts both cameos and side-mission collectibles. The collected count is
			// capped at that total: 3 cameos and 4 collectibles make 7, and 9 picked up shows
			// "7/7" with the fourth tick on. With 0 total, the group is hidden but 0 == 0 still
			// sets the tick visible.
			int maxCollectibles = stageData.CameoPickups.Count + stageData.SideMissionCollectibles.Count;
			int completed = saveInfoLevel == null ? 0 : Math.Min(maxCollectibles, saveInfoLevel.CameosPickedUp.Count + saveInfoLevel.CollectiblesPickedUp.Count);
			_collectibleGroup.Visible = maxCollectibles != 0;
			_collectibleValueText.OverrideString = completed + "/" + maxCollectibles;
			_ticks[3].Visible = completed == maxCollectibles;
		}

		/// <summary>
		/// Calls PressedLeft, then sets the flag that StateLivingRoom's tick uses to step back one
		/// episode.
		/// </summary>
		private void LivingRoomLeftTouch(TouchButtonControl control)
		{
			PressedLeft();
			touchMenuLeftJustPressed = true;
		}

		private void LivingRoomRightTouch(TouchButtonControl control)
		{
			PressedRight();
			touchMenuRightJustPressed = true;
		}

		/// <summary>
		/// Locked entries get the "Notfound" overlay and no Tag. UpdateLibraySelection treats a
		/// null Tag as locked and hides the description.
		/// </summary>
		private CarouselControl.CarouselItemInfo AddLibraryItem(StageList.CollectionInfo collectible, bool locked)
		{
			CarouselControl.CarouselItemInfo info = new CarouselControl.CarouselItemInfo();
			info.SelectedAnim = "Selected";
			info.UnselectedAnim = "Unselected";
			if(locked)
			{
				info.OverlayAnim = "Notfound";
			}
			else
			{
				info.Tag = collectible;
				info.OverlayText1 = collectible.LocName;
				info.OverlayAnim = collectible.Name;
				info.OverlayUnselectedAnim = collectible.Name + "unselected";
			}

			return info;
		}

		/// <summary>
		/// Adds side-mission collectibles first, then cameos, so carousel indices follow that
		/// order. Without a local host save the carousel stays empty.
		/// </summary>
		private void UpdateLibrary()
		{
			if(_libraryCarousel.ItemsInfo.Count == 0)
			{
				_libraryCarousel.ItemsInfo.Clear();
	
				SaveGame save = PlayerManager.Singleton.LocalHostPlayer?.Save as SaveGame;
				if(save != null)
				{
					foreach(var pair in StageList.Singleton.CollectibleList)
					{
						// A collectible unlocks once any of its pieces is recorded in
						// PickedUpSideMissionCollectibles under its key.
						bool locked = save.PickedUpSideMissionCollectibles.ContainsKey(pair.Key) == false;
						var info = AddLibraryItem(pair.Value, locked);
						if(locked == false)
						{
							// Shows picked-up pieces against the total, for example "2/5".
							info.OverlayOverride2 = string.Format("{0}/{1}", save.PickedUpSideMissionCollectibles[pair.Key].Count, pair.Value.Count);
						}
						_libraryCarousel.Add(info);
					}

					foreach(var Pair in StageList.Singleton.CameoList)
					{
						// A cameo counts as found if it is unlocked or waiting to be revealed.
						bool locked = (save.UnlockedSideMissionNPCs.ContainsKey(Pair.Key) == false) && (save.UnlockedSideMissionNPCsToReveal.ContainsKey(Pair.Key) == false);
						var info = AddLibraryItem(Pair.Value, locked);
						_libraryCarousel.Add(info);
					}

				}
			}
		}

		/// <summary>
		/// Library touch arrows move the carousel directly and are ignored while input is disabled.
		/// </summary>
		private void LibraryLeftTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				_libraryCarousel.PressedLeft();
				touchMenuLeftJustPressed = true;
			}
		}

		private void LibraryRightTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				_libraryCarousel.PressedRight();
				touchMenuRightJustPressed = true;
			}
		}

		/// <summary>
		/// Calls the menu's PressedUp, which pages only on the power level page, and moves the dojo
		/// selection as well.
		/// </summary>
		private void DojoArrowUpTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				PressedUp();
				_dojoSelection.PressedUp();
				touchMenuUpJustPressed = true;
			}
		}

		private void DojoArrowDownTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				PressedDown();
				_dojoSelection.PressedDown();
				touchMenuDownJustPressed = true;
			}
		}

		/// <summary>
		/// Pages the power level table through the same PressedDown that the gamepad uses.
		/// </summary>
		private void PowerLevelRoomDownTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				PressedDown();
				touchMenuDownJustPressed = true;
			}
		}

		private void PowerLevelRoomUpTouch(TouchButtonControl control)
		{
			if(DisableInput == false)
			{
				PressedUp();
				touchMenuUpJustPressed = true;
			}
		}

		/// <summary>
		/// Shows the description of the selected carousel entry, or hides the box if the entry is
		/// locked. The found-in line uses the plural label when the collectible is in more than one
		/// stage. It then lists each stage's EpisodeNumber separated by ", ", so two stages read as
		/// the plural label followed by "a, b".
		/// </summary>
		private void UpdateLibraySelection()
		{
			CarouselControl.CarouselItemInfo info = _libraryCarousel.SelectedInfo;

			if(info.Tag == null)
			{
				_libraryDescBox.Visible = false;
				return;
			}

			StageList.CollectionInfo collection = info.Tag as StageList.CollectionInfo;
	
			_libraryDescBox.Visible = true;
			_libraryDescription.Dlg.Play(collection.LocDescription.GetString(), null);

			if(collection.FoundInStages.Count > 1)
				_libraryFoundIn.OverrideString = FOUND_IN_PLURAL_LOC.GetString() + " ";
			else
				_libraryFoundIn.OverrideString = FOUND_IN_LOC.GetString() + " ";

			for(int i = 0; i < collection.FoundInStages.Count; ++i)
			{
				if(i != 0)
					_libraryFoundIn.OverrideString += ", ";
				_libraryFoundIn.OverrideString += StageList.Singleton.GetStageDataByIndex(collection.FoundInStages[i]).EpisodeNumber;
			}
		}

		#region States
		/// <summary>
		/// Clearing ActiveButtons makes LB and RB return early while hidden.
		/// </summary>
		public void StateHidden(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
			case FSM.StateStep.Constructor:
				this.ActiveButtons = 0;
				break;
			}
		}

		/// <summary>
		/// The constructor shows only the dojo, gives the selection list focus from its first item,
		/// and refreshes each achievement's status from the save. The LB and RB labels name the
		/// neighbouring pages, Library and PowerLevelMenu. The destructor releases focus.
		/// </summary>
		protected virtual void StateDojo(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
			case FSM.StateStep.Constructor:
				_dojo.Visible = true;
				_menu.Focus = _dojoSelection;
				_dojoSelection.ResetSelection();

				_powerLevelMenu.Visible = false;
				_livingRoom.Visible = false;
				_library.Visible = false;

				PlayerSave saveGame = PlayerManager.Singleton.LocalHostPlayer?.Save;
				if(saveGame != null)
				{
					foreach(var item in _dojoSelection.Items)
					{
						AchievementSelectionItem aItem = (AchievementSelectionItem)item;
						aItem.UpdateStatus((SaveGame)saveGame);
					}
				}
				
				ButtonDisplay.SetLocID(MenuButtons.MenuActionLB, _libraryTitle.Title);
				ButtonDisplay.SetLocID(MenuButtons.MenuActionRB, _powerLevelTitle.Title);
				break;
			case FSM.StateStep.Destructor:
				_menu.Focus = null;
				break;
			}
		}

		/// <summary>
		/// Every entry starts at episode 1. On each tick, a gamepad direction moves through
		/// UpdateLivingRoomNumber, which skips stages without save data. Touch flags, checked only
		/// when there is no gamepad direction, step by exactly one. They wrap between 1 and the
		/// number of save level records.
		/// </summary>
		protected virtual void StateLivingRoom(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
			case FSM.StateStep.Constructor:
				_dojo.Visible = false;
				_livingRoom.Visible = true;
				_library.Visible = false;
				_powerLevelMenu.Visible = false;

				_livingRoomLvlNumber = 1;

				UpdateLivingRoom();
				ButtonDisplay.SetLocID(MenuButtons.MenuActionLB, _powerLevelTitle.Title);
				ButtonDisplay.SetLocID(MenuButtons.MenuActionRB, _libraryTitle.Title);
				break;
			case FSM.StateStep.Tick:
				if(_menu.Controller != null)
				{
					SaveGame saveData = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
					int numLevels = saveData.LevelsInfo.Count;

					Vector2 dir = _menu.Controller.GetDirection(_menu.Controller.MenuMove, true, false);
					if(dir.X != 0)
					{
						UpdateLivingRoomNumber(dir.X > 0);
						UpdateLivingRoom();
					}
					else if(touchMenuRightJustPressed) // mouse
					{
						touchMenuRightJustPressed = false;
						_livingRoomLvlNumber++;
						if(_livingRoomLvlNumber > numLevels)
						{
							_livingRoomLvlNumber = 1;
						}
						UpdateLivingRoom();
					}
					else if(touchMenuLeftJustPressed) // mouse
					{
						touchMenuLeftJustPressed = false;
						_livingRoomLvlNumber--;
						if(_livingRoomLvlNumber < 1)
						{
							_livingRoomLvlNumber = numLevels;
						}
						UpdateLivingRoom();
					}				
				}
				break;
			}
		}

		/// <summary>
		/// Focuses the carousel at index 0 on entry and refreshes the description whenever the
		/// carousel reports a changed selection.
		/// </summary>
		protected virtual void StateLibrary(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
			case FSM.StateStep.Constructor:
				_dojo.Visible = false;
				_livingRoom.Visible = false;
				_library.Visible = true;
				_powerLevelMenu.Visible = false;

				_menu.Focus = _libraryCarousel;
				_libraryCarousel.SelectedIndex = 0;

				ButtonDisplay.SetLocID(MenuButtons.MenuActionLB, _livingRoomTitle.Title);
				ButtonDisplay.SetLocID(MenuButtons.MenuActionRB, _dojoTitle.Title);

				UpdateLibraySelection();
				break;
			case FSM.StateStep.Tick:
				if(_libraryCarousel.SelectionChanged)
				{
					UpdateLibraySelection();
				}
				break;
			}
		}

		/// <summary>
		/// The constructor resets paging and counts unlocked heroes. Render draws five table rows
		/// from y = 133, 14 pixels apart: level, score cost at +112 and unlock text at +226. Page 1
		/// covers indices 5 to 9, shown as levels 6 to 10. The hero strip is n*24 + (n-1)*2 wide,
		/// so 4 heroes are 102 pixels wide, centred horizontally at y = 79. The destructor hides
		/// the group.
		/// </summary>
		public void StatePowerLevel(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
			case FSM.StateStep.Constructor:
				{
					_dojo.Visible = false;
					_livingRoom.Visible = false;
					_library.Visible = false;
					_powerLevelMenu.Visible = true;

					// No control takes focus because paging goes through PressedUp and
					// PressedDown.
					_menu.Focus = null;
					_powerLevelPage = 0;
					_powerLevelArrowUp.Visible = false;
					_powerLevelArrowDown.Visible = true;

					ButtonDisplay.SetLocID(MenuButtons.MenuActionLB, _dojoTitle.Title);
					ButtonDisplay.SetLocID(MenuButtons.MenuActionRB, _livingRoomTitle.Title);

					_powerLevelCharacterCount = 0;

					PlayerInfo player = PlayerManager.Singleton.LocalHostPlayer;
					if(player?.Save != null)
					{
						SaveGame saveData = player.Save as SaveGame;

						for(int i = 0; i < saveData.Heroes.Count; ++i)
						{
							HeroInfo hero = saveData.Heroes[i];
							if(hero.Lockstate != LockState.Locked)
							{
								++_powerLevelCharacterCount;
							}
						}
					}
				}
				break;
			case FSM.StateStep.Render:
				{
					Renderer renderer = Renderer.Singleton;
					PowerLevelList powerLevelList = PowerLevelList.Singleton;

					Vector2 pos = new Vector2(26, 133);

					for(int i = 0; i < POWERLEVEL_ITEM_PER_PAGE; ++i)
					{
						int index = i + _powerLevelPage * POWERLEVEL_ITEM_PER_PAGE;
						int level = index + 1;

						if(index < powerLevelList.Items.Count)
						{
							renderer.DrawText(POWERLEVEL_TEXT_FONT.GetFontIndex(), pos, level.ToString(), Color.White, Color.Black);

							renderer.DrawText(POWERLEVEL_TEXT_FONT.GetFontIndex(), pos + new Vector2(112, 0), powerLevelList.Items[index].ScoreCost.ToString(), Color.White, Color.Black);

							renderer.DrawText(POWERLEVEL_TEXT_FONT.GetFontIndex(), pos + new Vector2(226, 0), powerLevelList.Items[index].Unlocks.GetString(), Color.White, Color.Black);
						}

						pos.Y += 14;
					}

					PlayerInfo player = PlayerManager.Singleton.LocalHostPlayer;
					if(player?.Save != null)
					{
						SaveGame saveData = player.Save as SaveGame;

						float charWidth = 24;
						float charSpacing = 2;

						// Uses the count from the constructor, so the width matches the heroes
						// that Render skips as locked.
						float width = _powerLevelCharacterCount * charWidth + (_powerLevelCharacterCount - 1) * charSpacing;

						pos = new Vector2(EngineSettings.Singleton.GameResolution.X * 0.5f - width * 0.5f, 79);

						for(int i = 0; i < saveData.Heroes.Count; ++i)
						{
							HeroInfo hero = saveData.Heroes[i];
							if(hero.Lockstate != LockState.Locked)
							{
								AnimatedObject2d animObj = (_powerLevelCharacterAnimators[i]);
								animObj.SetPosition(pos);
								animObj.Render();

								_powerLevelAnimator.SetPosition(pos);
								// Draws the numbers animation with the hero's PowerLevel as the
								// value at the same spot as the hero portrait.
								_powerLevelAnimator.Render(0, _powerLevelsNumbersAnim.GetAnimID(), hero.PowerLevel);

								pos.X += charWidth + charSpacing;
							}
						}
					}
				}
				break;
			case FSM.StateStep.Destructor:
				_powerLevelMenu.Visible = false;
				break;
			}
		}

		#endregion
	}
}
