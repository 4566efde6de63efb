/*
 * Shows the side-mission panel for a world map waypoint. SetSideMissionInfo fills the texts from
 * the waypoint, shows only the matching NPC, reads the local save for the collected count and
 * completion flag, and picks a starting state. A state machine then drives the display. Countdown
 * animates the collected count step by step, DelayCelebrate pays the reward and records completion
 * in the save, Celebrate shows a timed completion message, and Complete shows the finished
 * styling. Accept and Cancel advance the states or return the panel to Hidden, and the touch back
 * button goes through Cancel.
 */
using Paris.System.Utilities;
using CalteRia.System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using CalteRia;
using Engine = CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.Game.Data;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;

namespace Paris.Game.Menu
{
    public class SideMissionMenu : MenuBase
    {
        /// <summary>
        /// Seconds between steps of the Countdown count animation, and also the delay before its
        /// first step; with 5 needed and at least 5 collected, the count reaches 5/5 after about
        /// 0.6 seconds.
        /// </summary>
        private static readonly float DELAY_COUNT_ANIM = 0.12f;
        /// <summary>
        /// Seconds the completion message stays up in Celebrate before it moves on to Complete by
        /// itself.
        /// </summary>
        private static readonly float CELEBRATION_TIME = 3f;

        private static readonly SoundID COMPLETE_SOUND = new SoundID("Menus\\SideMissionComplete");
        /// <summary>
        /// Holds one child per NPC; SetSideMissionInfo shows only the child whose Name equals the
        /// waypoint's NPCName, and FindAndPlayVO searches the visible ones.
        /// </summary>
        GroupControl _npcs;
        AnimatedObjectControl _sideMissionBackground;
        AnimatedObjectControl _sideMissionCharacterAnim;
        MenuTitleHeader _sideMissionTitle;
        DialogControl _sideMissionDescription;
        DialogControl _sideMissionRequestedItemsDesc;
        AnimatedObjectControl _sideMissionRequestedStripe;
        MenuTextControl _sideMissionRequestedItemsValue;
        MenuTextControl _sideMissionReward;
        FloatTextControl _sideMissionRewardValue;
        GroupControl _sideMissionInfoGroup;
        AnimatedObjectControl _sideMissionCompletedMessage;
        FloatTextControl _sideMissionCompletedRewardValue;
        AnimatedObjectControl _sideMissionComplete;

        /// <summary>
        /// Each value, cast to byte, is the state ID given to the FSM; AddStates registers the
        /// handlers in this same order.
        /// </summary>
        protected enum SideMissionState
        {
            Hidden,
            Idle,
            Countdown,
            DelayCelebrate,
            Celebrate,
            Complete,
        }

        /// <summary>
        /// Pickups of the waypoint's required type in the local save; assigned only when a local
        /// player with a save exists, otherwise the previous waypoint's value stays.
        /// </summary>
        private int _collectiblesCount;
        /// <summary>
        /// Number of entries in the stage's collectible list for the required type; it keeps its
        /// previous value when the type is not in the list, and while it is 0, Accept in Countdown
        /// never leads to completion.
        /// </summary>
        private int _collectiblesCountNeeded;
        private int _rewardPoints;
        /// <summary>
        /// Count shown while Countdown animates; reset to 0 for each waypoint and raised by one per
        /// step.
        /// </summary>
        private int _currentCollectiblesCountAnim;
        /// <summary>
        /// Shared by Idle's voice-over delay, Countdown's step delay and DelayCelebrate's wait;
        /// each of those constructors rearms it.
        /// </summary>
        private float _localTimer;
        private float _celebrationTimer;

        private string _collectibleName = "";

        private WorldMapSideMissionWaypoint _currentWaypoint;

        public bool Hidden { get { return _fsm.IsInState((byte)SideMissionState.Hidden); } }

        private TouchButtonControl _backButton;

        public SideMissionMenu()
            : base(MenuButtons.None, "Menu\\Project\\SideMission")
        {

        }

