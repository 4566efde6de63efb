/*
 * Runs the arcade continue screen. It shows how many continues are left and offers Continue or
 * Abandon, keeping networked peers in step. Init builds one selection item per ContinueMenuItems
 * name and enters the single Select state. While that state runs, the host broadcasts each
 * selection change. Accept sends the selection and the decremented continue count, then acts
 * locally. ReadContextMessage applies the same messages on other peers: index 0 resets player
 * lives, and any other index switches to GameOverMenu.
 */
using CalteRia.System.Networking;
using System.IO;
using System;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Paris.System.FSM;
using CalteRia.Context;
using Paris.Game;
using CalteRia;
using CalteRia.Graphics.Font;
using CalteRia.System.Localisation;
using Paris.Game.System;
using Paris.Game.Data;
using CalteRia.Audio;
using CalteRia.System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Menu
{
    public class ContinueMenu : MenuBase
    {
        private enum States
        {
            Select,
        }
        /// <summary>
        /// Cast to a byte and written first in every context message, so both peers must share this
        /// order.
        /// </summary>
        private enum NetworkMessages
        {
            SelectionChange,
            Accept,
        }
        /// <summary>
        /// Declaration order fixes the selection indices: Continue is 0 and Abandon is 1. Accept
        /// and ReadContextMessage compare against these numbers directly.
        /// </summary>
        private enum ContinueMenuItems
        {
            Continue,
            Abandon
        }

        private MenuTextControl _remainingContinuesValue;

        private SelectionMenuControl _continueMenuSelection;

        public static readonly FontID MENU_SELECTED_FONT = new("BigAppleEmboss");
        public static readonly FontID MENU_DISABLED_FONT = new("BigAppleOutline");
        public static readonly FontID MENU_UNSELECTED_FONT = new("BigAppleOutline");

        public ContinueMenu() : base(MenuButtons.Accept, @"Menu\Project\ContinueMenu")
        {
        }

        /// <summary>
        /// Non-host peers never take input here, so only the host drives the menu. Input is also
        /// blocked while MultiDash has focus.
        /// </summary>
        public override bool DisableInput => base.DisableInput || !NetworkManagerBase.Singleton.IsHost || GameContextManager.Singleton.MultiDash.HasFocus;

        public override void Init()
        {
            base.Init();
            _remainingContinuesValue = (MenuTextControl)_menu.GetMenuObjectByName("RemainingContinuesValue");
            _remainingContinuesValue.OverrideString = GameInfo.Singleton.ArcadeContinuesLeft.ToString();

            _continueMenuSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ContinueMenuSelection");
            // Enum.GetNames returns names in value order, so the first item added is Continue,
            // with localisation key "mnuContinueContinue".
            foreach (string item in Enum.GetNames(typeof(ContinueMenuItems)))
            {
                TextSelectionItem button = new(
                    new LocID($"mnuContinue{item}"),
                    MENU_SELECTED_FONT,
                    GameColors.TextSelected,
                    GameColors.TextDeselected,
                    GameColors.TextDisabled);
                button.UnselectedFont = MENU_UNSELECTED_FONT;
                button.DisabledFont = MENU_DISABLED_FONT;
                button.OutlineSelectedColor = Color.Black;
                button.OutlineUnselectedColor = Color.Black;

                // Picking an item, for example by mouse, goes through the same Accept path as the
                // accept button, so the network message is still sent.
                button.SelectCallback = delegate (SelectionItem selectedItem)
                {
                    Accept(true);
                };

                _continueMenuSelection.Add(button);
            };

            ButtonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
            ButtonDisplay.Icons.Init();
            ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
            ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");

            // Entering Select runs its Constructor step, which needs _continueMenuSelection to be
            // assigned already.
            _fsm.SetState((byte)States.Select);
            AudioManager.Singleton.PlayMusic("Continue");
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateSelect));
        }

        /// <summary>
        /// The returned writer wraps a fresh MemoryStream whose first byte is the message type.
        /// Callers append their payload and hand the writer to PacketMan.
        /// </summary>
        private BinaryWriter CreateContextMessage(NetworkMessages message)
        {
            MemoryStream mStrm = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mStrm);
            bw.Write((byte)message);

            return bw;
        }

        public override bool ReadContextMessage(BinaryReader packetReader)
        {
            // The base class reads its part of the packet first, so the message byte read next is
            // the one CreateContextMessage wrote.
            bool result = base.ReadContextMessage(packetReader);

            NetworkMessages message = (NetworkMessages)packetReader.ReadByte();

            switch (message)
            {
                case NetworkMessages.SelectionChange:
                    {
                        byte selection = packetReader.ReadByte();
                        _continueMenuSelection.Selection = selection;
                        break;
                    }
                case NetworkMessages.Accept:
                    {
                        // Payload order is selection, then continues left, matching the writes in
                        // Accept.
                        _continueMenuSelection.Selection = packetReader.ReadByte();
                        // The host sends the already decremented count, so this peer assigns it
                        // rather than decrementing. With 3 left, the host sends 2 and both peers
                        // show 2.
                        GameInfo.Singleton.ArcadeContinuesLeft = packetReader.ReadByte();
                        _remainingContinuesValue.OverrideString = GameInfo.Singleton.ArcadeContinuesLeft.ToString();

                        // Only the lives reset happens here. The stage switch in Accept is not
                        // repeated on this path.
                        if (_continueMenuSelection.Selection == 0)
                        {
                            SetupContinue();
                        }
                        else
                        {
                            ContextManager.Singleton.SwitchToContext(typeof(GameOverMenu).AssemblyQualifiedName);
                        }
                        break;
                    }
            }

            return result;
        }

        private void SetupContinue()
        {
            // Only GamePlayerInfo entries have lives, which are reset to the starting count for
            // the current difficulty.
            foreach (PlayerInfo playerInfoBase in PlayerManager.Singleton.Players)
            {
                if (playerInfoBase is GamePlayerInfo)
                {
                    GamePlayerInfo playerInfo = (GamePlayerInfo)playerInfoBase;
                    playerInfo.Lives = GameSettings.Singleton.ArcadeStartingLifeCount.Get(GameInfo.Singleton.DifficultySetting);
                }
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _fsm.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();
            _fsm.Render();
        }

        public override bool Accept(bool mouseClick = false)
        {
            // Assumes the FSM's current state id is one of States. Select is the only state this
            // class adds.
            States state = (States)_fsm.CurrentState;

            // Menu navigation.
            switch (state)
            {
                case States.Select:
                    {
                        BinaryWriter bw = CreateContextMessage(NetworkMessages.Accept);
                        bw.Write((byte)_continueMenuSelection.Selection);
                        // The count is computed before the local decrement below, so the sent
                        // value equals what the host holds afterwards.
                        bw.Write((byte)(GameInfo.Singleton.ArcadeContinuesLeft - 1));
                        // The message is written before the host switches stage or context below.
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, bw, true);
                        switch (_continueMenuSelection.Selection)
                        {
                            // Continue
                            case 0:
                                // The pre-decrement updates the stored count and the label in one
                                // step. For example, 2 becomes 1, and "1" is shown.
                                _remainingContinuesValue.OverrideString = (--GameInfo.Singleton.ArcadeContinuesLeft).ToString();
                                SetupContinue();
                                // The host restarts the current stage after lives are refilled.
                                StageList.Singleton.SwitchToStage(GameInfo.Singleton.CurrentStageData);
                                break;
                            // Abandon.
                            case 1:
                                ContextManager.Singleton.SwitchToContext(typeof(GameOverMenu).AssemblyQualifiedName);
                                break;
                        }
                    }
                    break;
            }
            // The base Accept runs whatever the state or selection.
            return base.Accept(mouseClick);
        }

        public void StateSelect(FSM.StateStep stateStep, float deltaTime)
        {

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Focus is given on entering Select and cleared on leaving, so the selection
                    // control takes navigation only in this state.
                    _menu.Focus = _continueMenuSelection;
                    break;

                case FSM.StateStep.Tick:
                    // HasChanged fires for any selection change. Only the host sends it, since
                    // other peers get their selection from SelectionChange messages.
                    if (_continueMenuSelection.HasChanged)
                    {
                        if (NetworkManagerBase.Singleton.IsHost)
                        {
                            BinaryWriter bw = CreateContextMessage(NetworkMessages.SelectionChange);
                            bw.Write((byte)_continueMenuSelection.Selection);
                            NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, bw, true);
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    _menu.Focus = null;
                    break;
            }
        }
    }
}
