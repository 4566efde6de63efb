/*
 * Chooses, prepares and starts survival arena waves, and draws the reward given between them. On
 * the host, PrepareNextWave turns a portal tier (from GetPortalTierFromReward) into a wave type
 * and draws a matching wave from a shuffled per-dimension pool through SelectNextWave and
 * CanSelectWave. It then picks a background group that avoids recent ones, broadcasts
 * SurvivalWaveStart with shuffled spawn positions, and stores the wave in NextWave. StartWave
 * resolves the wave's camera block, activates its group members and background, resets the camera
 * and retargets the spawn intro cutscene; on the host it also rolls and broadcasts an arena
 * modifier before changing the state machine. Shared state includes _wavesAvailable,
 * _lastActivatedWave, _chanceBossBattle, _recentBackgroundGroups and _activeWaveMembers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Playfield;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Helper;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using static CalteRia.System.Popup;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.Triggers;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.System
{
    public partial class SurvivalManager : ParisObject
    {
		/// <summary>
		/// When _DEBUG_requireWaveWithSpikes is set, a wave qualifies only if some member of one of
		/// its camera block's wave groups resolves to an ExpandableHazard. The first match clears
		/// the flag, so later calls use the normal rule, which rejects just the wave activated last
		/// so one wave never runs twice in a row.
		/// </summary>
		private bool CanSelectWave(SurvivalWaveInfo wave)
		{
			if (_DEBUG_requireWaveWithSpikes)
			{
				var scene = Scene2d.Active;
				var camBlock = FindCameraBlockForWave(wave);
				if (scene != null && camBlock != null)
				{
					foreach (WaveInfo waveInfo in camBlock.Waves)
					{
						var group = waveInfo.Group.GetGroup();
						if (group != null)
						{
							foreach (var member in group.Members)
							{
								var gameObject = scene.Registry.ResolveAs<ExpandableHazard>(member.Key);
								if (gameObject != null)
								{
									_DEBUG_requireWaveWithSpikes = false;
									return true;
								}
							}
						}
					}
				}
				// In this mode, a missing scene or camera block also rejects the wave.
				return false;
			}

			if (_lastActivatedWave != null && wave == _lastActivatedWave)
            {
                return false;
            }

            return true;
		}

        /// <summary>
        /// safeCount starts at 3 and is pre-decremented, so the loop body runs at most twice (2
        /// &gt; 0, 1 &gt; 0, then 0 stops). The first pass may use leftovers in the pool; if they
        /// hold no match, the pool is cleared and the second pass refills it. Returns null if
        /// neither pass finds a selectable wave of the requested type.
        /// </summary>
        private SurvivalWaveInfo SelectNextWave(SurvivalWaveType waveType)
		{
			int safeCount = 3;
			while (--safeCount > 0)
			{
				if (_wavesAvailable.Count == 0)
				{
					_wavesAvailable.AddRange(SurvivalWaveList.Singleton.GetWavesByDimensionID(Info.CurrentDimension.Name));
					_wavesAvailable.Shuffle(WaveRandomizer);

					// Do we have any waves that we can roll?
					int numRollableWaves = 0;
					foreach (SurvivalWaveInfo wave in _wavesAvailable)
					{
						if (CanSelectWave(wave))
						{
							numRollableWaves++;
						}
					}

					// Example: if the dimension has only one wave and it was just played, every
					// entry fails CanSelectWave, and the selection would stay blocked without this
					// reset.
					if (numRollableWaves == 0)
					{
                        // We either:
						//   A) had to roll multiple times, or
						//   B) no more to choose from, so reset everything by going in here.
						_lastActivatedWave = null;
                    }
				}

				// The pool is shuffled, so taking the last matching entry is a random pick of that
				// type; removing it keeps it from being drawn again until the pool is refilled.
				for (int i = _wavesAvailable.Count - 1; i >= 0; i--)
				{
					SurvivalWaveInfo wave = _wavesAvailable[i];
					if (wave.WaveType == waveType)
					{
						if (CanSelectWave(wave))
						{
							_wavesAvailable.RemoveAt(i);
							return wave;
						}
					}
				}
				// Clearing the pool forces the next pass to refill it, for example when the
				// leftover entries contain no wave of this type.
				_wavesAvailable.Clear();
			}
			return null;
		}

        /// <summary>
        /// Maps the reward just granted to a portal tier that PrepareNextWave turns into wave
        /// difficulty. Boss transformations read their tier from GameSettings, and any unlisted
        /// value, including the default Count, yields tier 1.
        /// </summary>
        private int GetPortalTierFromReward(SurvivalRewardType lastReward = SurvivalRewardType.Count)
        {
            switch (lastReward)
            {
                case SurvivalRewardType.CrystalShardsSmall:
                case SurvivalRewardType.PartyPizza:
                case SurvivalRewardType.NinjaPizza:
                {
                    return 1;
                }

                case SurvivalRewardType.CrystalShardsMed:
                case SurvivalRewardType.PowerPizza:
                {
                    return 2;
                }

				case SurvivalRewardType.CrystalShardsLarge:
				{
					return 3;
				}

                // Relies on the perk rewards being contiguous enum values from PerkVampire to
                // PerkHealthier; SelectReward uses the same range.
                case var val when val >= SurvivalRewardType.PerkVampire && val <= SurvivalRewardType.PerkHealthier:
				{
					return 3;
				}

                case SurvivalRewardType.BossTransformationBebop:
                case SurvivalRewardType.BossTransformationRocksteady:
                case SurvivalRewardType.BossTransformationShredder:
                {
                    return GameSettings.Singleton.SurvivalRewardBossTransformationPortalTier;
                }
            }

			return 1;
		}

        /// <summary>
        /// Only the host picks the next wave. Tier 1 gives ModerateBattle, tier 2 HardBattle, and
        /// tier 3 rolls between BossBattle and HardBattle. Any other tier, including the default 0,
        /// keeps ModerateBattle.
        /// </summary>
        private void PrepareNextWave(int portalTier = 0)
        {
            if (!NetworkManagerBase.Singleton.IsHost)
                return;

            SurvivalWaveType nextWaveType = SurvivalWaveType.ModerateBattle;

            switch (portalTier)
            {
                case 1:
                {
					nextWaveType = SurvivalWaveType.ModerateBattle;
					break;
                }

                case 2:
				{
					nextWaveType = SurvivalWaveType.HardBattle;
					break;
				}

                case 3:
				{
					// The boss chance grows by the cumulative step on every tier-3 arena until a
					// boss is chosen. The random value from WaveRandomizer is compared against
					// this running total.
					_chanceBossBattle += GameSettings.Singleton.SurvivalBossBattleCumulativeChance;

					double rand = ParisMath.GetRandom(WaveRandomizer);
					nextWaveType = (rand < _chanceBossBattle)
						? SurvivalWaveType.BossBattle
						: SurvivalWaveType.HardBattle;
					break;
				}
			}

			if (nextWaveType == SurvivalWaveType.BossBattle)
            {
                // If the AllIn perk is stamped to start in the next arena (ArenaCount + 1), the
                // boss is replaced by a hard battle and the accumulated chance is dropped to 0.
                int? isNextArenaPerksStamp = Info.GetPerkStartingArenaStamp((int)Player.StatusEffectTypes.AllIn);
                if (isNextArenaPerksStamp.HasValue && isNextArenaPerksStamp.Value == Info.ArenaCount + 1)
                {
                    nextWaveType = SurvivalWaveType.HardBattle;
                    _chanceBossBattle = 0.0f;
                }
            }

			// Forcing HardBattle means the hazard search in CanSelectWave runs over hard waves
			// only.
			if (_DEBUG_requireWaveWithSpikes)
			{
				nextWaveType = SurvivalWaveType.HardBattle;
			}

			// This check sits after the overrides, so the reset applies only when a boss is really
			// chosen. Setting it to minus the step means the next tier-3 roll adds back to 0,
			// which gives no boss chance for one tier-3 arena. Example: with a step of 0.25, the
			// chances after a boss run 0, then 0.25, then 0.5.
			if (nextWaveType == SurvivalWaveType.BossBattle)
			{
				_chanceBossBattle = -GameSettings.Singleton.SurvivalBossBattleCumulativeChance;
			}

            // A final-boss dimension overrides every earlier choice, but the _chanceBossBattle
            // bookkeeping above has already run.
            if (Info.CurrentDimension != null && Info.CurrentDimension.HasFinalBoss)
            {
                nextWaveType = SurvivalWaveType.FinalBossBattle;
            }

			// On failure, NextWave keeps its old value and no start message is sent.
			SurvivalWaveInfo nextWave = SelectNextWave(nextWaveType);
			if (nextWave == null)
			{
				return;
			}

			CameraBlockTrigger nextCamBlock = FindCameraBlockForWave(nextWave);
			if (nextCamBlock == null)
				return;
			
			nextCamBlock.Reset(); // prepare for action

			// The spawn points are shuffled in place, so the order of targetSpawnPositions varies
			// from wave to wave.
			_cameraBlockInfos.TryGetValue(nextCamBlock, out CameraBlockInfo camBlockInfo);
			List<PlayerSpawnPoint> spawnPoints = camBlockInfo.SpawnPoints;
			spawnPoints.Shuffle(WaveRandomizer);
			Vector3[] targetSpawnPositions = new Vector3[spawnPoints.Count];
			for (int i = 0; i < targetSpawnPositions.Length; ++i)
			{
				targetSpawnPositions[i] = spawnPoints[i].Position;
			}

			// The chosen group is appended to _recentBackgroundGroups, which is capped at 3
			// entries by dropping the oldest. SelectBackgroundGroup avoids the groups in this
			// list.
			GameObjectGroup nextBackgroundGroup = SelectBackgroundGroup(camBlockInfo);
			if (nextBackgroundGroup != null)
			{
				if (!_recentBackgroundGroups.Contains(nextBackgroundGroup))
				{
					_recentBackgroundGroups.Add(nextBackgroundGroup);
					if (_recentBackgroundGroups.Count > 3)
					{
						_recentBackgroundGroups.RemoveAt(0);
					}
				}
			}

			// Clients receive the scene path, spawn positions, portal and background name, with an
			// empty name when no group was chosen. NextWave is set only after sending.
			SendMessageAll((int)GameNetworkMessageType.SurvivalWaveStart,
				new SurvivalWaveStartExtraInfo(nextWave.ScenePath,
					targetSpawnPositions,
					camBlockInfo.SpawnPortal,
					nextBackgroundGroup?.Name ?? "",
					_isNewDimension));
			NextWave = nextWave;
		}

		/// <summary>
		/// Background groups are recognised by any of three fixed name prefixes.
		/// </summary>
		private bool IsBackgroundGroupName(string name)
		{
			return name.StartsWith("#BG") ||
			       name.StartsWith("#StandardArena") ||
			       name.StartsWith("#GimmickArena");
		}

		/// <summary>
		/// Draws a random index into BackgroundGroups and rejects groups that were used recently.
		/// Each rejection costs one of 5 attempts. When they run out, the oldest recent entry is
		/// forgotten and the count restarts, so the recent list shrinks until some draw is
		/// accepted. Example: if both of a block's two groups are recent, then after 5 rejections
		/// the oldest becomes eligible again.
		/// </summary>
		private GameObjectGroup SelectBackgroundGroup(CameraBlockInfo cameraBlockInfo)
		{
			if (cameraBlockInfo.BackgroundGroups.Count == 0)
			{
				return null;
			}

			var list = cameraBlockInfo.BackgroundGroups;
			int numAttempts = 5;
			while (true)
			{
				var choice = list[ParisMath.GetRandom(WaveRandomizer, 0, list.Count - 1)];

				if (_recentBackgroundGroups.Contains(choice))
				{
					numAttempts--;
					if (numAttempts <= 0)
					{
						if (_recentBackgroundGroups.Count > 0)
						{
							numAttempts = 5;
							_recentBackgroundGroups.RemoveAt(0);
						}
						else
						{
							break;
						}
					}
					continue;
				}

				return choice;
			}
			return null;
		}

		/// <summary>
		/// Activates every member of the group that resolves in the active scene and records the
		/// group as active. A null group leaves _activeBackgroundGroup unchanged.
		/// </summary>
		private void SwitchBackground(GameObjectGroup nextBackgroundGroup)
		{
            if (nextBackgroundGroup != null)
            {
				foreach (var member in nextBackgroundGroup.Members)
				{
					GameObject2d go = Scene2d.Active.Registry.Resolve(member.Key);
					if (go != null)
					{
						go.Active = true;
					}
				}
                _activeBackgroundGroup = nextBackgroundGroup;
			}
		}

        /// <summary>
        /// Rebuilds the set of object ids that belong to the new arena: all wave groups of the
        /// active camera block, its intro wave group if one exists, and the background group. Set
        /// union drops duplicate ids.
        /// </summary>
        private void RecomputeActiveWaveMembers(GameObjectGroup backgroundGroup)
		{
			_activeWaveMembers.Clear();

			if (_activeCamBlock != null)
			{
				foreach (WaveInfo waveInfo in _activeCamBlock.Waves)
				{
					var group = waveInfo.Group.GetGroup();
					if (group != null)
					{
						_activeWaveMembers.UnionWith(group.Members.Keys);
					}
				}
				var groupIntroWave = _activeCamBlock.IntroWave?.Group?.GetGroup();
				if (groupIntroWave != null)
				{
					_activeWaveMembers.UnionWith(groupIntroWave.Members.Keys);
				}
			}

			if (backgroundGroup != null)
			{
				_activeWaveMembers.UnionWith(backgroundGroup.Members.Keys);
			}
		}

        /// <summary>
        /// First adds the dimension objects whose ids are in _activeWaveMembers to the scene list.
        /// Then, for each non-pooled, tagged entry among them, it sets the scene, calls Init and
        /// then Reset, so Reset runs on an initialised object.
        /// </summary>
        private void ActivateWaveMembers()
		{
			var scene = Scene2d.Active;

			foreach (var entry in _dimensionGameObjects)
			{
				if (_activeWaveMembers.Contains(entry.GameObject.Id))
				{
					scene.GameObject2dList.Add(entry);
				}
			}

			foreach (var entry in scene.GameObject2dList)
			{
				GameObject2d gameObject = entry.GameObject;
				if (gameObject != null && !gameObject.PoolObject)
				{
					if (!scene.UntaggedObjects.Contains(entry))
					{
						if (_activeWaveMembers.Contains(entry.GameObject.Id))
						{
							gameObject.Scene = scene;
							gameObject.Init();
							gameObject.Reset();
						}
					}
				}
			}
        }

		/// <summary>
		/// CleanupBeforeArena runs before the null check, so even a null wave clears the previous
		/// arena.
		/// </summary>
		private void StartWave(SurvivalWaveInfo wave, GameObjectGroup backgroundGroup)
		{
			var scene = Scene2d.Active;

			CleanupBeforeArena();

            if (wave == null)
                return;

			CameraBlockTrigger nextCamBlock = FindCameraBlockForWave(wave);

			if (nextCamBlock == null && NetworkManagerBase.Singleton.IsConnected)
			{
				// Host failed to setup connection, abort
				NetworkManagerBase.Singleton.Disconnect(false);

				// Flags the wait for the menu; the popup's button switches to the main-menu
				// context.
				waitForReturnToMenu = true;
				var errorMessage = LocManager.Singleton.GetString("errConnectionLost") +
					"\n" + LocManager.Singleton.GetString("mnuReturnToMainMenu");

				ContextManager.Singleton.Popup.Show(PopupPriority.High, errorMessage, PopupType.Ok,
					PlayerManager.Singleton.LocalHostPlayer.Controller,
					(button) =>
					{
						ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu);
					});
				return;
			}
			if (nextCamBlock == null)
				return;
			// The order matters: the member set is computed before activation, and activation
			// happens before the background switch that uses the same group.
			NextWave = wave;
            _activeCamBlock = nextCamBlock;
			RecomputeActiveWaveMembers(backgroundGroup);
            ActivateWaveMembers();
            SwitchBackground(backgroundGroup);

			if (Info.CurrentDimension.ForegroundVisibleBeforeIntro == true)
			{
				ShowForeground();
			}
			else
			{
				HideForeground();
			}

            _activeCamBlock.Reset(); // prepare for action

			// The camera is forced to the origin of the new block's zone, and UpdatePosition(0f)
			// applies the new position at once instead of easing in.
			var camera = scene.CurrentCamera;
			camera.ForceReset = true;
			camera.UseLastVerticalDelta = false;

            // BG switch may require reset
            camera.Position = ParisMath.Origin(_activeCamBlock.ZoneAtWorldPos);
			camera.UpdatePosition(0f);

			List<HopCutsceneAction> spawnPointMarkers = new List<HopCutsceneAction>();
			List<SpawnPlayerCutsceneAction> spawnPlayerActions = new List<SpawnPlayerCutsceneAction>();
			Assert.Throw(_spawnIntroCutscenePlayer != null, "No spawn intro CutscenePlayer set.");

			// Filter the HopCutsceneActions and SpawnPlayerActions out of the top-level cutscene actions
			foreach (CutsceneAction action in _spawnIntroCutscenePlayer.Cutscene.Actions())
			{
				if (action is HopCutsceneAction)
				{
					spawnPointMarkers.Add(action as HopCutsceneAction);
				}
				else if (action is SpawnPlayerCutsceneAction)
				{
					spawnPlayerActions.Add(action as SpawnPlayerCutsceneAction);
				}
			}

			// Ensure the count is the same and update to new relative spawn positions
			Assert.Throw(spawnPointMarkers.Count == _activeSpawnPositions.Length, "Cannot setup Hop actions.");
			for (int i = 0; i < spawnPointMarkers.Count; i++)
			{
				// Hop target i takes spawn position i; the clamp keeps the index within
				// _activeSpawnPositions.
				spawnPointMarkers[i].Target = _activeSpawnPositions[ParisMath.Clamp(i, 0, _activeSpawnPositions.Length - 1)];
			}

			// Ensure the count is the same and update to new relative spawn position
			Assert.Throw(spawnPointMarkers.Count == spawnPlayerActions.Count, "Cannot setup Spawn actions.");
			for (int i = 0; i < spawnPlayerActions.Count; i++)
			{
				// Every spawn action gets the same target: the portal's spawn position flattened
				// to z 0 and shifted 16 units along Y.
				spawnPlayerActions[i].SpawnTargetPosition = _activeSpawnPortal.SpawnPosition.WithZ(0f) + (Vector3.UnitY * 16f);
			}

			// Recording _lastActivatedWave lets CanSelectWave skip this wave on the next draw, and
			// clearing NextWave marks the prepared wave as consumed.
			Info.IncreaseWaveCount();
			NextWave = null;
			CurrentWave = wave;
			_lastActivatedWave = wave;

			// For a boss block, each member of the first wave's group is reset, activated and sent
			// GameObjectHeatUp. PostReset runs only in a second loop, after every member has been
			// reset.
			if (_activeCamBlock.HasSurvivalBoss)
			{
				List<GameObject2d> heateds = new List<GameObject2d>();
				var group = _activeCamBlock.Waves[0].Group.GetGroup();
				foreach (var memberInfo in group.Members)
				{
					GameObjectData mdata = scene.GetGameObjectDataByID(memberInfo.Key);
					if (mdata != null)
					{
						GameObject2d m = mdata.GameObject;
						m.Reset();
						m.Active = true;
						heateds.Add(m);
						MessageSystem.Singleton.SendMessageTo(this, m, (int)GameMessages.GameObjectHeatUp, null, false, false);
					}
				}

				foreach (var heated in heateds)
				{
					heated.PostReset();
				}
			}

			// Determine whether to apply a Modifier to this wave.
			// This is done on the Host and then transmitted to all clients
			// so that the Host also gets the benefits of the Modifier.
			if (NetworkManagerBase.Singleton.IsHost && Info.KidsMode == false)
			{
				SurvivalInfo.ArenaModifier selectedModifier = SurvivalInfo.ArenaModifier.None;
				bool roll = false;
				if (wave.WaveType == SurvivalWaveType.ModerateBattle || wave.WaveType == SurvivalWaveType.HardBattle)
				{
					Random rand = WaveRandomizer;
					// Level - 1 indexes the chance list; levels past its end use the last entry
					// plus AddBeyond for each extra level, capped at the maximum. Example: with 3
					// entries and Level 6, the index becomes 2 and 3 steps are added, so the
					// chance is list[2] + 3 × AddBeyond, at most Max.
					int roundsOverRandomToGet = Info.Level - 1;
					int numRoundsOverCountToAdd = 0;
					var chanceList = GameSettings.Singleton.SurvivalModifierChance;
					if (roundsOverRandomToGet >= chanceList.Count)
					{
						int lastElementIndex = chanceList.Count - 1;
						numRoundsOverCountToAdd = roundsOverRandomToGet - lastElementIndex;
						roundsOverRandomToGet = lastElementIndex;
					}
					var chanceForModifier = Math.Min(chanceList[roundsOverRandomToGet] + (numRoundsOverCountToAdd * GameSettings.Singleton.SurvivalModifierChanceAddBeyond),
						GameSettings.Singleton.SurvivalModifierChanceMax);

					if (ParisMath.GetRandom(rand) < chanceForModifier)
						roll = true;

					if (roll)
					{
						// Values are drawn from 1 to 6 and cast to the modifier enum; the draw
						// repeats until it differs from the last active modifier. The cheat value,
						// when positive, overrides the result.
						do
						{
							selectedModifier = (SurvivalInfo.ArenaModifier)ParisMath.GetRandom(WaveRandomizer, 1, 6);
						} while (Info.LastActiveModifier != null && Info.LastActiveModifier.Value == selectedModifier);
					}

					if (CheatManager.Singleton.GetValue((int)CheatType.SurvivalArenaForceModifier) > 0)
					{
						selectedModifier = (SurvivalInfo.ArenaModifier)CheatManager.Singleton.GetValue((int)CheatType.SurvivalArenaForceModifier);
					}
				}
				// The message is sent even when the result is None, boss waves included, so every
				// client gets a modifier for each host-started wave.
				SendMessageAll((int)GameNetworkMessageType.SurvivalModifierSet,
					new IntNetworkMessageExtraInfo((int)selectedModifier));
			}

			ResetForegroundFadeIn();
			// A new dimension enters the intro state; otherwise the arena waits in Pending.
			if (_isNewDimension)
            {
				_fsm.ChangeState((byte)SurvivalStates.NewDimensionIntro);
			}
			else
			{
				_fsm.ChangeState((byte)SurvivalStates.Pending);
			}
		}

        /// <summary>
        /// Returns the first dimension object whose name starts with the wave's NamePrefix and is a
        /// CameraBlockTrigger, or the first block of a matching CameraBlockSequencer (null if it
        /// has none). Other matching objects are skipped, and the result is null when there is no
        /// active scene.
        /// </summary>
        private CameraBlockTrigger FindCameraBlockForWave(SurvivalWaveInfo wave)
        {
            var scene = Scene2d.Active;
            if (scene == null)
                return null;

			string prefix = wave.NamePrefix;
			foreach (var entry in _dimensionGameObjects)
			{
				GameObject2d gameObject = entry.GameObject;
				if (gameObject != null && gameObject.Name.StartsWith(prefix))
				{
					CameraBlockTrigger block = gameObject as CameraBlockTrigger;
					if (block != null)
					{
						return block;
					}

					CameraBlockSequencer sequencer = gameObject as CameraBlockSequencer;
					if (sequencer != null)
					{
						return sequencer.CamBlocks.FirstOrDefault();
					}
				}
			}
			return null;
		}

        /// <summary>
        /// On the host, in an arena, the clear is broadcast when there is no sequencer or once the
        /// sequencer's progression reaches 1.0.
        /// </summary>
        public void OnWaveCleared()
        {
            if (!NetworkManagerBase.Singleton.IsHost)
                return;

            if (IsInArena)
            {
				if (_activeCamBlockSequencer == null || _activeCamBlockSequencer.GetLevelProgression() >= 1.0f)
				{
					// Trigger reward
					SendMessageAll((int)GameNetworkMessageType.SurvivalWaveClear, null);
				}
			}
        }

		/// <summary>
		/// On the host, each time a player's combo points reach a positive multiple of the chef
		/// step (e.g. 10, 20, 30 with a step of 10), a player with the Chef effect gets a pickup
		/// while fewer than CHEF_PICKUPS_MAX are active. The spot in front is tried first, using
		/// the sign of HorizontalValue, then the spot behind, then the player's own position.
		/// </summary>
		public void OnComboPointsChanged(PlayerInfo playerInfo, int comboPoints)
		{
			if (!NetworkManagerBase.Singleton.IsHost)
			{
				return;
			}

			if (comboPoints > 0 && (comboPoints % GameSettings.Singleton.SurvivalChefComboPointsStep) == 0)
			{
				if (_activeChefPickups.Count < CHEF_PICKUPS_MAX)
				{
					Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);
					if (player != null && player.HasStatusEffect(Player.StatusEffectTypes.Chef))
					{
						Pickup pickup = null;

						// Pick a position - preferrably in infront of the player
						Vector3 spawnPosFront = player.Position + (Vector3.UnitX * GameSettings.Singleton.SurvivalChefPickupSpawnDistance * (float)player.HorizontalValue);
						if (player.IsPositionFullyOnScreen(spawnPosFront))
						{
							HeightmapInfo floorInfo = RigidBody.FindFloorHeight3D(player.CollisionBox, spawnPosFront.ToVector2());
							// A spot is used only if it is fully on screen and lies over a floor
							// with a height below Int16.MaxValue; the pickup is then placed at
							// that floor height.
							if ((floorInfo.Flag & PlayfieldFlag.FLOOR) != 0 && floorInfo.Height < Int16.MaxValue)
							{
								spawnPosFront = spawnPosFront.WithZ(floorInfo.Height);
								pickup = (Pickup)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalChefPickup,
									spawnPosFront, true, true, true);
							}
						}

						// Pick a position behind if the first fails
						if (pickup == null)
						{
							Vector3 spawnPosBack = player.Position + (Vector3.UnitX * GameSettings.Singleton.SurvivalChefPickupSpawnDistance * (float)-player.HorizontalValue);
							if (player.IsPositionFullyOnScreen(spawnPosBack))
							{
								HeightmapInfo floorInfo = RigidBody.FindFloorHeight3D(player.CollisionBox, spawnPosBack.ToVector2());
								if ((floorInfo.Flag & PlayfieldFlag.FLOOR) != 0 && floorInfo.Height < Int16.MaxValue)
								{
									spawnPosBack = spawnPosBack.WithZ(floorInfo.Height);
									pickup = (Pickup)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalChefPickup,
										spawnPosBack, true, true, true);
								}
							}
						}

						// Assume this always succeeds.
						if (pickup == null)
						{
							pickup = (Pickup)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalChefPickup,
									player.Position, true, true, true);
						}

						_activeChefPickups.Add(pickup);
					}
				}
			}
		}

		public void OnEnemyKO(Enemy enemy)
        {

        }

		/// <summary>
		/// On a fresh draw outside kids mode, a party pizza is forced once the number of arenas
		/// since the last one (0 if none) reaches the threshold. Otherwise every reward type except
		/// Count starts as a candidate, filters remove types, and a weighted random pick follows.
		/// </summary>
		private SurvivalRewardType SelectReward()
		{
			if (_currentRewards.Count == 0 && Info.KidsMode == false)
			{
				// Ensure a pizza will show up soon.
				int arenaCountSinceLastPartyPizza = Info.ArenaCount - (Info.LastArenaPartyPizza ?? 0);
				if (arenaCountSinceLastPartyPizza >= GameSettings.Singleton.SurvivalPartyPizzaArenaForceDropThreshold)
				{
					Info.StampLastArenaPartyPizza();
					return SurvivalRewardType.PartyPizza;
				}
			}

			List<SurvivalRewardType> rewardList = new List<SurvivalRewardType>();
			foreach (SurvivalRewardType x in Enum.GetValues(typeof(SurvivalRewardType)))
			{
				rewardList.Add(x);
			}
			rewardList.Remove(SurvivalRewardType.Count);

			// Filter this list against both the prefiltered list and player state
			foreach (var typeFilteredOut in _currentRewards)
			{
				if (typeFilteredOut != SurvivalRewardType.Count)
					rewardList.Remove(typeFilteredOut);

				// At difficulty One, while any living player is mutated, a filtered-out perk
				// removes the whole perk range.
				if (CameraBlockTrigger.GetCurrentDifficulty() == WaveDifficulty.One)
				{
					bool isAnyPlayerTransformed = false;
					foreach (PlayerInfo playerInfo in PlayerManager.Singleton.Players)
					{
						Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);
						if (player != null && player.IsDead == false && player.IsMutationApplied)
						{
							isAnyPlayerTransformed = true;
							break;
						}
					}

					if (isAnyPlayerTransformed)
					{
						for (int i = (int)SurvivalRewardType.PerkVampire;
							i <= (int)SurvivalRewardType.PerkHealthier;
							i++)
						{
							if (typeFilteredOut == (SurvivalRewardType)i)
							{
								for (int j = (int)SurvivalRewardType.PerkVampire;
									j <= (int)SurvivalRewardType.PerkHealthier;
									j++)
								{
									rewardList.Remove((SurvivalRewardType)j);
								}
								break;
							}
						}
					}
				}

				// In kids mode, one filtered boss transformation removes all three.
				if (Info.KidsMode == true)
				{
					if (typeFilteredOut == SurvivalRewardType.BossTransformationBebop ||
						typeFilteredOut == SurvivalRewardType.BossTransformationRocksteady ||
						typeFilteredOut == SurvivalRewardType.BossTransformationShredder)
					{
						rewardList.Remove(SurvivalRewardType.BossTransformationBebop);
						rewardList.Remove(SurvivalRewardType.BossTransformationRocksteady);
						rewardList.Remove(SurvivalRewardType.BossTransformationShredder);
					}
				}
			}

			// Cooldowns count from the stamped arena inclusively. Example: with a cooldown of 2
			// and the last pizza at arena 5, pizza is excluded in arenas 5, 6 and 7.
			if (Info.LastArenaPartyPizza != null)
			{
				int msgArenaDelta = Info.ArenaCount - (int)Info.LastArenaPartyPizza;
				if (msgArenaDelta <= GameSettings.Singleton.SurvivalPartyPizzaArenaCooldown)
				{
					rewardList.Remove(SurvivalRewardType.PartyPizza);
				}
			}

			if (Info.LastArenaPerks != null)
			{
				int msgArenaDelta = Info.ArenaCount - (int)Info.LastArenaPerks;
				if (msgArenaDelta <= GameSettings.Singleton.SurvivalPerksArenaCooldown)
				{
					for (int i = (int)SurvivalRewardType.PerkVampire; i <= (int)SurvivalRewardType.PerkHealthier; i++)
					{
						rewardList.Remove((SurvivalRewardType)i);
					}
				}
			}

			// Filter out perk active if a player already has a perk.
			if (Info.IsAnyPerkActive())
			{
				for (int i = (int)SurvivalRewardType.PerkVampire; i <= (int)SurvivalRewardType.PerkHealthier; i++)
				{
					rewardList.Remove((SurvivalRewardType)i);
				}
			}

			// Any living mutated player removes the boss transformations, relying on Bebop to
			// Shredder being a contiguous range.
			foreach (PlayerInfo playerInfo in PlayerManager.Singleton.Players)
			{
				Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);
				if (player != null && player.IsDead == false && player.IsMutationApplied)
				{
					for (int i = (int)SurvivalRewardType.BossTransformationBebop;
						i <= (int)SurvivalRewardType.BossTransformationShredder;
						i++)
					{
						rewardList.Remove((SurvivalRewardType)i);
					}
					break;
				}
			}

			// If every type was filtered out, a fallback keeps the draw from being empty.
			if (rewardList.Count == 0)
			{
				rewardList.Add(Info.KidsMode ? SurvivalRewardType.CrystalShardsSmall : SurvivalRewardType.PartyPizza);
			}

			// Weights are indexed by the enum's integer value. Example: candidates weighing 1 and
			// 3 give a total of 4; a scaled roll of 2 passes the first running sum of 1 and stops
			// at 4, which picks the second.
			List<float> refList = Info.KidsMode ? GameSettings.Singleton.SurvivalRewardWeightsKids : GameSettings.Singleton.SurvivalRewardWeights;
			float weightTotal = 0f;
			foreach (SurvivalRewardType incrReward in rewardList)
			{
				weightTotal += refList[(int)incrReward];
			}
			float rand = (float)(ParisMath.GetRandom(WaveRandomizer) * weightTotal);
			SurvivalRewardType chosenReward = SurvivalRewardType.Count;
			{
				float weightElement = 0f;
				foreach (SurvivalRewardType incrReward in rewardList)
				{
					weightElement += refList[(int)incrReward];
					if (rand < weightElement)
					{
						chosenReward = incrReward;
						break;
					}
				}
			}
			// If the roll never falls below a running sum, for instance when every weight is zero,
			// the first candidate is returned.
			Assert.Throw(chosenReward != SurvivalRewardType.Count, "Logic error in SelectReward.");
			if (chosenReward == SurvivalRewardType.Count)
			{
				chosenReward = rewardList[0];
			}

			return chosenReward;
		}
    }
}