        public override void Init()
        {
            base.Init();

            _npcs = (GroupControl)_menu.GetMenuObjectByName("NPCs");
            _sideMissionBackground = (AnimatedObjectControl)_menu.GetMenuObjectByName("SideMissionBackground");
            _sideMissionCharacterAnim = (AnimatedObjectControl)_menu.GetMenuObjectByName("CharacterAnim");
            _sideMissionTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("SideMissionTitle");
            _sideMissionDescription = (DialogControl)_menu.GetMenuObjectByName("SideMissionDescription");
            _sideMissionRequestedItemsDesc = (DialogControl)_menu.GetMenuObjectByName("CollectibleDescription");
            _sideMissionRequestedItemsValue = (MenuTextControl)_menu.GetMenuObjectByName("CollectibleValue");
            _sideMissionRequestedStripe = (AnimatedObjectControl)_menu.GetMenuObjectByName("CollectibleStripe");
            _sideMissionReward = (MenuTextControl)_menu.GetMenuObjectByName("SideMissionReward");
            _sideMissionRewardValue = (FloatTextControl)_menu.GetMenuObjectByName("RewardValue");
            _sideMissionInfoGroup = (GroupControl)_menu.GetMenuObjectByName("SideMissionInfoGroup");
            _sideMissionCompletedMessage = (AnimatedObjectControl)_menu.GetMenuObjectByName("SideMissionCompleted");
            _sideMissionCompletedRewardValue = (FloatTextControl)_menu.GetMenuObjectByName("SideMissionCompleteReward");
            // The completion message and mission texts start hidden; the Idle, Countdown and
            // Complete constructors make the texts visible again.
            _sideMissionCompletedMessage.Visible = false;
            ChangeSideMissionTextVisibility(false);

            _sideMissionComplete = (AnimatedObjectControl)_menu.GetMenuObjectByName("CompletedStripe");
            _sideMissionComplete.Visible = false;

            _localTimer = DELAY_COUNT_ANIM;

            ButtonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
            ButtonDisplay.Icons.Init();
            ButtonDisplay.ActiveButtons = MenuButtons.Accept;
            ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");

            _backButton = (TouchButtonControl)_menu.GetMenuObjectByName("BackButtonTouch");
            // The touch back button goes through Cancel, so it only closes the panel in Idle or
            // Complete.
            _backButton.PressCallback += (TouchButtonControl control) => { Cancel(); };
        }

        public override void Uninit()
        {
            base.Uninit();

            // Clears the waypoint and the localized texts so that a later session starts without
            // this mission's data.
            _currentWaypoint = null;
            _sideMissionTitle.Title = new Engine.System.Localisation.LocID();
            _sideMissionDescription.Text = new Engine.System.Localisation.LocID();
        }

        /// <summary>
        /// Depth-first search of the visible NPCs and their children for a voice-over named after
        /// the NPC; npcs is null on the top call, which starts from the NPC group.
        /// </summary>
        private void FindAndPlayVO(string vo, List<GameObject2d> npcs = null)
        {
            List<GameObject2d> children = npcs == null ? _npcs.Children : npcs;
            foreach (MenuObject npc in children)
            {
                if (npc.Visible)
                {
                    // The sound name is "VO\", the NPC's Name, "\" and the clip name, for example
                    // VO\<name>\SidequestIntro.
                    string fullVO = "VO\\" + npc.Name + "\\" + vo;
                    int id = AudioManager.Singleton.GetSFXIDByName(fullVO);
                    if (id >= 0)
                    {
                        AudioManager.Singleton.PlaySound(id);
                        // Stops scanning only this level; a match found by a recursive call below
                        // does not stop the caller's loop, so later visible siblings are still
                        // searched.
                        break;
                    }
                    else
                    {
                        // A negative ID means no sound has that name, so the search moves on to
                        // this object's children.
                        FindAndPlayVO(vo, npc.Children);
                    }
                }
            }
        }

