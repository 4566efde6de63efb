/*
 * Displays an online leaderboard ten rows at a time. The shoulder buttons switch boards, the Y
 * action cycles the score filter, and up and down scroll through ranks, asking for the previous or
 * next page at either end. A state machine drives it. StateInit logs in to the network.
 * StateTurnPage asks LeaderboardManagerBase.Singleton to refresh or page a board and waits for the
 * result or a timeout. StateIdle rebuilds the visible rows. All navigation is gated on
 * _isInputActive, which Idle sets on entry and clears on exit, so every other state ignores input.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Engine = CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Leaderboards;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using static CalteRia.System.Popup;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using System;
using static CalteRia.System.Leaderboards.LeaderboardManagerBase;


namespace Paris.Game.Menu
{
  /// <summary>
  /// Abstract base. Subclasses supply the members in the ABSTRACTS region, and the layout loaded by
  /// the constructor has to provide every control Init looks up by name.
  /// </summary>
  public abstract class LeaderboardMenu : MenuBase
  {
    /// <summary>
    /// Seconds StateTurnPage waits for a refresh or page fetch before moving to Idle with whatever
    /// data the board holds.
    /// </summary>
    protected const float TURN_PAGE_TIMEOUT = 10.0f;
    /// <summary>
    /// Horizontal offsets from a row's position where LeaderboardSelectionItem.Render draws the
    /// name column and the data column.
    /// </summary>
    static readonly float LEADERBOARD_DATA_ENTRY_ONLINEID_OFFSET_X = 110.0f;
    static readonly float LEADERBOARD_DATA_ENTRY_DATA_OFFSET_X = 350.0f;
    /// <summary>
    /// Fixed order of the prompt bar: Accept first, then Back.
    /// </summary>
    static readonly MenuButtons[] LEADERBOARD_MENU_BUTTONS_ORDER = new MenuButtons[]{MenuButtons.Accept, MenuButtons.Back};

    private PlayerInfo _playerInfo = null;
    /// <summary>
    /// Index into Leaderboards of the board whose data is on screen. StateInit sets it to -1 until
    /// the first TurnPage destructor copies _nextLeaderboard into it.
    /// </summary>
    protected int _currentLeaderboard = 0;
    /// <summary>
    /// Board the shoulder buttons have moved to. It differs from _currentLeaderboard only between a
    /// switch and the end of the TurnPage that loads it.
    /// </summary>
    protected int _nextLeaderboard = 0;
    protected bool _isInputActive = false;
    /// <summary>
    /// Index of the first fetched score in the ten-row window. Idle builds rows from this index
    /// onward.
    /// </summary>
    protected int _selectionIndexOffset = 0;
    /// <summary>
    /// Row to select after a MyScore rebuild, taken from the user's position in the fetched scores.
    /// </summary>
    protected int _nextSelection = 0;
    protected SelectionMenuControl _selectionControl = null;
    protected MenuTextControl _leaderboardName = null;
    protected ButtonControl _leaderboardSelectionButtonLeft = null;
    protected ButtonControl _leaderboardSelectionButtonRight = null;
    protected MenuTextControl _dataHeader = null;
    protected ColoredBoxControl _selectionBox = null;
    protected MenuTextControl _pleaseWaitMessage = null;
    /// <summary>
    /// Set by MenuActionY so the next TurnPage does a full Refresh and re-applies the user
    /// selection.
    /// </summary>
    protected bool _bChangedFilter = false;
    /// <summary>
    /// Base rank asked for by the last up or down paging. StateTurnPage compares it with
    /// FetchedBaseRank to choose between the previous and the next page.
    /// </summary>
    protected int _requestedBaseRank = 0;
    /// <summary>
    /// True while a previous-page fetch is pending, so the TurnPage destructor reselects the row
    /// next to the old top rank.
    /// </summary>
    protected bool _bMovedUp = false;
    protected int _iPreviousRankSelection = 0;
    /// <summary>
    /// Seconds spent in WaitForPopupTimer; the popup closes at 2.
    /// </summary>
    protected float _popupTick = 0.0f;
    protected GroupControl _popupGroup = null;
    protected MenuTextControl _popupMessage = null;
    /// <summary>
    /// Seconds spent in the current TurnPage, compared with TURN_PAGE_TIMEOUT.
    /// </summary>
    protected float _turnPageTimer = 0.0f;

    protected TouchButtonControl _backButtonTouch = null;

    //get the current save
    public SaveGame CurrentSave
    { get { return _playerInfo == null ? null : (SaveGame)_playerInfo.Save; } }

    //Gives the number of score on the current page of the displayed leaderboard
    protected virtual int CurrentLBScoreCount {
      get
      {
        // Counts the fetched scores for the current filter on the current board. The if guards
        // repeat the asserts' checks, so an out-of-range board or filter index returns 0 instead
        // of indexing.
        LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
        Assert.Throw(_currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count, $"Invalid current leaderboard: index={_currentLeaderboard} count={leaderboardManager.Leaderboards.Count}");
        if (_currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count)
        {
          LeaderboardBase currentLB = leaderboardManager.Leaderboards[_currentLeaderboard];
          // The FilterType value is used directly as an index into HighScores, so the enum's
          // numeric values line up with the list positions.
          int filterIndex = (int)leaderboardManager.CurrentFilter;
          Assert.Throw(filterIndex >= 0 && filterIndex < currentLB.HighScores.Count, $"Invalid filter: index={filterIndex} count={currentLB.HighScores}");
          if (filterIndex >= 0 && filterIndex < currentLB.HighScores.Count)
            return currentLB.HighScores[filterIndex].Count;
        }
        return 0;
      }
    }

    //Tells if the current page displayed has a next page available
    protected virtual bool CurrentLBHasNextPage {
      get
      {
        LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
        Assert.Throw(_currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count, $"Invalid current leaderboard: index={_currentLeaderboard} count={leaderboardManager.Leaderboards.Count}");
        // Short-circuit evaluation keeps the indexer from running on an out-of-range index, and
        // false is returned instead.
        return _currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count && leaderboardManager.Leaderboards[_currentLeaderboard].HasNextPage;
      }
    }

    //Tells if the current page displayed has a previous page available
    protected virtual bool CurrentLBHasPreviousPage {
      get 
      {
        LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
        Assert.Throw(_currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count, $"Invalid current leaderboard: index={_currentLeaderboard} count={leaderboardManager.Leaderboards.Count}");
        // Same guard as the next-page check, wrapped in an immediately invoked lambda; it returns
        // false when the index is out of range.
        return new Func<bool>(() => { return ((_currentLeaderboard >= 0 && _currentLeaderboard < leaderboardManager.Leaderboards.Count) ? leaderboardManager.Leaderboards[_currentLeaderboard].HasPreviousPage : false); })();
      }
    }

    /// <summary>
    /// Prompt bar origins for touch and for other controllers. Init fills both, and
    /// UpdateButtonDisplay picks one every frame.
    /// </summary>
    private Vector2 _buttonDisplayTouchOrigin = Vector2.One;
    private Vector2 _buttonDisplayDefaultOrigin = Vector2.One;

    /// <summary>
    /// Loads the layout whose named controls Init resolves.
    /// </summary>
    public LeaderboardMenu() : base(0, "Menu\\Project\\LeaderboardMenu") { }


    public override void Init()
    {
      base.Init();

      _isInputActive = false;
      _bChangedFilter = false;
      _bMovedUp = false;

      _currentLeaderboard = 0;
      _nextLeaderboard = _currentLeaderboard;
      _selectionControl = (SelectionMenuControl)_menu.GetMenuObjectByName("SelectionControl");
      _leaderboardName = (MenuTextControl)_menu.GetMenuObjectByName("LeaderboardName");
      _leaderboardSelectionButtonLeft = (ButtonControl)_menu.GetMenuObjectByName("ButtonLeft");
      _leaderboardSelectionButtonRight = (ButtonControl)_menu.GetMenuObjectByName("ButtonRight");
      _dataHeader = (MenuTextControl)_menu.GetMenuObjectByName("DataHeader");
      _selectionBox = (ColoredBoxControl)_menu.GetMenuObjectByName("SelectionBox");
      // Stays hidden until UpdateSelectionBox finds rows to highlight.
      _selectionBox.Visible = false;
      _pleaseWaitMessage = (MenuTextControl)_menu.GetMenuObjectByName("PleaseWaitMessage");

      _popupGroup = (GroupControl)_menu.GetMenuObjectByName("PopupGroup");
      _popupMessage = (MenuTextControl)_menu.GetMenuObjectByName("PopupText");
      _popupGroup.Visible = false;
      _backButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("BackButton");
      // The touch back button goes through the same Cancel path as the controller's back button.
      _backButtonTouch.PressCallback += BackButtonCallback;
      NinePatchControl buttonDisplayBackground = (NinePatchControl)_menu.GetMenuObjectByName("ButtonDisplayBackground");
      ButtonDisplay.Background = buttonDisplayBackground;
      ButtonDisplay.BackgroundPositionOffset = new Point(0, 2);
      ButtonDisplay.BackgroundSizeOffset = new Point(0, -1);
      ButtonDisplay.TextColor = GameColors.TextDeselected;
      ButtonDisplay.OverrideMenuButtonOrder = LEADERBOARD_MENU_BUTTONS_ORDER;

      //Mention the filter button
      ButtonDisplay.TextCase = Engine.Menu.TextCase.Uppercase;
      // Labels the Y button as the filter action. The three secondary labels below are indexes 0,
      // 1 and 2, which UpdateFilter highlights.
      ButtonDisplay.SetLocID(MenuButtons.MenuActionY, new LocID("mnuFilter"));
      ButtonDisplay.DropShadowColor = Color.Black;
      ButtonDisplay.Font = new FontID("NutshellNewsOutline");
      ButtonDisplay.SetSecondaryLocIDs(MenuButtons.MenuActionY, new LocID[] {
        new LocID("mnuFilterMyScore"),
        new LocID("mnuFilterFriends"),
        new LocID("mnuFilterGlobal"),
        });
      ButtonDisplay.ForceTouchDisplay = true;
      // Places the prompt bar 9 pixels in from the bottom-right corner of the game resolution; for
      // example, 480x270 gives (471, 261).
      _buttonDisplayDefaultOrigin = EngineSettings.Singleton.GameResolution + new Vector2(-9f, -9f);
      _buttonDisplayTouchOrigin = new Vector2(430f, 251f);
      // Applies the layout for the current controller type straight away, before the first Tick.
      UpdateButtonDisplay();
    }
    public override void Reset()
    {
      base.Reset();

      // Each time the menu is shown, Accept and the filter action are made active and the state
      // machine restarts at Init, which logs in and fetches.
      ActiveButtons = MenuButtons.Accept | MenuButtons.MenuActionY;
      _turnPageTimer = 0.0f;

      _fsm.SetState((byte)States.Init);
      ButtonDisplay.RefreshLayout();
    }

    public override void Tick(float deltaTime)
    {
      base.Tick(deltaTime);
      // Polled every frame, so switching to touch shows the back button and re-lays the prompt bar
      // without reopening the menu.
      var showTouchUI = Controller.GetControllerType() == ParisInputType.Touch;

      _backButtonTouch.Visible = showTouchUI;
      UpdateButtonDisplay();
    }

    protected override void AddStates()
    {
      base.AddStates();

      // Registered in the same order as the States enum is declared; the enum values are cast to
      // byte for SetState and ChangeState.
      _fsm.AddState(StateIdle);
      _fsm.AddState(StateInit);
      _fsm.AddState(StateTurnPage);
      _fsm.AddState(StateWaiting);
      _fsm.AddState(StateWaitForPopupTimer);
      _fsm.AddState(StateWaitForPopupConfirmation);
      _fsm.AddState(StateLaunching);
    }

    public override void Uninit()
    {
      base.Uninit();
    }

    protected virtual void ClearSelection()
    {
      _selectionControl.Clear();
    }

    protected void AddSelection(LeaderboardSelectionItem item)
    {
      _selectionControl.Add(item);
    }


    public override bool Accept(bool mouseClick)
    {
      // Uses a non-short-circuit OR. It returns false when input is inactive or the accept came
      // from a mouse click; otherwise it reports the press handled without taking any action.
      if (!_isInputActive | mouseClick)
        return false;
      else
        return true;
    }

    public override bool Cancel()
    {
      // Plays the denied sound and reports the cancel handled; nothing else happens in this
      // method.
      AudioManager.Singleton.PlaySound(MenuSounds.Denied);
      return true;
    }


    public override void MenuActionY()
    {
      if (_isInputActive)
      {
        AudioManager.Singleton.PlaySound(MenuSounds.Select);

        LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
        FilterType iNextFilter = leaderboardManager.CurrentFilter;
        // Steps to the next FilterType by its integer value. UpdateFilter then moves the label
        // highlight, and TurnPage does a full refresh because _bChangedFilter is set.
        iNextFilter = (FilterType)((int)iNextFilter + 1);
        leaderboardManager.CurrentFilter = iNextFilter;
        _bChangedFilter = true;
        UpdateFilter();
        _fsm.ChangeState((byte)States.TurnPage);
      }
    }

    protected virtual void BackButtonCallback(TouchButtonControl control)
    {
      Cancel();
    }

    public override void MenuActionLB()
    {
      if (!_isInputActive)
        return;

      // Walks backward through the boards, wrapping to the last one and skipping boards
      // IsLeaderboardValid rejects. It stops at the first valid board or on returning to the
      // current one, so when no other board is valid nothing changes. Example: with three boards,
      // current 0 and board 2 invalid, it visits 2, skips it, and stops at 1.
      do
      {
        if (--_nextLeaderboard < 0)
          _nextLeaderboard = LeaderboardManagerBase.Singleton.Leaderboards.Count - 1;
      }
      while (!IsLeaderboardValid(LeaderboardManagerBase.Singleton.Leaderboards[_nextLeaderboard]) && _nextLeaderboard != _currentLeaderboard);
      // Only a real change plays the sound and turns the page. TurnPage then refreshes because the
      // two indexes differ.
      if (_currentLeaderboard != _nextLeaderboard)
      {
        AudioManager.Singleton.PlaySound(MenuSounds.Select);
        _fsm.ChangeState((byte)States.TurnPage);
      }
    }


    public override void MenuActionRB()
    {
      if (!_isInputActive)
        return;

      // Forward version of MenuActionLB. It wraps past the last board to 0 and uses the same
      // skipping and stopping rules.
      do
      {
        if (++_nextLeaderboard >= LeaderboardManagerBase.Singleton.Leaderboards.Count)
          _nextLeaderboard = 0;
      }
      while (!IsLeaderboardValid(LeaderboardManagerBase.Singleton.Leaderboards[_nextLeaderboard]) && _nextLeaderboard != _currentLeaderboard);
      if (_currentLeaderboard != _nextLeaderboard)
      {
        AudioManager.Singleton.PlaySound(MenuSounds.Select);
        _fsm.ChangeState((byte)States.TurnPage);
      }
    }

    public override void PressedDown()
    {
      base.PressedDown();
      if (_isInputActive)
        MoveDownInRanks();
    }

    private void MoveDownInRanks()
    {
      LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
      int iFilterIndex = (int)leaderboardManager.CurrentFilter;
      // At the last fetched row it asks for the next page, ten ranks past the current
      // FetchedBaseRank, which matches the ten-row window.
      if (_selectionControl.Selection + 1 >= CurrentLBScoreCount)
      {
        if (CurrentLBHasNextPage)
        {
          //Ask for next page
          _requestedBaseRank = (leaderboardManager.Leaderboards[_currentLeaderboard].FetchedBaseRank + 10);
          _fsm.ChangeState((byte)States.TurnPage);
        }
      }
      else
      {
        _selectionControl.PressedDown();
        // Keeps the selection inside the ten-row window. Moving to index 12 with offset 2 gives 12
        // - 2 = 10, so the offset becomes 3 and rows 3 to 12 are visible.
        if (_selectionControl.Selection - _selectionIndexOffset >= 10)
          _selectionIndexOffset = _selectionControl.Selection - 9;
      }

      // Runs after either branch, so the highlight follows the new selection or the reset done by
      // TurnPage.
      UpdateSelectionBox();
    }

    public override void PressedUp()
    {
      base.PressedUp();
      if (_isInputActive)
        MoveUpInRanks();
    }

    private void MoveUpInRanks()
    {
      LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
      // At the first row it asks for the previous page, ten ranks below FetchedBaseRank.
      // StateTurnPage sees the lower rank and calls GetPreviousPage.
      if (_selectionControl.Selection <= 0)
      {
        if (CurrentLBHasPreviousPage)
        {
          //Ask for previous page
          _requestedBaseRank = (leaderboardManager.Leaderboards[_currentLeaderboard].FetchedBaseRank - 10);
          _fsm.ChangeState((byte)States.TurnPage);
        }
      }
      else
      {
        _selectionControl.PressedUp();
        // Scrolls the window up so its top row is the new selection.
        if (_selectionIndexOffset > _selectionControl.Selection)
          _selectionIndexOffset = _selectionControl.Selection;
      }

      UpdateSelectionBox();
    }

    protected void UpdateSelectionBox()
    {
      // The box's y is its layout y plus the selection times the row spacing. For example,
      // selection 3 with a spacing of 16 places it 48 below its initial position.
      _selectionBox.Position = _selectionBox.Position.WithY(_selectionBox.InitialPosition.Y + (_selectionControl.Selection * _selectionControl.Offset.Y));
      // Hidden whenever no rows are built, such as while a page is being fetched.
      _selectionBox.Visible = _selectionControl.Items.Count > 0;
    }

    protected void UpdateFilter()
    {
      FilterType iCurrentFilter = LeaderboardManagerBase.Singleton.CurrentFilter;
      // Overall and MyScore move the highlight to secondary labels 2 and 0 of the list set in
      // Init. Any other filter leaves the highlight unchanged.
      switch (iCurrentFilter)
      {
        case FilterType.Overall:
          ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionY, 2, GameColors.TextSelected);
          break;
        case FilterType.MyScore:
          ButtonDisplay.SetSecondaryLocIDIndex(MenuButtons.MenuActionY, 0, GameColors.TextSelected);
          break;
      }
      ButtonDisplay.RefreshLayout();
    }

    protected void SelectUserSelection()
    {
      LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
      LeaderboardBase currentLB = leaderboardManager.Leaderboards[_currentLeaderboard];
      int iFilterIndex = (int)leaderboardManager.CurrentFilter;
      // Only MyScore jumps to the user. It resets the selection and window to the top and records
      // the user's position in _nextSelection; a negative position keeps it at 0.
      if (leaderboardManager.CurrentFilter == FilterType.MyScore)
      {
        _selectionControl.Selection = 0;
        _selectionIndexOffset = 0;
        _nextSelection = 0;
        if (currentLB.UserPositions[iFilterIndex] >= 0)
          _nextSelection = currentLB.UserPositions[iFilterIndex];

        UpdateSelectionBox();
      }
    }

    protected void StartPopup(string message)
    {
      // The popup reuses the menu's prompt bar origin and background, with the same offsets Init
      // applies.
      ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
      ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, 2), new Point(0, -1));
      // ConfirmedPopup runs when the OK button closes the popup.
      ContextManager.Singleton.Popup.Show(PopupPriority.Regular, message, PopupType.Ok, _menu.Controller, ConfirmedPopup);
      AudioManager.Singleton.PlaySound(MenuSounds.Select);

      // That state clears focus and active buttons, so the menu takes no input while the popup is
      // up.
      _fsm.ChangeState((byte)States.WaitForPopupConfirmation);
    }

    void ConfirmedPopup(MenuButtons button)
    {
      // If the last login failed and the network is still not ready, input is re-enabled and
      // Cancel runs. Otherwise the menu returns to Idle to show whatever data was fetched.
      if (NetworkManagerBase.Singleton.FailedLastLogging && !NetworkManagerBase.Singleton.Ready)
      {
        _isInputActive = true;
        Cancel();
      }
      else
      {
        _fsm.ChangeState((byte)States.Idle);
      }

    }

    // Uses all width when using touch screen
    void UpdateButtonDisplay()
    {
      var showTouchUI = Controller.GetControllerType() == ParisInputType.Touch;

      ButtonDisplay.UseAllWidth = showTouchUI;
      ButtonDisplay.HideCancel = showTouchUI;
      // On touch, the bar spans the full width and hides Cancel, because the separate touch back
      // button covers that action.
      ButtonDisplay.Origin = showTouchUI ? _buttonDisplayTouchOrigin : _buttonDisplayDefaultOrigin;

      ButtonDisplay.RefreshLayout();
    }

    #region FSM STATES

    public virtual void StateInit(FSM.StateStep i_stateStep, float i_fDeltaTime)
    {
      switch (i_stateStep)
      {
        case FSM.StateStep.Constructor:
          // -1 marks that no board is shown yet. Idle skips building rows, and the first TurnPage
          // always takes the refresh branch because the current index differs from the one
          // SelectInitialLeaderboard leaves in _nextLeaderboard.
          _currentLeaderboard = -1;
          SelectInitialLeaderboard();
          // Every entry into the menu starts on the Overall filter.
          LeaderboardManagerBase.Singleton.CurrentFilter = FilterType.Overall;
          UpdateFilter();
          // Keeps the first player, or null when no player exists; CurrentSave reads from it.
          _playerInfo = PlayerManager.Singleton.Players.Count <= 0 ? null : PlayerManager.Singleton.Players[0];
          if (!NetworkManagerBase.Singleton.Ready)
          {
            NetworkManagerBase.Singleton.LogIn(false);
          }

          break;
        case FSM.StateStep.Tick:
          // Polled every tick. Once the network is ready the page is fetched. If the login has
          // failed, the failure popup starts, and its state change ends this polling.
          if (NetworkManagerBase.Singleton.Ready)
          {
            _fsm.ChangeState((byte)States.TurnPage);
          }
          else
          {
            if (!NetworkManagerBase.Singleton.IsLoggedIn && NetworkManagerBase.Singleton.FailedLastLogging)
            {
              // The localized failure text is filled with the login result string.
              StartPopup(string.Format(new LocID("mnuOnlineFailLogIn").GetString(), NetworkManagerBase.Singleton.LastLogInResultString));
            }
          }
          break;
      }
    }

    public virtual void StateIdle(FSM.StateStep i_stateStep, float i_fDeltaTime)
    {
      switch (i_stateStep)
      {
        case FSM.StateStep.Constructor:
          // Entering Idle re-enables input and rebuilds up to ten rows from the current window.
          // The destructor undoes this and shows the wait message.
          ActiveButtons = MenuButtons.Accept | MenuButtons.MenuActionY;
          _isInputActive = true;
          _selectionControl.Visible = true;
          _pleaseWaitMessage.Visible = false;
          _selectionControl.IsMenuFocus = true;
          if (_currentLeaderboard >= 0)
          {
            LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
            LeaderboardBase currentLB = leaderboardManager.Leaderboards[_currentLeaderboard];
            ClearSelection();
            int iFilterIndex = (int)leaderboardManager.CurrentFilter;
            // Stops at whichever comes first, the end of the fetched list or ten rows; with 25
            // scores and offset 20, rows 20 to 24 are built.
            int iCount = Math.Min(currentLB.HighScores[iFilterIndex].Count, _selectionIndexOffset + 10);

            for (int i = _selectionIndexOffset; i < iCount; i++)
            {
              // A negative rank is replaced by the row's position, FetchedBaseRank + i + 1. With
              // base 30 and i equal to 0, the row reads 31.
              int iRank = (currentLB.HighScores[iFilterIndex][i].rank >= 0) ? currentLB.HighScores[iFilterIndex][i].rank : currentLB.FetchedBaseRank + i + 1;
              string pilotName = currentLB.HighScores[iFilterIndex][i].name;
              CreateSelectionFromInfo(iRank, pilotName, currentLB.HighScores[iFilterIndex][i].value);
            }

            // The user's position is applied after ResetSelection, so it is not overwritten by the
            // reset.
            _selectionControl.ResetSelection();
            if (LeaderboardManagerBase.Singleton.CurrentFilter == FilterType.MyScore)
            {
              SelectUserSelection();
              _selectionControl.Selection = _nextSelection;
            }

            UpdateSelectionBox();
          }
          break;
        case FSM.StateStep.Destructor:
          _selectionControl.IsMenuFocus = false;
          _selectionControl.Visible = false;
          _pleaseWaitMessage.Visible = true;
          _isInputActive = false;
          break;
      }
    }

    public virtual void StateTurnPage(FSM.StateStep i_stateStep, float i_fDeltaTime)
    {
      LeaderboardManagerBase leaderboardManager = LeaderboardManagerBase.Singleton;
      switch (i_stateStep)
      {
        case FSM.StateStep.Constructor:
          _turnPageTimer = 0;
          ClearSelection();
          LeaderboardBase nextLb = leaderboardManager.Leaderboards[_nextLeaderboard];
          _leaderboardName.OverrideString = nextLb.Name;
          int iFilterIndex = (int)leaderboardManager.CurrentFilter;
          _bMovedUp = false;
          // A changed filter or board needs a full Refresh. Otherwise this is paging on the same
          // board, and the direction comes from comparing the requested rank with the current
          // base.
          if (_bChangedFilter || _currentLeaderboard != _nextLeaderboard)
          {
            leaderboardManager.Refresh(_nextLeaderboard);
          }
          else
          {
            if (_requestedBaseRank < leaderboardManager.Leaderboards[_nextLeaderboard].FetchedBaseRank)
            {
              _bMovedUp = true;
              // Remembers the rank of the selected row before the data is replaced, so the
              // destructor can find the matching row on the new page.
              _iPreviousRankSelection = leaderboardManager.Leaderboards[_nextLeaderboard].HighScores[iFilterIndex][_selectionControl.Selection].rank;
              leaderboardManager.Leaderboards[_nextLeaderboard].GetPreviousPage();
            }
            else
            {
              leaderboardManager.Leaderboards[_nextLeaderboard].GetNextPage();
            }
          }
          // The selection and window reset to the top while data is in flight.
          _selectionControl.Selection = 0;
          _selectionIndexOffset = 0;
          UpdateSelectionBox();

          break;
        case FSM.StateStep.Tick:
          _turnPageTimer += i_fDeltaTime;
          //check if result exist
          if ((leaderboardManager.Leaderboards[_nextLeaderboard].NeedsRefresh || leaderboardManager.Leaderboards[_nextLeaderboard].Refreshing) && _turnPageTimer < TURN_PAGE_TIMEOUT)
            return;//wait until results are here
          else
            _fsm.ChangeState((byte)States.Idle);
          break;
        case FSM.StateStep.Destructor:
          if (_bMovedUp)
          {
            iFilterIndex = (int)leaderboardManager.CurrentFilter;
            //search for the current rank
            int i = 0;
            // Scans from the end for the last row whose rank is not above the remembered rank. For
            // example, with ranks 11 to 20 loaded and 21 remembered, index 9 (rank 20) is chosen.
            // A negative remembered rank selects the last row.
            if (_iPreviousRankSelection >= 0)
            {
              i = leaderboardManager.Leaderboards[_nextLeaderboard].HighScores[iFilterIndex].Count - 1;
              for (; i >= 0 && leaderboardManager.Leaderboards[_nextLeaderboard].HighScores[iFilterIndex][i].rank > _iPreviousRankSelection; i--)
              {
              }
            }
            else
              i = leaderboardManager.Leaderboards[_nextLeaderboard].HighScores[iFilterIndex].Count - 1;

            _selectionControl.Selection = i;
            // Places the selection on the bottom visible row: index 9 gives offset 0, and index 14
            // gives offset 5.
            _selectionIndexOffset = Math.Max(0, _selectionControl.Selection - 9);
            _bMovedUp = false;
          }

          // The board switch is committed only once the fetch ends. Until then,
          // _currentLeaderboard still names the board that was displayed.
          if (_bChangedFilter || _currentLeaderboard != _nextLeaderboard)
          {
            _currentLeaderboard = _nextLeaderboard;
            SelectUserSelection();

            _bChangedFilter = false;
          }

          break;
      }
    }

    public void StateWaitForPopupTimer(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Shows the popup group for two seconds, then returns to Idle, which hides it in the
          // destructor.
          _popupTick = 0f;
          _popupGroup.Visible = true;
          break;
        case FSM.StateStep.Tick:
          _popupTick += deltaTime;
          if (_popupTick >= 2f)
            _fsm.ChangeState((byte)States.Idle);
          break;
        case FSM.StateStep.Destructor:
          _popupGroup.Visible = false;
          break;
      }
    }

    public void StateWaitForPopupConfirmation(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          // Clearing focus and all active buttons blocks menu input. The prompt bar is refreshed
          // on both entry and exit to reflect the current buttons.
          _menu.Focus = null;
          ActiveButtons = 0;
          ButtonDisplay.RefreshLayout();
          break;
        case FSM.StateStep.Destructor:
          ButtonDisplay.RefreshLayout();
          break;
      }
    }

    /// <summary>
    /// Does nothing in any step; virtual, so a subclass can give it behavior.
    /// </summary>
    public virtual void StateWaiting(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          break;
        case FSM.StateStep.Tick:
          break;
        case FSM.StateStep.Destructor:
          break;
      }
    }

    public void StateLaunching(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          break;
        case FSM.StateStep.Tick:
          break;
        case FSM.StateStep.Destructor:
          break;
      }
    }
    #endregion

    #region SELECTION ITEMS
    /// <summary>
    /// Row that shows the rank as the base item's text and draws the name and data columns at fixed
    /// x offsets.
    /// </summary>
    protected class LeaderboardSelectionItem : TextSelectionItem
    {
      public int Rank
      { get; private set; }
      public string OnlineID
      { get; private set; }
      public string Data
      { get; private set; }

      private float _offsetXOnlineID;
      private float _offsetXTime;

      public LeaderboardSelectionItem(int rank, string onlineID, string data) : base(rank.ToString(), new FontID(), GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false)
      {
        OnlineID = onlineID;
        Data = data;
        Alignement = Engine.Graphics.Renderer.Alignment.Left;

        _offsetXOnlineID = LEADERBOARD_DATA_ENTRY_ONLINEID_OFFSET_X;
        _offsetXTime = LEADERBOARD_DATA_ENTRY_DATA_OFFSET_X;
      }

      public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
      {
        // Selected rows drop their shadow by 2 pixels. The two black draws, 2 pixels lower, give
        // the name and data columns the same shadow before the colored pass is drawn on top.
        ShadowOffset = ShadowOffset.WithY(selected ? 2.0f : 0.0f);
        base.Render(pos, selected, centered, renderPriority);

        Color colorDataEntry = GetCurrentColor(selected);
        //write the online id
        if (selected)
        {
          Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D + new Vector2(_offsetXOnlineID, 2), OnlineID, Color.Black, OutlineSelectedColor, 1.0f, renderPriority);
          Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D + new Vector2(_offsetXTime, 2), Data, Color.Black, OutlineSelectedColor, 1.0f, renderPriority);
        }
        Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D + new Vector2(_offsetXOnlineID, 0), OnlineID, colorDataEntry, OutlineSelectedColor, 1.0f, renderPriority);
        Renderer.Singleton.DrawText(SelectedFont.GetFontIndex(), pos + Position2D + new Vector2(_offsetXTime, 0), Data, colorDataEntry, OutlineSelectedColor, 1.0f, renderPriority);
      }
    }
    #endregion

    #region ABSTRACTS
    /// <summary>
    /// Decides which boards the shoulder-button cycling can land on; rejected boards are skipped.
    /// </summary>
    protected abstract bool IsLeaderboardValid(LeaderboardBase leaderboard);
    /// <summary>
    /// Whatever it leaves in _nextLeaderboard is the board the first TurnPage refreshes and
    /// indexes.
    /// </summary>
    protected abstract void SelectInitialLeaderboard();
    /// <summary>
    /// Called by Idle once per visible row with its rank, name and score.
    /// </summary>
    protected abstract void CreateSelectionFromInfo(int rank, string onlineID, int score);
    protected abstract Leaderboard GetLeaderboard(out string name);
    #endregion

    /// <summary>
    /// Values are cast to byte for the state machine; Count is not registered as a state.
    /// </summary>
    protected enum States
    {
      Idle = 0,
      Init,
      TurnPage,
      Waiting,
      WaitForPopupTimer,
      WaitForPopupConfirmation,
      Launching,
      Count,
    }
  }
}
