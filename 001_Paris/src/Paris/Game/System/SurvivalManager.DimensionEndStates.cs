/*
 * Runs the end-of-round phases of survival mode as finite-state-machine callbacks, each one
 * dispatching on Constructor, Tick and Destructor steps. The states share one countdown field,
 * _timer, which each Constructor resets, plus the chosen _winningPortal and the _activePortals
 * list. Crystal-meter rounds run acquisition, revive and celebration, then travel deeper. Portal
 * votes run control panel, selection, move, close and fade out, then travel deeper or return home.
 * Game over runs pending, motes moving, portal closing and dimension collapse. Decisions that must
 * agree across machines are made on the host and broadcast with SendMessageAll. Purely local
 * timers change state directly on every peer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.Menu;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Helper;
using Paris.System.Utilities;
using Color = Microsoft.Xna.Framework.Color;

namespace Paris.Game.System;

public partial class SurvivalManager : ParisObject
{
    /// <summary>
    /// Waits half a second, then starts a one-second black fade-out and flags the HUD as fading.
    /// Once the screen is fully faded out, only the host prepares the next wave, using the tier
    /// derived from the winning portal's reward.
    /// </summary>
    public void StateRewardPortalResultsFadeOut(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            // Any step value other than the three handled ones does nothing; every state method
            // below follows this pattern.
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;

                _timer = 0.5f;
                SetPlayfieldTint(1f);
                HideForeground();
            break;
            
            case FSM.StateStep.Tick:
                // This Tick has two phases. While _timer is positive it counts down and requests
                // the fade exactly once, on the frame it crosses zero. After that, the else branch
                // polls the fade state on every frame.
                if (_timer > 0f)
                {
                    _timer -= deltaTime;
                    if (_timer <= 0f)
                    {
                        ContextManager.Singleton.RequestFadeOut(1f, Color.Black);

                        MainHUD hud = Scene2d.Active.HUD as MainHUD;
                        hud.IsInSurvivalFade = true;
                    }
                }
                else if (ContextManager.Singleton.Fadestate == FadeState.FadedOut && NetworkManagerBase.Singleton.IsHost)
                {
                    // This branch is reached on every faded-out frame, so the NextWave null check
                    // is what keeps wave preparation from repeating; the assertion flags entering
                    // it with a wave already set.
                    Assert.Throw(NextWave == null, "NextWave already set");
                    if (NextWave == null)
                    {
                        // With no winning portal, SurvivalRewardType.Count is passed as the
                        // reward, and GetPortalTierFromReward decides the tier for that case.
                        int tier = GetPortalTierFromReward(_winningPortal?.RewardType ?? SurvivalRewardType.Count);

                        PrepareNextWave(tier);
                    }
                }
            break;
            
            // Clearing _winningPortal here means later states do not see this round's winner. The
            // fade flag set in Tick is also cleared.
            case FSM.StateStep.Destructor:
                _winningPortal = null;
                ResetPlayfieldTint();

                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.HideAllCrystalShardSpawns();
                mainHUD.IsInSurvivalFade = false;
            break;
        }
    }
    
    /// <summary>
    /// Plays the HUD crystal-spin animation starting from the winning portal. Half a second after
    /// the spin finishes, the host broadcasts the finish message. Its value is 1 if any player is
    /// out of lives (outside kids mode), otherwise 0.
    /// </summary>
    public void StateCrystalMeterAcquisition(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                // The spin's start point is the portal's spawn position minus the camera position.
                // For example, a camera at (100, 50) and a portal at (130, 20) give an offset of
                // (30, -30).
                Vector2 hudCenter = Scene2d.Active.CurrentCamera.Position2D;
                // _winningPortal is dereferenced directly here, so this state expects a winner to
                // be set when it is entered.
                Vector2 crystalCenter = _winningPortal.SpawnPosition.To2D();
                hud.StartCrystalSpin(crystalCenter - hudCenter);

                SetPlayfieldTint(1f);
                HideForeground();
                _winningPortal?.HideIcons();

                // This half-second delay only starts counting down once the spin has finished.
                _timer = 0.5f;
            break;
            
            case FSM.StateStep.Tick:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.UpdateCrystalSpin(deltaTime);

                // Every peer animates the spin, but only the host counts down and decides the
                // result.
                if (mainHUD.IsCrystalSpinFinished && NetworkManagerBase.Singleton.IsHost)
                {
                    _timer -= deltaTime;
                    if (_timer <= 0f)
                    {
                        // In kids mode lives are not inspected, so the broadcast value is 0.
                        if (!Info.KidsMode)
                        {
                            foreach (var info in PlayerManager.Singleton.Players.Cast<GamePlayerInfo>())
                            {
                                // The first player found with zero or fewer lives sends 1 and
                                // returns from the whole method, so the 0 message below is not
                                // also sent on that frame.
                                if (info.Lives <= 0)
                                {
                                    SendMessageAll((int)GameNetworkMessageType.SurvivalFinishCrystalMeterAcquisition, new IntNetworkMessageExtraInfo(1), true, true);
                                    return;
                                }
                            }
                        }

                        SendMessageAll((int)GameNetworkMessageType.SurvivalFinishCrystalMeterAcquisition, new IntNetworkMessageExtraInfo(0), true, true);
                    }
                }
            break;
            
            case FSM.StateStep.Destructor:
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Revives every player whose lives are used up, plays a revive effect on each one's HUD slot,
    /// then moves to the celebration after two seconds.
    /// </summary>
    public void StateCrystalMeterRevive(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;
                _timer = 2f;

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                foreach (GamePlayerInfo info in PlayerManager.Singleton.Players.Cast<GamePlayerInfo>())
                {
                    if (info.Lives > 0) continue;

                    // Only the machine that owns a player changes its lives and HP. Other peers
                    // just play the effect and learn the new values from the PlayerInfo packet.
                    if (info.IsLocalPlayer)
                    {
                        // A player at 0 lives comes back with 1 life and the configured revive HP.
                        info.Lives++;
                        info.HP = GameSettings.Singleton.RevivedHP;
                        // The packet is written after both changes so it carries the restored
                        // values.
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.PlayerInfo, info, true);
                    }

                    hud.PlayReviveVFXOnPlayerHUD(info.PlayerID);
                }

                SetPlayfieldTint(1f);
                HideForeground();
            break;
            
            case FSM.StateStep.Tick:
                // This countdown is not gated on the host, so each peer moves to the celebration
                // on its own timer.
                _timer -= deltaTime;
                if (_timer <= 0f)
                {
                    _fsm.ChangeState((byte)SurvivalStates.CrystalMeterCelebration);
                }
            break;
            
            case FSM.StateStep.Destructor:
                ResetPlayfieldTint();
            break;
        }
    }
    
    /// <summary>
    /// Awards one survival crystal per player for the current dimension, reports the filled meter
    /// and fades to white over 0.5 s. Once faded, it shows the crystal-acquired message for two
    /// seconds, fades the message out at the one-second mark, then requests travel deeper.
    /// </summary>
    public void StateCrystalMeterCelebration(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            // The braces give this case its own scope. Without them this hud would clash with the
            // hud variables declared in nested blocks of the Tick case.
            case FSM.StateStep.Constructor:
            {
                Scene2d.Active.SpawnerEnabled = false;
                _activePortals.Clear();

                if (!Info.KidsMode)
                {
                    foreach (GamePlayerInfo info in PlayerManager.Singleton.Players.Cast<GamePlayerInfo>())
                    {
                        Info.SetupCrystalTracker(info);
                        // Dimension numbers start at 1 and crystal indices at 0, so dimension 3
                        // adds its crystal at index 2.
                        int dimensionIndex = Info.CurrentDimension.DimensionNumber - 1;
                        Assert.Throw(dimensionIndex >= 0, "Invalid dimensionIndex");
                        info.AddSurvivalCrystals(1, dimensionIndex);
                    }
                }

                Info.OnCrystalMeterFilled();

                _winningPortal?.Deactivate();
                SetPlayfieldTint(1f);
                HideForeground();

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.IsInSurvivalFade = true;
                ContextManager.Singleton.RequestFadeOut(0.5f, Color.White);
                
                // While waiting for the fade, zero acts as a marker meaning the message has not
                // been shown yet.
                _timer = 0f;
            break;
            }
            
            case FSM.StateStep.Tick:
                if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
                {
                    // On the first faded-out frame, the message is shown and the spin and acquired
                    // state are reset. The two-second display then begins.
                    if (_timer == 0f)
                    {
                        MainHUD hud = Scene2d.Active.HUD as MainHUD;
                        hud.ToggleCrystalAcquiredMessage(true);
                        hud.FadeCrystalAcquiredMessage(true);
                        hud.ResetCrystalSpin();
                        hud.SetCrystalAcquired(false, "");

                        _timer = 2f;
                    }
                    else
                    {
                        float oldTimer = _timer;
                        _timer -= deltaTime;
                        // Comparing the old and new values makes the fade-out fire once, on the
                        // crossing frame. For example, going from 1.01 to 0.99 starts it, and
                        // later frames below 1 do not restart it.
                        if (oldTimer > 1f && _timer <= 1f)
                        {
                            MainHUD hud = Scene2d.Active.HUD as MainHUD;
                            hud.FadeCrystalAcquiredMessage(false);
                        }
                    }

                    // On the first faded-out frame _timer has just been set to 2, so travel can
                    // only be requested after the display time has run down.
                    if (_timer <= 0f)
                    {
                        RequestTravelDeeper();
                    }
                }
            break;
            
            // The destructor undoes what Tick turned on: the message, the spin, the acquired flag,
            // the fade flag and the tint.
            case FSM.StateStep.Destructor:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.ToggleCrystalAcquiredMessage(false);
                mainHUD.FinishLevelComplete();
                mainHUD.ResetCrystalSpin();
                mainHUD.SetCrystalAcquired(false, "");

                mainHUD.IsInSurvivalFade = false;
                ResetPlayfieldTint();
            break;
        }
    }
    
    /// <summary>
    /// Runs the portal vote. The spawner stays on, portals open, and every player may vote. With
    /// more than one player in the scene, a countdown of SurvivalPortalMaxDuration also runs. The
    /// host picks the winner and broadcasts it.
    /// </summary>
    public void StateDimensionControlPanel(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
            {
                Scene2d.Active.SpawnerEnabled = true;

                // Portals generated by a cutscene are not opened here.
                if (!_generatedPortalsFromCutscene)
                {
                    foreach (SurvivalPortal portal in _activePortals)
                    {
                        portal.Open(_startedFromGameSync);
                    }
                }

                foreach (var playerInfo in PlayerManager.Singleton.Players)
                {
                    ((GamePlayerInfo)playerInfo).CanVote = true;
                }

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                var players = Scene2d.Active.GetGameObjectsOfType<Player>();
                // Whether the vote is multiplayer depends on Player objects present in the scene,
                // not on PlayerManager entries.
                _isMultiplayerVote = players.Count > 1;
                // A single player gets no timer, so their vote waits with no time limit.
                _timer = _isMultiplayerVote ? GameSettings.Singleton.SurvivalPortalMaxDuration : 0f;
                if (_timer > 0f)
                {
                    hud.ToggleVoteTimer(true);
                    // The second argument is the remaining fraction. For example, 15 s left of a
                    // 30 s maximum gives 0.5.
                    hud.SetVoteTimer(_timer, _timer / GameSettings.Singleton.SurvivalPortalMaxDuration);
                }

                hud.ToggleDimensionalPortals(true);
            break;
            }
            
            case FSM.StateStep.Tick:
            {
                if (_timer > 0f)
                {
                    _timer -= deltaTime;
                    
                    MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                    mainHUD.SetVoteTimer(_timer, _timer / GameSettings.Singleton.SurvivalPortalMaxDuration);
                }

                var players = Scene2d.Active.GetGameObjectsOfType<Player>();
                // When a second player appears mid-vote, the full timer restarts and is shown; the
                // countdown above refreshes its display from the next frame. When the vote drops
                // back to one player, the timer is cleared and hidden, so the decision waits for
                // that player's vote again.
                if (!_isMultiplayerVote && players.Count > 1)
                {
                    _isMultiplayerVote = true;
                    _timer = GameSettings.Singleton.SurvivalPortalMaxDuration;
                    MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                    mainHUD.ToggleVoteTimer(true);
                }
                else if (_isMultiplayerVote && players.Count <= 1)
                {
                    _isMultiplayerVote = false;
                    _timer = 0f;
                    MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                    mainHUD.ToggleVoteTimer(false);
                }

                // Clients only update the timer display; choosing the winner is left to the host.
                if (!NetworkManagerBase.Singleton.IsHost) break;

                int totalVotes = GetTotalVotes();
                // The host waits while a winner is already chosen. It also waits while votes are
                // missing and either time remains or only one player is present. So it resolves
                // once everyone has voted, or once a multiplayer timer has run out.
                if ((totalVotes < players.Count && (_timer > 0f || players.Count <= 1)) || _winningPortal != null) break;

                _winningPortal = GetVoteWinner();
                if (_winningPortal == null && _activePortals.Count > 0)
                {
                    // If no portal got a vote, the first active portal wins by default.
                    _winningPortal = _activePortals[0];
                }
                // The winner is broadcast rather than changing state here. _winningPortal stays
                // set, so the check above stops further broadcasts on later frames.
                SendMessageAll((int)GameNetworkMessageType.SurvivalPortalWinner, new SurvivalPortalWinnerExtraInfo(_winningPortal, SurvivalPortalCategory.Dimension), true, true);
            break;
            }
            
            case FSM.StateStep.Destructor:
            {
                foreach (var playerInfo in PlayerManager.Singleton.Players)
                {
                    ((GamePlayerInfo)playerInfo).CanVote = false;
                }

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.ToggleDimensionalPortals(false);
            break;
            }
        }
    }

    /// <summary>
    /// Pulls each locally controlled player into the winning portal and deactivates every other
    /// active portal. It then waits until none of those portals is still active and unclosed before
    /// moving the winner.
    /// </summary>
    public void StateDimensionControlPanelResultsSelection(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;

                List<Player> players = Scene2d.Active.GetGameObjectsOfType<Player>().Cast<Player>().ToList();
                foreach (Player player in players)
                {
                    // Each peer only requests this for players it has authority over, so each
                    // player is handled by one machine.
                    if (player.HasAuthority)
                    {
                        player.RequestSuckedInSurvivalPortal(_winningPortal);
                    }
                }

                foreach (SurvivalPortal portal in Scene2d.Active.GetGameObjectsOfType<SurvivalPortal>().Cast<SurvivalPortal>())
                {
                    if (portal.Active && portal != _winningPortal)
                    {
                        portal.Deactivate();
                    }
                }
                _activePortals.Clear();
                // Clearing NextWave lets the next reward fade-out pass its NextWave check and
                // prepare a fresh wave.
                NextWave = null;
            break;
            
            case FSM.StateStep.Tick:
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                // If the vote timer is still visible from the vote, it keeps counting down here
                // until the destructor hides it.
                if (hud.IsVoteTimerVisible)
                {
                    _timer -= deltaTime;
                    hud.SetVoteTimer(_timer, _timer / GameSettings.Singleton.SurvivalPortalMaxDuration);
                }

                bool allInactive = true;
                foreach (SurvivalPortal portal in Scene2d.Active.GetGameObjectsOfType<SurvivalPortal>().Cast<SurvivalPortal>())
                {
                    // A portal that is active but already closed does not hold up the transition.
                    // Only active, unclosed portals other than the winner do.
                    if (portal.Active && portal != _winningPortal && !portal.IsClosed)
                    {
                        allInactive = false;
                        break;
                    }
                }

                if (allInactive)
                {
                    _fsm.ChangeState((byte)SurvivalStates.DimensionControlPanelResultsMove);
                }
            break;
            
            case FSM.StateStep.Destructor:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.ToggleVoteTimer(false);
            break;
        }
    }
    
    /// <summary>
    /// Slides the winning portal horizontally to the camera's center X, keeping its Y and Z, over
    /// SurvivalRewardPortalMoveDuration. Meanwhile the playfield tint rises from 0 to 1 and the
    /// foreground fades out.
    /// </summary>
    public void StateDimensionControlPanelResultsMove(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
            {
                Scene2d.Active.SpawnerEnabled = false;
                
                Vector2 cameraCenter = Scene2d.Active.CurrentCamera.CenterPos;
                _rewardPortalMoveDestination = new(cameraCenter.X, _winningPortal.Position.Y, _winningPortal.Position.Z);
                _rewardPortalMoveOrigin = _winningPortal.Position;
                _timer = 0f;
            break;
            }
            
            case FSM.StateStep.Tick:
                _timer += deltaTime;
                // For example, with a 2 s duration, after 0.5 s timer01 is 0.25, giving a tint of
                // 0.25 and a foreground alpha of 0.75.
                float timer01 = (_timer / GameSettings.Singleton.SurvivalRewardPortalMoveDuration).Clamp(0f, 1f);

                SetPlayfieldTint(timer01);
                SetForegroundAlpha(1f - timer01, true);

                // Any easing direction other than In or Out, including InOut, uses EaseTo.
                switch (GameSettings.Singleton.SurvivalRewardPortalMoveEaseDirection)
                {
                    case EasingDirection.In:
                        _winningPortal.Position = _rewardPortalMoveOrigin.EaseInTo(_rewardPortalMoveDestination, _timer / GameSettings.Singleton.SurvivalRewardPortalMoveDuration,
                            GameSettings.Singleton.SurvivalRewardPortalMoveEaseType);
                        break;
                    case EasingDirection.Out:
                        _winningPortal.Position = _rewardPortalMoveOrigin.EaseOutTo(_rewardPortalMoveDestination, _timer / GameSettings.Singleton.SurvivalRewardPortalMoveDuration,
                            GameSettings.Singleton.SurvivalRewardPortalMoveEaseType);
                        break;
                    case EasingDirection.InOut:
                    default:
                        _winningPortal.Position = _rewardPortalMoveOrigin.EaseTo(_rewardPortalMoveDestination, _timer / GameSettings.Singleton.SurvivalRewardPortalMoveDuration,
                            GameSettings.Singleton.SurvivalRewardPortalMoveEaseType);
                        break;
                }

                // Only the host decides the move is over and broadcasts the close message to all
                // peers.
                if (_timer >= GameSettings.Singleton.SurvivalRewardPortalMoveDuration && NetworkManagerBase.Singleton.IsHost)
                {
                    SendMessageAll((int)GameNetworkMessageType.SurvivalDimensionControlPortalClose, null);
                }
            break;
            
            case FSM.StateStep.Destructor:
                // Snapping to the destination on exit makes the portal end exactly on target,
                // whatever the last eased step was.
                _winningPortal.Position = _rewardPortalMoveDestination;
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Deactivates the winning portal, then moves to the fade-out once the portal reports it is no
    /// longer active.
    /// </summary>
    public void StateDimensionControlPanelResultsClose(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;

                _winningPortal?.Deactivate();

                SetPlayfieldTint(1f);
                HideForeground();
            break;
            
            case FSM.StateStep.Tick:
                if (_winningPortal != null && !_winningPortal.Active)
                {
                    _fsm.ChangeState((byte)SurvivalStates.DimensionControlPanelResultsFadeOut);
                }
            break;
            
            case FSM.StateStep.Destructor:
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Transforms the winning portal and, on the host, waits for it to become inactive or absent.
    /// It then travels deeper or returns home according to the control panel selection.
    /// </summary>
    public void StateDimensionControlPanelResultsFadeOut(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;

                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                
                _activePortals.Clear();
                _winningPortal?.Transform();

                SetPlayfieldTint(1f);
                HideForeground();
            break;
            
            case FSM.StateStep.Tick:
                if (NetworkManagerBase.Singleton.IsHost && (_winningPortal == null || !_winningPortal.Active))
                {
                    // Any selection other than TravelDeeper leads to returning home.
                    if (_dimensionControlPanelSelection == SurvivalPortalType.TravelDeeper)
                    {
                        RequestTravelDeeper();
                    }
                    else RequestReturnHome();
                }
            break;
            
            case FSM.StateStep.Destructor:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.FinishLevelComplete();
                
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Ends the run successfully. The host clears the current dimension and broadcasts success,
    /// then every peer switches to the ending cutscene, followed by the survival results menu.
    /// </summary>
    public void StateReturnHome(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;
                
                SetPlayfieldTint(1f);
                HideForeground();

                if (NetworkManagerBase.Singleton.IsHost)
                {
                    GameInfo.Singleton.SurvivalInfo.CurrentDimension = null;
                    SendMessageAll((int)GameNetworkMessageType.SurvivalSuccess, new IntNetworkMessageExtraInfo(0), true, true);
                }
            break;
            
            case FSM.StateStep.Tick:
                // The next context and cutscene list are assigned on CutsceneContext before the
                // switch call, so they are in place when that context starts.
                CutsceneContext.NextContext = typeof(SurvivalResultsMenu).AssemblyQualifiedName;
                CutsceneContext.CutscenesToLoad = ["Cutscenes\\SurvivalStoryEnding"];
                ContextManager.Singleton.SwitchToContext(typeof(CutsceneContext).AssemblyQualifiedName, 1f, Color.Black);
                break;
            
            case FSM.StateStep.Destructor:
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Advances to the next dimension. Unless the current dimension has a final boss, a
    /// challenge-level message is shown and the wait is 2.5 s instead of 3 s. When the wait ends,
    /// local saves record the highest level and the host travels on.
    /// </summary>
    public void StateTravelDeeper(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
            {
                Scene2d.Active.SpawnerEnabled = false;
                
                Info.OnTravelDeeper();

                _timer = 3f;
                
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.IsInSurvivalFade = true;
                
                if (Info.CurrentDimension == null || !Info.CurrentDimension.HasFinalBoss)
                {
                    hud.ToggleChallengeLevelIncreasedMessage(true);
                    hud.FadeChallengeLevelIncreasedMessage(true);
                    // Worked timeline for 2.5 s: the message fades after 1.5 s, the HUD hides and
                    // the fade-in starts after 2 s, and travel happens at 2.5 s.
                    _timer = 2.5f;
                }

                SetPlayfieldTint(1f);
                HideForeground();
            break;
            }
            
            case FSM.StateStep.Tick:
                // The old value is captured before the decrement so that each crossing check below
                // fires once. Once _timer reaches zero it stops decreasing, so no crossing can
                // repeat.
                float oldTimer = _timer;
                if (_timer > 0f)
                {
                    _timer -= deltaTime;
                    if (_timer <= 0f)
                    {
                        foreach (PlayerInfo info in PlayerManager.Singleton.Players)
                        {
                            if (info.IsLocalPlayer)
                            {
                                SaveGame save = (SaveGame)info.Save;
                                // The recorded level is capped at SurvivalDimensionSkipLevelMax
                                // and never lowered. For example, with level 12 and a cap of 10, a
                                // previous 8 becomes 10, while a previous 11 stays 11.
                                save.HighestSurvivalLevel = Math.Max(save.HighestSurvivalLevel, Math.Min(Info.Level, GameSettings.Singleton.SurvivalDimensionSkipLevelMax));
                                // Saving is re-enabled and a save is requested so the new highest
                                // level is written.
                                save.SaveDisabled = false;
                                save.RequestSave = true;
                            }
                        }

                        if (NetworkManagerBase.Singleton.IsHost)
                        {
                            int tier = GetPortalTierFromReward(_winningPortal?.RewardType ?? SurvivalRewardType.Count);
                            // The tier of the portal that led here is stored before switching
                            // dimensions; with no winning portal, Count is used as the reward.
                            GameInfo.Singleton.SurvivalInfo.LastPortalTier = tier;

                            SurvivalDimensionInfo nextDimension = Info.SelectNextDimension();
                            TravelToDimension(nextDimension);
                        }
                    }
                }
                
                if (oldTimer > 1f && _timer <= 1f)
                {
                    MainHUD hud = Scene2d.Active.HUD as MainHUD;
                    hud.FadeChallengeLevelIncreasedMessage(false);
                }
                
                // A large frame step can cross both thresholds and zero at once. In that case
                // travel runs first in the same Tick, then the message fade, then the HUD hide and
                // fade-in.
                if (oldTimer > 0.5f && _timer <= 0.5f)
                {
                    Scene2d.Active.HideHUD = true;
                    ContextManager.Singleton.RequestFadeIn(0.5f);
                }
            break;
            
            case FSM.StateStep.Destructor:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.ToggleChallengeLevelIncreasedMessage(false);
                mainHUD.ToggleCrystalAcquiredMessage(false);

                mainHUD.IsInSurvivalFade = false;
                ResetPlayfieldTint();
            break;
        }
    }

    /// <summary>
    /// Puts the HUD into game-over mode and waits for every player to come to rest after being
    /// knocked out. On the host, a five-second timeout also ends the wait.
    /// </summary>
    public void StateGameOverPending(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                Scene2d.Active.SpawnerEnabled = false;
                Info.IsGameOverDone = false;
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.IsInSurvivalGameOver = true;

                _timer = 5f;
            break;
            
            case FSM.StateStep.Tick:
            {
                // With no players in the scene this stays true, so the state moves on at the first
                // Tick.
                bool koAtRestDone = true;
                foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>().Cast<Player>())
                {
                    if (player.IsKOAtRest == false) koAtRestDone = false;
                }

                _timer -= deltaTime;
                // Clients also count the timer down, but only the host acts on the timeout. A
                // client waits for the knocked-out players to come to rest or for state from the
                // host.
                if (koAtRestDone || (NetworkManagerBase.Singleton.IsHost && _timer <= 0f))
                {
                    _fsm.ChangeState((byte)SurvivalStates.GameOverMotesMoving);
                }
            break;
            }
            
            case FSM.StateStep.Destructor:
                MainHUD mainHUD = Scene2d.Active.HUD as MainHUD;
                mainHUD.IsInSurvivalGameOver = false;
            break;
        }
    }

    /// <summary>
    /// Every player turns into a light mote that flies into the spawn portal. Moves on once no
    /// mote is flying any more.
    /// </summary>
    public void StateGameOverMotesMoving(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>().Cast<Player>())
                {
                    // Players already in their game-over sequence are not restarted.
                    if (!player.IsSurvivalGameOverActive)
                    {
                        player.StartSurvivalGameOver();
                    }
                }
            break;

            case FSM.StateStep.Tick:
            {
                bool motesMoving = false;
                // Without a spawn portal no mote is updated, so the state moves on at the next
                // Tick.
                if (_activeSpawnPortal != null)
                {
                    // The motes aim 16 units along -Z from the portal's spawn position.
                    Vector3 target = _activeSpawnPortal.SpawnPosition + Vector3.UnitZ * -16f;
                    foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>().Cast<Player>())
                    {
                        // A single player reporting true keeps the state waiting another frame.
                        if (player.UpdateSurvivalGameOver(deltaTime, _activeSpawnPortal, target))
                        {
                            motesMoving = true;
                        }
                    }
                }

                if (!motesMoving)
                {
                    _fsm.ChangeState((byte)SurvivalStates.GameOverPortalClosing);
                }
            break;
            }
        }
    }

    /// <summary>
    /// The spawn portal closes behind the motes.
    /// </summary>
    public void StateGameOverPortalClosing(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
                // Any player still in the game-over sequence is stopped before the portal closes.
                foreach (Player player in Scene2d.Active.GetGameObjectsOfType<Player>().Cast<Player>())
                {
                    if (player.IsSurvivalGameOverActive)
                    {
                        player.StopSurvivalGameOver();
                    }
                }
                _activeSpawnPortal?.Deactivate();
                // The closing wait is a fixed one second, set by the constant below.
                _timer = GAME_OVER_PORTAL_CLOSING_DURATION;
            break;

            case FSM.StateStep.Tick:
                _timer -= deltaTime;
                if (_timer <= 0f)
                {
                    _fsm.ChangeState((byte)SurvivalStates.GameOverDimensionCollapse);
                }
            break;
        }
    }

    /// <summary>
    /// The dimension collapses on the HUD. When it is over, IsGameOverDone lets MainHUD end the
    /// game.
    /// </summary>
    public void StateGameOverDimensionCollapse(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default: return;
            case FSM.StateStep.Constructor:
            {
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                // The collapse is started on the HUD, and Tick keeps updating it every frame, even
                // after the timer has expired.
                hud.StartSurvivalPortalCollapse();
                _timer = GAME_OVER_COLLAPSE_DURATION;
            break;
            }

            case FSM.StateStep.Tick:
            {
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.UpdateSurvivalPortalCollapse();
                // IsGameOverDone is set once, on the frame the two seconds run out. This state has
                // no transition of its own, so it stays here until something else changes it.
                if (_timer > 0f)
                {
                    _timer -= deltaTime;
                    if (_timer <= 0f)
                    {
                        Info.IsGameOverDone = true;
                    }
                }
            break;
            }

            case FSM.StateStep.Destructor:
            {
                MainHUD hud = Scene2d.Active.HUD as MainHUD;
                hud.StopSurvivalPortalCollapse();
            break;
            }
        }
    }

    /// <summary>
    /// Durations in seconds, used as the starting _timer values of the portal-closing and collapse
    /// states.
    /// </summary>
    private const float GAME_OVER_PORTAL_CLOSING_DURATION = 1f;
    private const float GAME_OVER_COLLAPSE_DURATION = 2f;
}