        /// <summary>
        /// Must run after Init because it uses the controls Init looked up; it resets the count
        /// animation and ends by changing state, so the new state's constructor sees the values set
        /// here.
        /// </summary>
        public void SetSideMissionInfo(WorldMapSideMissionWaypoint waypoint)
        {
            _currentCollectiblesCountAnim = 0;
            _currentWaypoint = waypoint;
            // The background animation name is the waypoint's NPCName, the same key used to pick
            // the visible NPC.
            _sideMissionBackground.PlayAnimation(waypoint.NPCName);

            _sideMissionCompletedMessage.Visible = false;
            _sideMissionComplete.Visible = false;

            foreach (MenuObject npc in _npcs.Children)
            {
                npc.Visible = npc.Name == waypoint.NPCName;
            }

            var collName = waypoint.CollectibleNameLoc;
            _sideMissionTitle.Title = waypoint.Title;
            _sideMissionDescription.Text = waypoint.Description;
            // Inserts the localized collectible name into the description's own localized format
            // text.
            _sideMissionRequestedItemsDesc.OverrideString = string.Format(_sideMissionRequestedItemsDesc.Text.GetString(), collName.GetString());
            if (StageList.Singleton.CollectibleList.ContainsKey(waypoint.CollectiblesTypeNeeded))
            {
                _collectiblesCountNeeded = StageList.Singleton.CollectibleList[waypoint.CollectiblesTypeNeeded].Count;
                // Starts the value at 0/needed so that Countdown can count up from zero.
                _sideMissionRequestedItemsValue.OverrideString = string.Format("{0}/{1}", 0, _collectiblesCountNeeded);
            }
            _sideMissionRewardValue.Value = waypoint.RewardPoints;
            _sideMissionCompletedRewardValue.Value = _sideMissionRewardValue.Value;
            _rewardPoints = waypoint.RewardPoints;
            _collectibleName = collName.GetString();

            bool completed = false;
            var local = PlayerManager.Singleton.LocalHostPlayer;
            if (local != null && local.Save != null)
            {
                var saveData = local.Save as SaveGame;
                _collectiblesCount = saveData.GetNumberOfPickupType(waypoint.CollectiblesTypeNeeded);
                // Completion is read from the save, so a mission already recorded there skips the
                // reward states.
                completed = saveData.IsSideMissionCompleted(waypoint.Id);
            }
            _sideMissionRequestedStripe.Animator.AnimColor = GameColors.Yellow;
            _sideMissionRequestedItemsDesc.TextColor = GameColors.Yellow;
            _sideMissionRequestedItemsValue.TextColor = Color.White;

            // With no collectibles the panel goes to Idle even if the mission is completed. With
            // some collectibles it goes to Complete if the mission is completed, or to Countdown
            // otherwise; for example, 3 of 5 collected and not completed leads to Countdown.
            if (_collectiblesCount > 0)
            {
                if (completed)
                {
                    _fsm.ChangeState((byte)SideMissionState.Complete);
                }
                else
                {
                    _fsm.ChangeState((byte)SideMissionState.Countdown);
                }
            }
            else
            {
                _fsm.ChangeState((byte)SideMissionState.Idle);
            }
        }

        public override void Reset()
        {
            base.Reset();
            ButtonDisplay.RefreshLayout();
            // Reset always leaves the panel Hidden; SetSideMissionInfo is what moves it out of
            // Hidden.
            _fsm.SetState((byte)SideMissionState.Hidden);
        }

