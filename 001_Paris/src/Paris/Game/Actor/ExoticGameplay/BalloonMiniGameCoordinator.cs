/*
 * Runs a balloon mini-game as a three-state machine (Start, Playing, End) that counts down,
 * watches the balloon pumps found in the scene, and ends when the first pump is found dead,
 * unlocking an achievement for the player credited with it. Progress travels as
 * UpdateBalloonMiniGame messages carrying one int: positive countdown values, 0 to begin play, -1
 * to end with no winner, and lower values encoding the winner's player ID. Only the instance with
 * authority advances timers and sends these messages, while ProcessMessage changes state from
 * them. The current state is also written to sync packets so a receiving instance switches
 * directly to the sender's state, and the camera wave stays blocked until End.
 */
using CalteRia;
using CalteRia.Scene;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.Attributes;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using static Paris.Game.Actor.Player;
using Paris.Game.Data;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.IO;
using CalteRia.Context;
using System.ComponentModel;

namespace Paris.Game.Actor.ExoticGameplay
{
    [DirectInstanceAttribute]
    public class BalloonMiniGameCoordinator : GameObject2d,
                                             CalteRia.GameObject.ICameraBlockWaveObject
    {
        /// <summary>
        /// Pool path of the pickup thrown out where the first dead pump lies; left empty, no pool
        /// is made and no pickup spawns.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("Pickup to spawn on winner"), ActorPath("Pickup", typeof(Pickup))]
        public string PickupPath { get; set; }
    
        /// <summary>
        /// ChangeState, SetState and IsInState are given these values cast to byte.
        /// </summary>
        protected enum States
        {
            Start,
            Playing,
            End,
        }

        FSM _fsm = new FSM();
        /// <summary>
        /// Filled in Reset from the active scene; the coordinator reads IsDead and DeathInstigator
        /// from these pumps and sets their MiniGameStarted flag.
        /// </summary>
        List<BalloonMiniGame> _balloonPumps = new List<BalloonMiniGame>();

        /// <summary>
        /// Seconds left in the current one-second period; Start uses it to pace the countdown and
        /// Playing uses it for its single delayed update.
        /// </summary>
        float _localTimer;
        int _countDown;

        /// <summary>
        /// The host holds authority and runs the timers and the death check; every other instance
        /// is an autonomous proxy that follows messages and packets.
        /// </summary>
        public override NetworkRole Role
        {
            get
            {
                if (!NetworkManagerBase.Singleton.IsHost)
                    return NetworkRole.AutonomousProxy;

                return NetworkRole.Authority;
            }
        }

        public bool CanBlockCameraWhenInactive => false;

        /// <summary>
        /// Holds the camera wave open until the mini-game reaches End.
        /// </summary>
        public bool IsBlockingWaveCompletion
        {
            get
            {
                return !_fsm.IsInState((byte)States.End);
            }
        }

        public override bool ShouldGameSync => true;

        public override void Init()
        {
            base.Init();

            AddStates();

            // Reserves one pooled instance of the pickup up front so StatePlaying can spawn it
            // later.
            if (!string.IsNullOrEmpty(PickupPath))
                GameObjectPoolManager.Singleton.AddPool(PickupPath, 1, true);
        }

        void AddStates()
        {
            // Handlers are added in the same order as the States enum, whose byte values select
            // them.
            _fsm.AddState(new FSM.State(StateStart));
            _fsm.AddState(new FSM.State(StatePlaying));
            _fsm.AddState(new FSM.State(StateEnd));
        }

        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            base.WritePacket(packetWriter, forGameSync);

            // The state goes after the base data and ReadPacket reads it back as one byte in the
            // same position, so the two must change together.
            packetWriter.Write(_fsm.CurrentState);
        }

        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool ret = base.ReadPacket(packetReader, forGameSync);

            // Whatever state arrives is applied at once, so a receiving instance follows the
            // sender without going through the countdown messages.
            byte nextState = packetReader.ReadByte();
            _fsm.ChangeState(nextState);

            // Reaching Playing through a packet raises the same value-4 update the host sends one
            // second into play.
            if (nextState == (byte)States.Playing)
                SendMessageAll((int)GameMessageType.UpdateBalloonMiniGame, new IntNetworkMessageExtraInfo(4));
            else if (nextState == (byte)States.End)
            {
                // Pumps are flagged as started on End too, so they end up flagged even if this
                // instance never entered Playing.
                foreach (BalloonMiniGame balloonPump in _balloonPumps)
                    balloonPump.MiniGameStarted = true;
            }

