/*
 * Adds a difficulty filter to the shared leaderboard menu for the arcade boards. Pressing the X
 * action moves the filter one step, from All through Easy, Normal and Hard and back to All. It
 * then recomputes the board index from the difficulty and player filters through GameInfo and
 * moves the state machine to TurnPage. The X button's secondary labels are registered in Init in
 * enum order. UpdateDifficultyFilter keeps the highlighted label in step whenever the filter
 * changes and whenever the init state is entered.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.System.Leaderboards;
using CalteRia.System.Localisation;
using Paris.Game;
using Paris.Game.System;

namespace Paris.Game.Menu
{
    public class ArcadeLeaderboard : GameLeaderboard
    {        

        FilterSelectionDifficulty _filterSelectionDifficulty;
        /// <summary>
        /// The setter wraps out-of-range values using the enum's ordering: anything above Hard
        /// becomes All and anything below All becomes Hard. So `+= 1` while on Hard lands on All,
        /// which makes the X button a cycle rather than a clamp.
        /// </summary>
        public FilterSelectionDifficulty SelectionDifficultyFilter
        {
            get { return _filterSelectionDifficulty; }
            set
            {
                _filterSelectionDifficulty = value;
                if (_filterSelectionDifficulty > FilterSelectionDifficulty.Hard)
                {
                    _filterSelectionDifficulty = FilterSelectionDifficulty.All;
                }
                else if (_filterSelectionDifficulty < FilterSelectionDifficulty.All)
                {
                    _filterSelectionDifficulty = FilterSelectionDifficulty.Hard;
                }
            }
        }
        public ArcadeLeaderboard()
        {

        }

        public override void Init()
        {
            base.Init();
            ButtonDisplay.SetLocID(MenuButtons.MenuActionX, new LocID("mnuFilterDifficulty"));
            // The label order (All, Easy, Normal, Hard) must match the indices 0 to 3 that
            // UpdateDifficultyFilter passes for each filter value.
            ButtonDisplay.SetSecondaryLocIDs(MenuButtons.MenuActionX,
                new LocID[] { new LocID("mnuFilterAll"), new LocID("mnuEasy"), new LocID("mnuNormal"), new LocID("mnuHard") });
        }

        protected override LeaderboardSelectionItem GenerateSelectionItem(int rank, string onlineID, string scoreData)
        {
            return new LeaderboardSelectionItem(rank, onlineID, scoreData);
            
        }

        protected override void CreateSelectionFromInfo(int rank, string onlineID, int score)
        {
            var arcadeSelection = CreateSelection(rank, onlineID, score);
        }

        /// <summary>
        /// The index depends on both the difficulty and the player filter, so it has to be
        /// recomputed after either of them changes.
        /// </summary>
        protected override int GetLeaderboardFromCurrentFilters()
        {
            return GameInfo.Singleton.GetArcadeLeaderboardIndex(
                SelectionDifficultyFilter, SelectionPlayerFilter);
        }

        public override void MenuActionX()
        {
            // Input is ignored while _isInputActive is false, so the filter can't change in the
            // middle of another transition.
            if (_isInputActive)
            {
                AudioManager.Singleton.PlaySound(MenuSounds.Select);

                // The filter is stepped before the index is computed, so
                // GetLeaderboardFromCurrentFilters sees the new value. The changed flag and the
                // target index are set before the switch to TurnPage, so they are in place when
                // that state starts.
                SelectionDifficultyFilter += 1;

                _bChangedFilter = true;

                _nextLeaderboard = GetLeaderboardFromCurrentFilters();

                UpdateDifficultyFilter();

                _fsm.ChangeState((byte)States.TurnPage);
            }
        }

        private void UpdateDifficultyFilter()
        {
            // Maps each filter value to its label index and highlights it with the selected text
            // colour. RefreshLayout then runs so the button display is rebuilt with the new label.
            switch (SelectionDifficultyFilter)
            {
                case FilterSelectionDifficulty.All:
                    ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionX, 0, GameColors.TextSelected);
                    break;
                case FilterSelectionDifficulty.Easy:
                    ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionX, 1, GameColors.TextSelected);
                    break;
                case FilterSelectionDifficulty.Normal:
                    ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionX, 2, GameColors.TextSelected);
                    break;
                case FilterSelectionDifficulty.Hard:
                    ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionX, 3, GameColors.TextSelected);
                    break;
            }
            ButtonDisplay.RefreshLayout();
        }

        protected override Leaderboard GetLeaderboard(out string name)
        {
            name = "Arcade";
            return null;
        }

        public override void StateInit(global::Paris.System.FSM.FSM.StateStep i_stateStep, float i_fDeltaTime)
        {
            switch (i_stateStep)
            {
                // Syncing the label on entry makes it match a filter value kept from an earlier
                // visit. It also hides the survival background and dimensions header, shows the
                // standard data background, and runs all this before base.StateInit.
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    UpdateDifficultyFilter();

                    _menu.GetMenuObjectByName("DimensionsHeader").Visible = false;
                    _menu.GetMenuObjectByName("DataBackgroundSurvival").Visible = false;
                    _menu.GetMenuObjectByName("DataBackground").Visible = true;
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.PostTick:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Render:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                    break;
            }

            base.StateInit(i_stateStep, i_fDeltaTime);
        }

        public override void StateIdle(global::Paris.System.FSM.FSM.StateStep i_stateStep, float i_fDeltaTime)
        {
            // The base state runs first. The X action is then OR-ed into ActiveButtons, so it adds
            // to the buttons the base enabled instead of replacing them.
            base.StateIdle(i_stateStep, i_fDeltaTime);
            switch (i_stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    // Buttons
                    ActiveButtons |= MenuButtons.MenuActionX;
                    break;
                case global::Paris.System.FSM.FSM.StateStep.PostTick:
                case global::Paris.System.FSM.FSM.StateStep.Render:
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                    break;
            }
        }
    }
}