        protected void ChangeSideMissionTextVisibility(bool visible)
        {
            _sideMissionTitle.Visible = visible;
            _sideMissionDescription.Visible = visible;
            _sideMissionRequestedItemsDesc.Visible = visible;
            _sideMissionReward.Visible = visible;
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateHidden));
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StateCountdown));
            _fsm.AddState(new FSM.State(StateDelayCelebrate));
            _fsm.AddState(new FSM.State(StateCelebrate));
            _fsm.AddState(new FSM.State(StateComplete));
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // The back button is only shown for touch controllers, and it is only interactable
            // when input is enabled and the MultiDash does not have focus.
            bool pclMode = _menu.Controller != null && _menu.Controller.GetControllerType() == ParisInputType.Touch;
            _backButton.Interactable = pclMode && !DisableInput && !GameContextManager.Singleton.MultiDash.HasFocus;
            _backButton.Visible = pclMode;
        }

        public override bool Accept(bool mouseClick)
        {
            if (_fsm.IsInState((byte)SideMissionState.Idle) || _fsm.IsInState((byte)SideMissionState.Complete))
            {
                _fsm.ChangeState((byte)SideMissionState.Hidden);
            }
            else if (_fsm.IsInState((byte)SideMissionState.Countdown))
            {
                // Skips the count animation: with enough collectibles it goes straight to the
                // reward, otherwise Idle shows the real count at once.
                if (_collectiblesCount >= _collectiblesCountNeeded && _collectiblesCountNeeded > 0)
                {
                    _fsm.ChangeState((byte)SideMissionState.DelayCelebrate);
                    // Set after ChangeState, so it only matters if the DelayCelebrate constructor,
                    // which sets 2 seconds, has already run by then.
                    _localTimer = 0.5f;
                }
                else
                {
                    _fsm.ChangeState((byte)SideMissionState.Idle);
                }
            }
            else if (_fsm.IsInState((byte)SideMissionState.Celebrate))
            {
                _fsm.ChangeState((byte)SideMissionState.Complete);
            }
            return base.Accept(mouseClick);
        }

        public override bool Cancel()
        {
            // The cast relies on state IDs being the SideMissionState values; Accept has no branch
            // for DelayCelebrate, so neither input can interrupt the reward delay.
            SideMissionState currentState = (SideMissionState)_fsm.CurrentState;
            if (currentState == SideMissionState.Idle || currentState == SideMissionState.Complete)
            {
                _fsm.ChangeState((byte)SideMissionState.Hidden);
            }
            return base.Cancel();
        }

        public void StateHidden(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Clearing the waypoint means any state that reads it needs SetSideMissionInfo
                    // to run again first.
                    _currentWaypoint = null;
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }

        protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ChangeSideMissionTextVisibility(true);
                    // Shows the real collected count rather than the animated one, which matters
                    // when Accept skipped the Countdown.
                    _sideMissionRequestedItemsDesc.OverrideString = string.Format(_sideMissionRequestedItemsDesc.Text.GetString(), _collectibleName);
                    _sideMissionRequestedItemsValue.OverrideString = string.Format("{0}/{1}", _collectiblesCount, _collectiblesCountNeeded);
                    _sideMissionRequestedStripe.Animator.AnimColor = GameColors.Yellow;
                    _sideMissionRequestedItemsDesc.TextColor = GameColors.Yellow;
                    _sideMissionRequestedItemsValue.TextColor = Color.White;
                    // The intro voice-over plays about half a second after Idle begins.
                    _localTimer = 0.5f;
                    break;
                case FSM.StateStep.Tick:
                    // The outer check makes the voice-over play only once: after the timer crosses
                    // zero, later ticks do nothing.
                    if (_localTimer > 0f)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0f)
                        {
                            FindAndPlayVO("SidequestIntro");
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The texts are hidden whenever Idle ends, including when it goes to Hidden.
                    ChangeSideMissionTextVisibility(false);
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }

        protected virtual void StateCountdown(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ChangeSideMissionTextVisibility(true);
                    // The value text is not set here; it still shows the 0/needed set by
                    // SetSideMissionInfo until the first step.
                    _sideMissionRequestedItemsDesc.OverrideString = string.Format(_sideMissionRequestedItemsDesc.Text.GetString(), _collectibleName);
                    _localTimer = DELAY_COUNT_ANIM;
                    break;
                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer < 0f)
                    {
                        _currentCollectiblesCountAnim++;
                        _sideMissionRequestedItemsValue.OverrideString = string.Format("{0}/{1}", _currentCollectiblesCountAnim, _collectiblesCountNeeded);
                        // Example with 3 of 5 collected: steps show 1/5 and 2/5 and rearm, then
                        // 3/5 fails both tests and goes to Idle. With 7 of 5 collected, the count
                        // stops at 5/5 and goes to DelayCelebrate.
                        if (_currentCollectiblesCountAnim >= _collectiblesCountNeeded)
                        {
                            _fsm.ChangeState((byte)SideMissionState.DelayCelebrate);
                        }
                        else if (_currentCollectiblesCountAnim < _collectiblesCount)
                        {
                            _localTimer = DELAY_COUNT_ANIM;
                        }
                        else
                        {
                            _fsm.ChangeState((byte)SideMissionState.Idle);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }

        protected virtual void StateCelebrate(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _sideMissionCompletedMessage.Visible = true;
                    // The info group is hidden while the message shows, and the destructor
                    // restores both visibilities.
                    _sideMissionInfoGroup.Visible = false;
                    _celebrationTimer = CELEBRATION_TIME;
                    AudioManager.Singleton.PlaySound(COMPLETE_SOUND);
                    break;
                case FSM.StateStep.Tick:
                    // Ends after about 3 seconds, unless Accept has already moved the panel to
                    // Complete.
                    _celebrationTimer -= deltaTime;
                    if (_celebrationTimer < 0f)
                    {
                        _fsm.ChangeState((byte)SideMissionState.Complete);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    _sideMissionCompletedMessage.Visible = false;
                    _sideMissionInfoGroup.Visible = true;
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }

        public void StateDelayCelebrate(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The two-second wait comes before Celebrate; the reward is paid at once, on
                    // entry.
                    _localTimer = 2f;
                    // Each local player whose save is a SaveGame gets the reward points added to
                    // their score and the mission recorded as completed, using _currentWaypoint,
                    // which must not be null here.
                    foreach (var playerInfo in PlayerManager.Singleton.Players)
                    {
                        if (playerInfo.IsLocalPlayer)
                        {
                            var saveData = playerInfo.Save as SaveGame;
                            Assert.Throw(saveData != null, "No valid savegame.");
                            if (saveData != null)
                            {
                                var gamePlayerInfo = (GamePlayerInfo)playerInfo;
                                gamePlayerInfo.Score += _rewardPoints;
                                saveData.OnSideMissionCompleted(_currentWaypoint.Id, true);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                    {
                        _fsm.ChangeState((byte)SideMissionState.Celebrate);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The completion voice-over plays when this state ends, so it plays together
                    // with the start of Celebrate.
                    FindAndPlayVO("SidequestComplete");
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }



        protected virtual void StateComplete(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Always shows needed/needed, even when more collectibles than needed were
                    // collected.
                    _sideMissionRequestedItemsValue.OverrideString = string.Format("{0}/{1}", _collectiblesCountNeeded, _collectiblesCountNeeded);
                    ChangeSideMissionTextVisibility(true);
                    _sideMissionRequestedItemsDesc.OverrideString = string.Format(_sideMissionRequestedItemsDesc.Text.GetString(), _collectibleName, _collectiblesCount,_collectiblesCountNeeded);
                    // Switches to the completed description; the blue styling and completed stripe
                    // mark the finished state, and the reward line is hidden.
                    _sideMissionDescription.Text = _currentWaypoint.DescriptionCompleted;
                    _sideMissionRequestedItemsDesc.TextColor = GameColors.Blue;
                    _sideMissionRequestedItemsValue.TextColor = GameColors.Blue;
                    _sideMissionRequestedStripe.Animator.AnimColor = GameColors.Blue;
                    _sideMissionComplete.Visible = true;
                    _sideMissionReward.Visible = false;
                    break;
                case FSM.StateStep.Tick:
                    break;
                case FSM.StateStep.Destructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Render:
                    break;
            }
        }
    }
}
