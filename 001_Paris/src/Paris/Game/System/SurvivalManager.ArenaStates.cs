/*
 * Runs the host-side survival-mode flow between arenas and the per-state logic of the survival
 * state machine. Rewards, portal openings and game-over are broadcast to every peer with
 * SendMessageAll, and the host makes the random choices through WaveRandomizer. The state methods
 * share _timer, the active camera block and the spawn portal, so each constructor resets the
 * fields its tick reads. A round goes from Syncing through NewDimensionIntro or Pending, then
 * SpawnIn, PreArena (skipped for boss blocks), Arena and CelebrationPending. Each state handler
 * splits its work by FSM.StateStep: Constructor on entry, Tick each frame and Destructor on exit.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.Triggers;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paris.Game.System;

public partial class SurvivalManager : ParisObject
{
  /// <summary>
  /// Turns a chosen reward into a network message, so its effect is applied by whatever handles
  /// that message on each peer.
  /// </summary>
  public void ApplyReward(SurvivalRewardType reward)
  {
    // Only the host may call this, because the random picks below must happen in one place and
    // then be broadcast.
    Assert.Throw(NetworkManagerBase.Singleton.IsHost, "For host only");

    switch (reward)
    {
      case SurvivalRewardType.PartyPizza:
        SendMessageAll((byte)GameNetworkMessageType.SurvivalPartyPizza, null);
        break;

      case SurvivalRewardType.NinjaPizza:
        SendMessageAll((byte)GameNetworkMessageType.SurvivalNinjaPizza, null);
        break;

      case SurvivalRewardType.PowerPizza:
        SendMessageAll((byte)GameNetworkMessageType.SurvivalPowerPizza, null);
        break;

      // Perk rewards are a contiguous enum range mapped onto pickup IDs starting at 3: PerkVampire
      // gives 3, the next member gives 4, and so on up to PerkHealthier.
      case >= SurvivalRewardType.PerkVampire and <= SurvivalRewardType.PerkHealthier:
        int pickupID = 3 + (reward - SurvivalRewardType.PerkVampire);
        SendMessageAll((byte)GameNetworkMessageType.SurvivalPerk, new IntNetworkMessageExtraInfo(pickupID));
        break;

      // A boss transformation goes to one player; iconIndex is the reward's offset from
      // BossTransformationRocksteady.
      case >= SurvivalRewardType.BossTransformationRocksteady and <= SurvivalRewardType.BossTransformationShredder:
        int iconIndex = (int)reward - (int)SurvivalRewardType.BossTransformationRocksteady;
        List<byte> validPlayerIDs = new List<byte>();
        // Eligible players are alive and not already mutated; anyone else is dropped from the
        // history of past picks so that they no longer block the rotation.
        foreach (GamePlayerInfo pinfo in PlayerManager.Singleton.Players)
        {
          Player p = (Player)Scene2d.Active.GetPlayer(pinfo);
          if (pinfo != null && p != null && !p.IsDead && !p.IsMutationApplied)
          {
            validPlayerIDs.Add(pinfo.PlayerID);
          }
          else
          {
            _pastPlayerMutationSelectedIDs.Remove(pinfo.PlayerID);
          }
        }

        if (validPlayerIDs.Count > 0)
        {
          int index = ParisMath.GetRandom(WaveRandomizer, 0, validPlayerIDs.Count - 1);
          int playerID = validPlayerIDs[index];

          // With more than one candidate, players not picked before are preferred. Example: valid
          // {0,1}, history [0] gives 1; with history [0,1] nobody is fresh, so the history is
          // cleared, the last pick (1) is excluded, and 0 is chosen.
          if (validPlayerIDs.Count > 1)
          {
            List<byte> notPastPlayers = new List<byte>(validPlayerIDs);
            foreach (var playerEntry in _pastPlayerMutationSelectedIDs)
            {
              notPastPlayers.Remove(playerEntry);
            }

            if (notPastPlayers.Count > 0)
            {
              index = ParisMath.GetRandom(WaveRandomizer, 0, notPastPlayers.Count - 1);
              playerID = notPastPlayers[index];
            }
            else if (_pastPlayerMutationSelectedIDs.Count > 0)
            {
              byte lastPlayer = _pastPlayerMutationSelectedIDs[_pastPlayerMutationSelectedIDs.Count - 1];
              _pastPlayerMutationSelectedIDs.Clear();
              validPlayerIDs.Remove(lastPlayer);
              index = ParisMath.GetRandom(WaveRandomizer, 0, validPlayerIDs.Count - 1);
              playerID = validPlayerIDs[index];
            }
          }

          // The history keeps each player ID at most once, in the order they were first picked, so
          // its last entry is the most recent new pick.
          if (!_pastPlayerMutationSelectedIDs.Contains((byte)playerID))
          {
            _pastPlayerMutationSelectedIDs.Add((byte)playerID);
          }

          // It's the Chef's Pizza
          SendMessageAll((byte)GameNetworkMessageType.SurvivalMutation, new IntNetworkMessageExtraInfo(iconIndex | (playerID << 8)));
        }
        break;
    }
  }

  /// <summary>
  /// Switches the state machine straight away; the ReturnHome state's own handler does the rest.
  /// </summary>
  public void RequestReturnHome()
  {
    _fsm.ChangeState((byte)SurvivalStates.ReturnHome);
  }

  public void RequestTravelDeeper()
  {
    _fsm.ChangeState((byte)SurvivalStates.TravelDeeper);
  }

  /// <summary>
  /// Picks two of the active camera block's portal spots at random, resets them, assigns each a
  /// type and reward, and broadcasts the result. The shuffled list needs at least two portals,
  /// since the first two entries are read directly.
  /// </summary>
  private void GeneratePortals(SurvivalPortalCategory category, bool fromCutscene)
  {
    var camBlock = _activeCamBlock;
    _cameraBlockInfos.TryGetValue(camBlock, out var camBlockInfo);

    var poses = camBlockInfo.Portals;
    poses.Shuffle(WaveRandomizer);

    foreach (SurvivalPortal pose in poses)
    {
      // Every spot is switched off first, so only the two chosen below can remain in use.
      pose.Active = false;
    }

    _activePortals.Clear();

    for (int i = 0; i < 2; ++i)
    {
      SurvivalPortal po = poses[i];

      po.Reset();

      _activePortals.Add(po);
    }

    Guid[] ids = new Guid[_activePortals.Count];
    SurvivalPortalType[] types = new SurvivalPortalType[_activePortals.Count];
    SurvivalRewardType[] rewards = new SurvivalRewardType[_activePortals.Count];
    // _currentRewards is rebuilt here and lets later portals see the rewards already given to
    // earlier ones.
    _currentRewards.Clear();

    for (int i = 0; i< _activePortals.Count; ++i)
    {
      SurvivalPortal po = _activePortals[i];

      ids[i] = po.Id;

      switch (category)
      {
        case SurvivalPortalCategory.Reward:
          types[i] = SurvivalPortalType.Reward;
          rewards[i] = SelectReward();

          // With the Chef perk active, PartyPizza is swapped for crystal shards: the first swap
          // gives CrystalShardsSmall, and a second portal swapped in the same batch gets
          // CrystalShardsMed instead, so the two portals differ.
          if (rewards[i] == SurvivalRewardType.PartyPizza && Info.IsPerkActive((int)Player.StatusEffectTypes.Chef))
          {
            if (_currentRewards.Contains(SurvivalRewardType.CrystalShardsSmall))
            {
              rewards[i] = SurvivalRewardType.CrystalShardsMed;
            }
            else
            {
              rewards[i] = SurvivalRewardType.CrystalShardsSmall;
            }
          }

          _currentRewards.Add(rewards[i]);
          break;

        case SurvivalPortalCategory.Dimension:
          if (_activePortals.Count == 2)
          {
            // The portal further left becomes ReturnHome and the other TravelDeeper; if both share
            // the same X, neither test is true and both become TravelDeeper.
            if ((po == _activePortals[0] && po.Position.X < _activePortals[1].Position.X) ||
            (po == _activePortals[1] && po.Position.X < _activePortals[0].Position.X))
            {
              types[i] = SurvivalPortalType.ReturnHome;
            }
            else
            {
              types[i] = SurvivalPortalType.TravelDeeper;
            }

            // Dimension portals carry SurvivalRewardType.Count rather than a real reward.
            rewards[i] = SurvivalRewardType.Count;
          }

          break;
      }
    }

    // The three arrays stay index-aligned, so entry i in each describes the same portal.
    SendMessageAll((byte)GameNetworkMessageType.SurvivalPortalOpen, new SurvivalPortalOpenExtraInfo(category, ids, types, rewards, fromCutscene));
  }

  /// <summary>
  /// Maps a portal category to the state that runs its vote; any other category throws.
  /// </summary>
  private void StartPortalVote(SurvivalPortalCategory category)
  {
    switch (category)
    {
      case SurvivalPortalCategory.Reward:
        _fsm.ChangeState((byte)SurvivalStates.RewardPortal);
        break;

      case SurvivalPortalCategory.Dimension:
        _fsm.ChangeState((byte)SurvivalStates.DimensionControlPanel);
        break;

      default:
        Fail.Throw("Unsupported");
        break;
    }
  }

  /// <summary>
  /// Sums the vote lists of the active portals; a return of 0 means nobody has voted.
  /// </summary>
  private int GetTotalVotes()
  {
    int totalVotes = 0;

    foreach (SurvivalPortal po in _activePortals)
    {
      totalVotes += po.Votes.Count;
    }

    return totalVotes;
  }

  /// <summary>
  /// True only when every active portal has as many votes as the first one, so 1–1 counts as tied
  /// and 2–1 does not.
  /// </summary>
  private bool IsVoteTied()
  {
    int firstPlayerVotes = _activePortals[0].Votes.Count;

    foreach (SurvivalPortal po in _activePortals)
    {
      int votes = po.Votes.Count;
      if (po != _activePortals[0] && firstPlayerVotes != votes)
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Returns null when nobody voted or the vote is tied, leaving it to the caller to decide what
  /// happens then.
  /// </summary>
  private SurvivalPortal GetVoteWinner()
  {
    int totalVotes = GetTotalVotes();
    bool isTied = IsVoteTied();

    SurvivalPortal winner = null;

    // Pick a winner
    if (totalVotes > 0 && !isTied)
    {
      int highestVotes = 0;

      foreach (SurvivalPortal po in _activePortals)
      {
        int votes = po.Votes.Count;
        // The strict comparison keeps the first portal with the top count; this only matters when
        // more than two portals exist and the two leaders are equal.
        if (votes > highestVotes)
        {
          highestVotes = votes;
          winner = po;
        }
      }
    }

    return winner;
  }

  /// <summary>
  /// Once enough crystal shards have been gathered, the crystal-acquired message is sent instead of
  /// the plain close, so the two outcomes are mutually exclusive.
  /// </summary>
  private void FinishRewardPortal()
  {
    Assert.Throw(NetworkManagerBase.Singleton.IsHost, "For host only");

    if (Info.CrystalShardCount >= Info.CrystalShardsRequired)
    {
      SendMessageAll((byte)GameNetworkMessageType.SurvivalCrystalAcquired, null);
    }
    else
    {
      SendMessageAll((byte)GameNetworkMessageType.SurvivalRewardPortalClose, null);
    }
  }

  /// <summary>
  /// With players left, game-over is broadcast so peers run it together; with none, this instance
  /// disconnects, clears survival data and kids mode, and returns to the main menu.
  /// </summary>
  public void StartGameOver()
  {
    if (PlayerManager.Singleton.Players.Count > 0)
    {
      SendMessageAll((byte)GameNetworkMessageType.SurvivalStartGameOver, null);
    }
    else
    {
      NetworkManagerBase.Singleton.Disconnect(false);

      GameInfo.Singleton.ResetSurvival();
      GameInfo.Singleton.SurvivalInfo.KidsMode = false;
      ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1, Color.Black, false, true);
    }
  }

  public void StateInactive(FSM.StateStep stateStep, float deltaTime)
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

  public void StateLoading(FSM.StateStep stateStep, float deltaTime)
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

  /// <summary>
  /// Waits for the host to finish loading the dimension; clients only leave this state when the
  /// host's broadcast moves them on.
  /// </summary>
  public void StateSyncing(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Tick:
        if (NetworkManagerBase.Singleton.IsHost)
        {
          // Called on every tick while the host stays in Syncing, not once on entry.
          OnDimensionLoaded();
        }
        break;

      case FSM.StateStep.Destructor:
        // NewDimensionIntro and Pending start their own, longer fade-ins, so the quick 0.5 second
        // fade here is used only for other next states.
        if (_fsm.NextState != (byte)SurvivalStates.NewDimensionIntro &&
            _fsm.NextState != (byte)SurvivalStates.Pending)
        {
          ContextManager.Singleton.RequestFadeIn(0.5f);
        }

        _needsToStartFadedOut = false;
        break;
    }
  }

  /// <summary>
  /// Runs in two phases: a fade-in lasting the wait duration, then, for a new dimension, a display
  /// of its name for the display duration before moving to Pending.
  /// </summary>
  public void StateNewDimensionIntro(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        // The spawner stays off through the intro so no enemies appear while the screen is fading.
        Scene2d.Active.SpawnerEnabled = false;
        _timer = GameSettings.Singleton.SurvivalNewDimensionWaitDuration;

        ContextManager.Singleton.RequestFadeIn(GameSettings.Singleton.SurvivalNewDimensionWaitDuration);
        _needsToStartFadedOut = false;

        var hudIn = Scene2d.Active.HUD as MainHUD;
        hudIn.IsInSurvivalFade = true;
        break;

      case FSM.StateStep.Tick:
        float prevTimer = _timer;
        _timer -= deltaTime;

        if (_timer <= 0)
        {
          // _isNewDimension doubles as the phase flag; clearing it after the name is shown makes
          // the next timer expiry go to Pending. If it was false on entry, the first expiry goes
          // straight to Pending.
          if (_isNewDimension)
          {
            var hudUp = Scene2d.Active.HUD as MainHUD;
            hudUp.ToggleDimensionMessage(true);
            hudUp.SetDimensionName(new LocID("mnuDimension" + Info.CurrentDimension.Name));

            hudUp.FadeDimensionName(true);
            hudUp.IsInSurvivalFade = false;

            _timer = GameSettings.Singleton.SurvivalNewDimensionDisplayDuration;
            _isNewDimension = false;
          }
          else
          {
            _fsm.ChangeState((byte)SurvivalStates.Pending);
          }
        }

        // Starts fading the name out as the remaining time crosses 0.5 seconds; comparing against
        // prevTimer makes this fire on one tick only.
        if (!_isNewDimension && prevTimer > 0.5f && _timer <= 0.5f)
        {
          var hudFadeOut = Scene2d.Active.HUD as MainHUD;
          hudFadeOut.FadeDimensionName(false);
        }
        break;

      case FSM.StateStep.Destructor:
        // Clears the HUD and flag however the state is left, so an interrupted intro leaves no
        // name on screen.
        var hudExit = Scene2d.Active.HUD as MainHUD;
        hudExit.ToggleDimensionMessage(false);
        hudExit.IsInSurvivalFade = false;
        _isNewDimension = false;
        break;
    }
  }

  public void StatePending(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        Scene2d.Active.SpawnerEnabled = false;

        // Alternates the track on each entry. Coming from the intro forces the flag false, so the
        // next Pending entry flips it to true and plays the alt track, and the one after plays the
        // normal track again.
        _playAltTrack = !_playAltTrack;

        // The intro already faded in, so fade and music are started here only when Pending is
        // entered from elsewhere.
        if (_fsm.PreviousState != (byte)SurvivalStates.NewDimensionIntro)
        {
          ContextManager.Singleton.RequestFadeIn(GameSettings.Singleton.SurvivalArenaPendingDuration);
          _needsToStartFadedOut = false;

          var hudIn = Scene2d.Active.HUD as MainHUD;
          hudIn.IsInSurvivalFade = true;

          // The alt track is used only when the dimension defines one; otherwise the normal music
          // plays even on alternate rounds.
          bool playAltMus = !string.IsNullOrEmpty(GameInfo.Singleton.SurvivalInfo.CurrentDimension.MusicAlt) && _playAltTrack;

          if (playAltMus)
          {
            AudioManager.Singleton.PlayMusic(
              GameInfo.Singleton.SurvivalInfo.CurrentDimension.MusicAlt,
              GameInfo.Singleton.SurvivalInfo.CurrentDimension.MusicAltIntro, true, false);
          }
          else
          {
            AudioManager.Singleton.PlayMusic(
              GameInfo.Singleton.SurvivalInfo.CurrentDimension.Music,
              GameInfo.Singleton.SurvivalInfo.CurrentDimension.MusicIntro, true, false);
          }
        }
        else
        {
          _playAltTrack = false;
        }

        // If the screen is still dark or darkening, the HUD is kept in survival-fade mode.
        if (ContextManager.Singleton.Fadestate == FadeState.FadedOut ||
            ContextManager.Singleton.Fadestate == FadeState.FadingOut)
        {
          var hudOut = Scene2d.Active.HUD as MainHUD;
          hudOut.IsInSurvivalFade = true;
        }

        _timer = GameSettings.Singleton.SurvivalArenaPendingDuration;
        break;

      case FSM.StateStep.Tick:
        // While the SurvivalTest1 cheat is active the countdown is frozen, holding the game in
        // Pending.
        if (CheatManager.Singleton.IsActive((int)CheatType.SurvivalTest1))
        {
          break;
        }

        _timer -= deltaTime;

        if (_timer <= 0)
        {
          _fsm.ChangeState((byte)SurvivalStates.SpawnIn);
        }
        break;

      case FSM.StateStep.Destructor:
        var hud = Scene2d.Active.HUD as MainHUD;
        hud.IsInSurvivalFade = false;
        break;
    }
  }

  /// <summary>
  /// Runs three phases: wait for the spawn portal to open, keep it open for a fixed time and then
  /// deactivate it, and finally wait for the intro cutscene and any mutation morph before starting
  /// the fight.
  /// </summary>
  public void StateSpawnIn(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        Scene2d.Active.SpawnerEnabled = false;

        Assert.Throw(_activeSpawnPortal != null, "No active spawn portal");
        if (_activeSpawnPortal != null)
        {
          _activeSpawnPortal.Active = true;
          _activeSpawnPortal.Reset();
          // The portal tier comes from the last chosen reward, so each peer opens the spawn portal
          // matching the previous vote.
          _activeSpawnPortal.SetTier(GetPortalTierFromReward(Info.LastReward));
          _activeSpawnPortal.Open(false, false);
        }

        // Zeroing these makes the first tick start from the open-wait phase with no portals
        // generated.
        _spawnPortalTimer = 0;
        _spawnInEndedCutscene = false;
        _generatedPortals = false;
        _generatedPortalsFromCutscene = false;

        Assert.Throw(_activeCamBlock != null, "No active cam block");
        break;

      case FSM.StateStep.Tick:
        Assert.Throw(_activeSpawnPortal != null, "No active spawn portal");

        if (_activeSpawnPortal == null || _activeCamBlock == null)
        {
          break;
        }

        // A timer of exactly 0 marks the first phase; setting it below marks the countdown, so the
        // host triggers the block and intro wave only once.
        if (_activeSpawnPortal.IsOpen && _spawnPortalTimer == 0)
        {
          if (NetworkManagerBase.Singleton.IsHost)
          {
            if (_activeCamBlockSequencer != null)
            {
              _activeCamBlockSequencer.Active = true;
            }
            else
            {
              _activeCamBlock.TriggerBlock();
            }

            // The block is held under manual control during the intro and handed back to automatic
            // control when Arena starts.
            _activeCamBlock.IsManagedManually = true;
            Assert.Throw(_activeCamBlock.IntroWave != null, "Bad wave setup for manually managed cam block: " + _activeCamBlock.Name);

            _activeCamBlock.ForceStartIntroWave();
          }

          _spawnPortalTimer = GameSettings.Singleton.SurvivalSpawnPortalOpenDuration;
        }
        else if (_spawnPortalTimer > 0)
        {
          _spawnPortalTimer -= deltaTime;
          if (_spawnPortalTimer <= 0)
          {
            _activeSpawnPortal.Deactivate();
          }
        }
        else if (_activeSpawnPortal.IsClosed || !_activeSpawnPortal.Active)
        {
          if (_spawnIntroCutscenePlayer.IsDone)
          {
            // The first tick after the cutscene ends only signals spawn-in and starts the
            // foreground fade; the morph check waits for the next tick.
            if (!_spawnInEndedCutscene)
            {
              Info.OnSpawnedIn();

              EnableForegroundFadeIn();
              _spawnInEndedCutscene = true; // skip mutation morph check
              break;
            }

            // Wait for mutation morph
            PlayerInfo mutationPlayerToWaitFor = Info.SpawningMutationPlayerID != 255 ?
              PlayerManager.Singleton.GetPlayerByID(Info.SpawningMutationPlayerID) :
              null;

            Player p = (Player)Scene2d.Active.GetPlayer(mutationPlayerToWaitFor);

            UpdateForegroundFadeIn(deltaTime);

            // Moves on once no player is being waited for, or their mutation is applied and its
            // morph delay is over; boss blocks skip PreArena.
            if (p == null || p.IsMutationApplied && !p.IsMutationMorphDelayActive)
            {
              if (_activeCamBlock.HasSurvivalBoss)
              {
                _fsm.ChangeState((byte)SurvivalStates.Arena);
              }
              else
              {
                _fsm.ChangeState((byte)SurvivalStates.PreArena);
              }
            }
          }
        }
        break;

      case FSM.StateStep.Destructor:
        // Resets the mutating player to 255 so a later spawn-in does not wait for the same player.
        Info.SpawningMutationPlayerID = 255;

        EnableForegroundFadeIn();
        break;
    }
  }

  /// <summary>
  /// Gives a short lead-in with the spawner on, counting _timer up to the pre-arena duration before
  /// the fight proper.
  /// </summary>
  public void StatePreArena(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        Scene2d.Active.SpawnerEnabled = true;
        EnableForegroundFadeIn();
        _timer = 0;
        _generatedPortals = false;
        _generatedPortalsFromCutscene = false;
        break;

      case FSM.StateStep.Tick:
        UpdateForegroundFadeIn(deltaTime);
        _timer += deltaTime;

        if (_timer >= GameSettings.Singleton.SurvivalPreArenaDuration)
        {
          _fsm.ChangeState((byte)SurvivalStates.Arena);
        }
        break;
    }
  }

  /// <summary>
  /// Runs the fight itself, including the GO banner and whichever arena modifier is active.
  /// </summary>
  public void StateArena(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        Scene2d.Active.SpawnerEnabled = true;
        EnableForegroundFadeIn();

        Assert.Throw(_activeCamBlock != null, "No active cam block");
        if (_activeCamBlock != null)
        {
          _activeCamBlock.IsManagedManually = false;
        }
        _timer = 0;

        // A state entered through a game sync does not count as a new arena.
        if (!_startedFromGameSync)
        {
          Info.ArenaCount++;
        }

        MainHUD hud = Scene2d.Active.HUD as MainHUD;

        // Start GO
        if (_fsm.PreviousState == (byte)SurvivalStates.PreArena)
        {
          _timer = 1;
          hud.ToggleGoMessage(true);
        }

        hud.ShowSurvivalArenaModifier(Info.ActiveModifier);
        Info.OnArenaStart();

        switch (Info.ActiveModifier)
        {
          case SurvivalInfo.ArenaModifier.MissileAttacks:
            _missileAttackTimer = GameSettings.Singleton.SurvivalMissileAttackInitialCooldown;
            break;

          case SurvivalInfo.ArenaModifier.StrongWinds:
            // Wind direction starts from shard-count parity and is flipped before the first gust:
            // 4 shards gives 1, so the first gust blows toward negative X.
            _strongWindDirection = Info.CrystalShardCount % 2 == 0 ? 1 : -1;
            _strongWindSpeed = 0;
            _strongWindCooldownTimer = GameSettings.Singleton.SurvivalStrongWindInitialCooldown;
            _strongWindDurationTimer = 0;
            _strongWindIntroTimer = 0;
            break;
        }

        _generatedPortals = false;
        _generatedPortalsFromCutscene = false;
        break;

      case FSM.StateStep.Tick:
        UpdateForegroundFadeIn(deltaTime);

        if (_activeCamBlock != null)
        {
          // Re-applied each tick so the SurvivalTest1 cheat can keep the block under manual
          // control.
          _activeCamBlock.IsManagedManually = CheatManager.Singleton.IsActive((int)CheatType.SurvivalTest1);
        }

        if (_timer > 0)
        {
          _timer -= deltaTime;

          if (_timer <= 0)
          {
            MainHUD hudGo = Scene2d.Active.HUD as MainHUD;
            hudGo.ToggleGoMessage(false);
          }
        }

        switch (Info.ActiveModifier)
        {
          case SurvivalInfo.ArenaModifier.MissileAttacks:
            {
              // Only the host spawns missiles and then broadcasts each one, so peers do not spawn
              // duplicates.
              if (NetworkManagerBase.Singleton.IsHost)
              {
                _missileAttackTimer -= deltaTime;
                if (_missileAttackTimer <= 0)
                {
                  // Each volley draws a random missile count from the setting's range; the first
                  // missile fires on the next pass because the spawn timer starts at 0.
                  _missileSpawnCount = GameSettings.Singleton.SurvivalMissileAttackCount.GetRandomInt();
                  _missileSpawnTimer = 0;
                  _missileAttackTimer = GameSettings.Singleton.SurvivalMissileAttackCooldown;
                }

                if (_missileSpawnCount > 0)
                {
                  _missileSpawnTimer -= deltaTime;
                  if (_missileSpawnTimer <= 0)
                  {
                    --_missileSpawnCount;

                    Vector2 fieldPos = Scene2d.Active.CurrentCamera.CenterPos;
                    // Missiles start at the camera centre at height 999 and travel along the Z
                    // axis.
                    Vector3 spawnPos = new Vector3(fieldPos, 999f);
                    Vector3 dir = Vector3.UnitZ;

                    Projectile p = Projectile.Spawn(null, _missileAttack, spawnPos, dir, null);
                    SendMessageAll((byte)GameNetworkMessageType.SurvivalMissileSpawned, new ProjectileSpawnedExtraInfo(p.Id, _missileAttack, spawnPos, dir, p.ObjectsToIgnore, p.Userdata));

                    // Adding the delay, rather than assigning it, keeps the spacing steady when a
                    // frame overshoots.
                    _missileSpawnTimer += GameSettings.Singleton.SurvivalMissileAttackSpawnDelay;
                  }
                }
              }
            }
            break;

          case SurvivalInfo.ArenaModifier.StrongWinds:
            // Alternates between a cooldown and a gust; each new gust reverses direction and
            // begins with an intro while the duration also counts down.
            if (_strongWindCooldownTimer > 0)
            {
              _strongWindCooldownTimer -= deltaTime;
              if (_strongWindCooldownTimer <= 0)
              {
                _strongWindDurationTimer = GameSettings.Singleton.SurvivalStrongWindDuration;
                _strongWindSpeed = 0;
                _strongWindDirection *= -1;

                Info.StartStrongWindsIntro(_strongWindDirection > 0);
                _strongWindIntroTimer = GameSettings.Singleton.SurvivalStrongWindIntroDuration;
              }
            }
            else
            {
              _strongWindDurationTimer -= deltaTime;
              if (_strongWindDurationTimer <= 0)
              {
                _strongWindSpeed = 0;
                _strongWindCooldownTimer = GameSettings.Singleton.SurvivalStrongWindCooldown;

                Info.StopStrongWinds();
              }
              else
              {
                // Speed ramps up by acceleration times deltaTime and stops at the maximum, and
                // every character gets it as a passive push along X.
                _strongWindSpeed = Math.Min(_strongWindSpeed + GameSettings.Singleton.SurvivalStrongWindAcceleration * deltaTime, GameSettings.Singleton.SurvivalStrongWindSpeed);

                foreach (Character c in Scene2d.Active.GetGameObjectsOfType<Character>())
                {
                  c.BodyComponent.PlayfieldPassiveSpeed = _strongWindDirection * _strongWindSpeed * Vector3.UnitX;
                }
              }
            }

            // The intro timer runs alongside the gust; when it expires the gust is announced as
            // started in the same direction.
            if (_strongWindIntroTimer > 0)
            {
              _strongWindIntroTimer -= deltaTime;

              if (_strongWindIntroTimer <= 0)
              {
                Info.StartStrongWinds(_strongWindDirection > 0);
              }
            }
            break;
        }
        break;

      case FSM.StateStep.Destructor:
        // Kill cheats safety and reset cam block 
        if (CheatManager.Singleton.IsActive((int)CheatType.SurvivalTest1) && _activeCamBlock != null)
        {
          _activeCamBlock.IsManagedManually = false;
        }

        Info.OnArenaStop();

        MainHUD hudExit = Scene2d.Active.HUD as MainHUD;
        hudExit.ToggleGoMessage(false);
        hudExit.HideSurvivalArenaModifier();
        break;
    }
  }

  /// <summary>
  /// Waits briefly before the celebration, using a short 0.2 second delay when the portals were
  /// generated from a cutscene and the configured delay otherwise.
  /// </summary>
  public void StateCelebrationPending(FSM.StateStep stateStep, float deltaTime)
  {
    switch (stateStep)
    {
      case FSM.StateStep.Constructor:
        Scene2d.Active.SpawnerEnabled = true;
        EnableForegroundFadeIn();
        _timer = _generatedPortalsFromCutscene ? 0.2f : GameSettings.Singleton.SurvivalPendingCelebrationDuration;
        break;

      case FSM.StateStep.Tick:
        UpdateForegroundFadeIn(deltaTime);

        // The timer check stops a second state change once the timer has run out.
        if (_timer > 0)
        {
          _timer -= deltaTime;

          if (_timer <= 0)
          {
            _fsm.ChangeState((byte)SurvivalStates.Celebration);
          }
        }
        break;
    }
  }
}