            return ret;
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)GameMessageType.UpdateBalloonMiniGame);
        }

        public override void Reset()
        {
            base.Reset();

            // Outside editor mode the pump list is rebuilt from the active scene at each reset; in
            // the editor it is left unchanged, and pumps added after Reset are not seen until the
            // next one.
            if (!ContextManager.Singleton.EditorMode)
            {
                _balloonPumps.Clear();

                foreach (GameObject2d obj in Scene2d.Active.GetGameObjectsOfType<BalloonMiniGame>())
                    _balloonPumps.Add(obj as BalloonMiniGame);
            }

            // Every reset puts the machine back in Start.
            _fsm.SetState((byte)States.Start);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _fsm.Tick(deltaTime);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch ((GameMessageType)messageType)
            {
                case GameMessageType.CameraTriggerWaveStart:
                {
                    // Value 4 matches neither branch of the UpdateBalloonMiniGame case below, so
                    // this broadcast does not move the coordinator's own state.
                    if (HasAuthority)
                        SendMessageAll((int)GameMessageType.UpdateBalloonMiniGame, new IntNetworkMessageExtraInfo(4), true, true);
                }
                break;
                case GameMessageType.UpdateBalloonMiniGame:
                {
                    IntNetworkMessageExtraInfo updateInfo = param as IntNetworkMessageExtraInfo;
                    // 0 only starts play while still in Start, so a repeated or late 0 cannot
                    // restart Playing or reopen an ended game.
                    if (updateInfo.Value == 0 && _fsm.IsInState((byte)States.Start))
                    {
                        _fsm.ChangeState((byte)States.Playing);
                    }
                    else if (updateInfo.Value <= -1)
                    {
                       // Any value of -1 or below ends the game, with or without a winner.
                       _fsm.ChangeState((byte)States.End);

                        // Exactly -1 means the pump died with no Player credited, so only values
                        // below it carry a winner.
                        if (updateInfo.Value < -1)
                        {
                            // Undoes the -100 offset added in StatePlaying: -98 - -100 = 2.
                            int playerID = updateInfo.Value - -100;
                            PlayerInfo player = PlayerManager.Singleton.GetPlayerByID(playerID);
                            if (player != null)
                            {
                                AchievementManagerBase.Singleton.UnlockAchievement((int)global::Paris.Game.Data.AchievementID.AC_MiniGameBalloonWin, player.Save);
                            }
                        }
                    }
                }
                break;
            }           
        }

        public override void Render()
        {
            base.Render();

            _fsm.Render();
        }

        public override string GetEditorTexture()
        {
            return @"Editor\Objects\Trigger";
        }

        public void StateStart(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Countdown begins at 4 with a full second before the first decrement, so play
                    // starts about four seconds after entering Start.
                    _localTimer = 1;
                    _countDown = 4;
                }
                break;
                case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        // Each time the one-second timer runs out it is refilled, the countdown
                        // drops by one and is broadcast, so from 4 the values 3, 2, 1, 0 go out
                        // one second apart and 0 switches to Playing in ProcessMessage.
                        _localTimer -= deltaTime;

                        if (_localTimer < 0)
                        {
                            _localTimer = 1;
                            _countDown--;

                            SendMessageAll((int)GameMessageType.UpdateBalloonMiniGame, new IntNetworkMessageExtraInfo(_countDown), true, true);
                        }
                    }
                }               
                break;
            }
        }

        public void StatePlaying(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Rearms the one-second timer for the single delayed update sent from Tick,
                    // and marks every registered pump as started.
                    _localTimer = 1;

                    foreach (BalloonMiniGame balloonPump in _balloonPumps)
                    {
                        balloonPump.MiniGameStarted = true;
                    }
                }
                break;
                case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        // Once the timer reaches zero it is no longer decremented, so the value-4
                        // update goes out only once per stay in Playing.
                        if (_localTimer > 0)
                        {
                            _localTimer -= deltaTime;
                            if (_localTimer <= 0)
                            {
                                SendMessageAll((int)GameMessageType.UpdateBalloonMiniGame, new IntNetworkMessageExtraInfo(4), true, true);
                            }
                        }

                        // Only the first dead pump found is handled per tick; the loop breaks
                        // after sending.
                        foreach (BalloonMiniGame balloonPump in _balloonPumps)
                        {
                            if (balloonPump.IsDead)
                            {
                                int playerID = -1;
                                if (balloonPump.DeathInstigator != null && balloonPump.DeathInstigator is Player)
                                {
                                    Player player = balloonPump.DeathInstigator as Player;
                                    // Player ID 2 is sent as 2 + -100 = -98, which stays below -1
                                    // so ProcessMessage both ends the game and treats it as a
                                    // winner.
                                    playerID = player.GamePInfo.PlayerID + -100;
                                }

                                // spawn pickup
                                if (!string.IsNullOrEmpty(PickupPath))
                                {
                                   // The pickup spawns 80 units above the pump on Z and is thrown
                                   // with the game's gravity acceleration and maximum speed; a
                                   // spawn that does not yield a Pickup is skipped.
                                   Pickup pickup =  GameObjectPoolManager.Singleton.SpawnObject(PickupPath, balloonPump.Position + new Vector3(0, 0, 80), true, true, true) as Pickup;
                                    if (pickup != null)
                                        pickup.ThrowItem(new Vector3(0, 0, GameSettings.Singleton.GravityAcceleration), Vector3.Zero, new Vector3(0, 0, GameSettings.Singleton.GravityMaxSpeed));
                                }

                                // The value sent is -1 when no Player killed the pump, otherwise
                                // the offset player ID; either way it ends the game in
                                // ProcessMessage.
                                SendMessageAll((int)GameMessageType.UpdateBalloonMiniGame, new IntNetworkMessageExtraInfo(playerID), true, true);
                                break;
                            }
                        }
                    }
                }
                break;
            }
        }

        public void StateEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                }
                break;
                case FSM.StateStep.Tick:
                {
                }               
                break;
            }
        }
    }
}
