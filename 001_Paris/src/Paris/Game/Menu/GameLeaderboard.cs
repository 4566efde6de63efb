/*
 * Leaderboard menu base that shows a single page of scores and lets Accept cycle a player-count
 * filter. Each Accept press wraps the filter forward and asks the subclass for the matching
 * leaderboard. It then updates the Accept button's secondary label and sends the state machine
 * back to Init, which refreshes the leaderboard manager. Cancel switches to ContextOnExit once the
 * base cancel has succeeded. Subclasses supply the row creation and the mapping from filters to
 * leaderboards.
 */
using System;
using CalteRia;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Leaderboards;
using CalteRia.System.Localisation;
using Paris.System.FSM;

namespace Paris.Game.Menu
{
	public abstract class GameLeaderboard : LeaderboardMenu
	{
		public static readonly LocID SCORE_FORMAT = new LocID("mnuFormatScore");

		private FilterSelectionPlayer _filterSelectionPlayer;

		public FilterSelectionPlayer SelectionPlayerFilter
		{
			get => _filterSelectionPlayer;
			// Wraps out-of-range values: above _4PPlus becomes _All and below _All becomes
			// _4PPlus, so incrementing past the last filter returns to the first.
			set
			{
				_filterSelectionPlayer = value; 

				if (_filterSelectionPlayer > FilterSelectionPlayer._4PPlus)
				{
					_filterSelectionPlayer = FilterSelectionPlayer._All;
				}
				else if(_filterSelectionPlayer < FilterSelectionPlayer._All)
				{
					_filterSelectionPlayer = FilterSelectionPlayer._4PPlus;
				}
			}
		}

		protected override bool CurrentLBHasNextPage => false;

		protected override bool CurrentLBHasPreviousPage => false;

		protected virtual string ContextOnExit => global::Paris.Game.Data.GameSettings.Singleton.GameContextMainMenu;

		public override void Init()
		{
			base.Init();

			// Appends Back and Accept to the existing button order. Array.Resize makes a new
			// array, so the result must be assigned back to take effect.
			MenuButtons[] overrideButtons = ButtonDisplay.OverrideMenuButtonOrder;
			int index = overrideButtons.Length;
			Array.Resize(ref overrideButtons, overrideButtons.Length + 2);

			overrideButtons[index++] = MenuButtons.Back;
			overrideButtons[index++] = MenuButtons.Accept;

			ButtonDisplay.OverrideMenuButtonOrder = overrideButtons;

			ButtonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuFilterPlayers"));
			// The order of these labels matches the indices 0 to 3 that UpdatePlayerFilter
			// selects.
			ButtonDisplay.SetSecondaryLocIDs(MenuButtons.Accept, new LocID[]{ new LocID("mnuFilterAll"), new LocID("mnuFilter1Player"), new LocID("mnuFilter2PlayerPlus"), new LocID("mnuFilter4PlayerPlus") });


            // The page arrows are hidden because this menu reports no next or previous page.
            MenuObject buttonLeft = _menu.GetMenuObjectByName("ButtonLeft");
            MenuObject buttonRight = _menu.GetMenuObjectByName("ButtonRight");
            buttonLeft.Visible = false;
            buttonRight.Visible = false;
        }

		public override void Reset()
		{
			base.Reset();

			ActiveButtons |= MenuButtons.Back | MenuButtons.Accept | MenuButtons.MenuActionRB;
			_dataHeader.Text = new LocID("mnuScore");
		}

		/// <summary>
		/// Formats the score with the localised format string and gives the row the same font in
		/// every state. Outlines are black except when the row is disabled. The row is added to the
		/// list before being returned.
		/// </summary>
		protected LeaderboardSelectionItem CreateSelection(int rank, string onlineID, int score)
		{
			string scoreData = string.Format(SCORE_FORMAT.GetString(), score);

			LeaderboardSelectionItem newItem = GenerateSelectionItem(rank, onlineID, scoreData);

			newItem.SelectedFont = new FontID("AverageJoe");
			newItem.UnselectedFont = new FontID("AverageJoe");
			newItem.DisabledFont = new FontID("AverageJoe");
			
			newItem.OutlineSelectedColor = Color.Black;
			newItem.OutlineUnselectedColor = Color.Black;
			newItem.OutlineDisabledColor = Color.Transparent;
			
			AddSelection(newItem);

			return newItem;
		}

		/// <summary>
		/// Acts only while input is active, and always returns false.
		/// </summary>
		public override bool Accept(bool mouseClick)
		{
			if (_isInputActive)
			{
                global::CalteRia.Audio.AudioManager.Singleton.PlaySound(MenuSounds.Select, -1);

				SelectionPlayerFilter++;

				_bChangedFilter = true;
				_nextLeaderboard = GetLeaderboardFromCurrentFilters();
				UpdatePlayerFilter();
				_fsm.ChangeState((byte)States.Init);
			}

			return false;
		}

		public override bool Cancel()
		{
			if (!base.Cancel())
			{
				return false;
			}

			// Reached only when the base cancel succeeded.
			ContextManager.Singleton.SwitchToContext(ContextOnExit, 1.0f, Color.Black, false, true);

			return true;
		}

		public override void MenuActionLB()
		{
		}

		public override void MenuActionRB()
		{
		}

		public override void MenuActionX()
		{
		}

		protected override bool IsLeaderboardValid(LeaderboardBase leaderboard)
		{
			return true;
		}

		protected override void SelectInitialLeaderboard()
		{
			_nextLeaderboard = GetLeaderboardFromCurrentFilters();
		}

		private void UpdatePlayerFilter()
		{ 
			switch(this.SelectionPlayerFilter)
			{
				case FilterSelectionPlayer._All:
					ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.Accept, 0, GameColors.TextSelected);
					break;
				case FilterSelectionPlayer._1P:
					ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.Accept, 1, GameColors.TextSelected);
					break;
				case FilterSelectionPlayer._2PPlus:
					ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.Accept, 2, GameColors.TextSelected);
					break;
				case FilterSelectionPlayer._4PPlus:
					ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.Accept, 3, GameColors.TextSelected);
					break;
			}

			ButtonDisplay.RefreshLayout();
		}

		/// <summary>
		/// On entering Init the leaderboard manager is refreshed; each tick then re-applies the
		/// filter label.
		/// </summary>
		public override void StateInit(FSM.StateStep i_stateStep, float i_fDeltaTime)
		{
			base.StateInit(i_stateStep, i_fDeltaTime);

			switch (i_stateStep)
			{
				case FSM.StateStep.Tick:
					
					UpdatePlayerFilter();
					
					break;
				case FSM.StateStep.Constructor:
					
                    LeaderboardManagerBase cachedManager = LeaderboardManagerBase.Singleton;
                    cachedManager.Refresh(0);

					break;
			}
		}

		public override void StateIdle(FSM.StateStep i_stateStep, float i_fDeltaTime)
		{
			base.StateIdle(i_stateStep, i_fDeltaTime);

			switch (i_stateStep)
			{
				case FSM.StateStep.Tick:
					
					// Accept is re-enabled on every idle tick so the filter can keep cycling.
					ActiveButtons |= MenuButtons.Accept;

					break;
			}
		}

		protected abstract LeaderboardSelectionItem GenerateSelectionItem(int rank, string onlineID, string scoreData);
		protected abstract int GetLeaderboardFromCurrentFilters();
	}
}
