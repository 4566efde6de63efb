using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using CalteRia.Scene;
using CalteRia.Messaging;
using CalteRia.GameObject;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia;
using Paris.Game.Actor;
using Paris.Game.Triggers;
using Paris.Game.Data;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Cutscenes;
using CalteRia.Data;
using Paris.Game.Actor.Components;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.System
{
	public partial class SurvivalManager : ParisObject
	{
		// Helper class to track camera block state
		private class CameraBlockInfo
		{
			/// <summary>
			/// Built per camera block in OnDimensionLoaded. A block keeps at most one spawn portal;
			/// if several lie in its zone, the last one found wins.
			/// </summary>
			public List<PlayerSpawnPoint> SpawnPoints { get; } = new List<PlayerSpawnPoint>();
			public SurvivalSpawnPortal SpawnPortal { get; set; } = null;
			public List<SurvivalPortal> Portals { get; } = new List<SurvivalPortal>();
			public List<GameObjectGroup> BackgroundGroups { get; } = new List<GameObjectGroup>();
		}

		// Debug
		public void RenderDebug()
		{
			// Text rows are 10 units apart. The right column starts at y 56 so it sits lower than
			// the left column.
			Renderer renderer = Renderer.Singleton;
			
			// Left column
			float yOffset = 16;
			
			renderer.DrawText(0, new Vector2(8, yOffset), $@"SURVIVAL MANAGER", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"NextWave:{(NextWave == null ? "NULL" : NextWave.ScenePath)}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"CurrentWave:{(CurrentWave == null ? "NULL" : CurrentWave.ScenePath)}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"WavesAvailable: {_wavesAvailable.Count}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"WavesBeforeHardBattle: {_wavesBeforeHardBattle}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"WavesBeforeBossBattle: {_wavesBeforeBossBattle}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"FSM: {_fsm.CurrentStateName}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"ActiveCamBlock: {_activeCamBlock?.Name ?? "NULL"}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"ActiveCamBlockSeq: {_activeCamBlockSequencer?.Name ?? "NULL"}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"Background: {_activeBackgroundGroup?.Name ?? "NULL"}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"StartedFromGameSync: {_startedFromGameSync}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(8, yOffset), $@"StateAfterLoading: {_stateAfterLoading}", Color.LightGreen, Color.Black);
			
			// Right Column
			yOffset = 56;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"SURVIVAL INFO", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"WaveCount:{Info.WaveCount}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"ArenaCount: {Info.ArenaCount}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"ActiveModifier: {Info.ActiveModifier}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"CrystalShardCount: {Info.CrystalShardCount}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"CrystalShardsRequired: {Info.CrystalShardsRequired}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"CurrentDimension: {(Info.CurrentDimension == null ? "NULL" : (Info.CurrentDimension.Name + " #" + Info.CurrentDimension.DimensionNumber))}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"DimensionsVisited: {Info.DimensionsVisited.Count}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"HasDefeatedFinalBoss: {Info.HasDefeatedFinalBoss}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"HighestPlayerCount: {GameInfo.Singleton.SurvivalHighestPlayerCount}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"IsLocked: {Info.IsLocked}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"LastArenaPartyPizza: {Info.LastArenaPartyPizza}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"LastArenaPerks: {Info.LastArenaPerks}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"Level: {Info.Level}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"ManuallyTriggerCameraBlocks: {Info.ManuallyTriggerCameraBlocks}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"PendingNinjaPizza: {Info.PendingNinjaPizza}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"PendingPowerPizza: {Info.PendingPowerPizza}", Color.LightGreen, Color.Black);
			yOffset += 10;
			// An index past the end of the mutation list shows as NONE rather than indexing out of
			// range.
			byte mutId = Info.PendingMutationMutationIndex;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"PendingMutation: P{Info.PendingMutationPlayerID} {(mutId < PlayerMutationList.Singleton.Items.Count ? PlayerMutationList.Singleton.Items[mutId].InternalName : "NONE")}", Color.LightGreen, Color.Black);
			yOffset += 10;
			renderer.DrawText(0, new Vector2(278, yOffset), $@"Score: {GameInfo.Singleton.SurvivalScore}", Color.LightGreen, Color.Black);
			yOffset += 10;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < Info.PerkStartingArenaStamp.Length; ++i)
			{
				sb.Append(Info.PerkStartingArenaStamp[i] + " ");
			}
			renderer.DrawText(0, new Vector2(278, yOffset), $@"StartingArenaPerks: {sb}", Color.LightGreen, Color.Black);
		}
		
		/// <summary>
		/// A null dimension does nothing. The intro state is entered and camera blocks are switched
		/// to manual triggering before the scene loads, so no camera block fires while the scene is
		/// half built.
		/// </summary>
		public void LoadDimension(SurvivalDimensionInfo dimension)
		{
			
			if(dimension != null)
			{
				// Switch into the intro state so we don't trigger cameras yet since there are none loaded yet
				Info.ManuallyTriggerCameraBlocks = true;
				_fsm.ChangeState((byte)SurvivalStates.Loading);
				
				// Clear scenes then load the dimension scene
				Scene2d.ClearOpenScenes();
				Scene2d tempScene = ContextManager.Singleton.LoadContent<Scene2d>(dimension.PackedScenePath);
				tempScene.SpawnerEnabled = false;
				tempScene.Init();
				tempScene.Reset();
				
				// Find a starting cutscene player we can use to play the intro #Cutscene_SurvivalIntro
				_spawnIntroCutscenePlayer = (CutscenePlayer) Scene2d.Active.GetGameObject2dByName("SurvivalIntroCutscenePlayer");
				
				// Debug sanity
				Assert.Throw(_spawnIntroCutscenePlayer != null, "Could not find SurvivalIntroCutscenePlayer in the scene: " + dimension.PackedScenePath);
				
				// Group up the cutscene player to avoid rendering it with the background
				GameObjectGroup introGroup = new GameObjectGroup();
				introGroup.Name = "#Cutscene_SurvivalIntro";
				// The intro group holds only the cutscene player. It is given to every camera
				// block as its intro wave, so the cutscene is kept out of the background groups.
				introGroup.Members.Add(_spawnIntroCutscenePlayer.Id, new GameObjectGroup.GroupMembership());
				tempScene.Groups.Add(introGroup);
				
				// Assign the common group to ALL CAMERA BLOCKS, so we can hide the background until the camera is in the right position
				foreach (CameraBlockTrigger cameraBlockTrigger in tempScene.GetGameObjectsOfType<CameraBlockTrigger>())
				{
					cameraBlockTrigger.IntroWave = new WaveInfo
					{
						Group = new GroupID(introGroup.Name)
					};
				}
				
				// Switch into the loaded scene
				Scene2d.SwitchToScene(tempScene, true);
				
				// Set the scene lighting to the same as the foreground for the intro
				ResetPlayfieldTint();
				
				// Hide the foreground for the intro
				HideForeground();
			}
		}
		
		
		/// <summary>
		/// A dimension is added to DimensionsVisited only once, and only if its DimensionNumber is
		/// zero or more. A negative number travels there without recording the visit.
		/// </summary>
		public static void TravelToDimension(SurvivalDimensionInfo dimension)
		{
			Assert.Throw(dimension != null, "Null dimension in TravelToDimension");
			
			
			// Set the destination dimension
			GameInfo.Singleton.SurvivalInfo.CurrentDimension = dimension;
			if (dimension != null && !GameInfo.Singleton.SurvivalInfo.DimensionsVisited.Contains(dimension))
			{
				if (dimension.DimensionNumber >= 0)
				{
					GameInfo.Singleton.SurvivalInfo.DimensionsVisited.Add(dimension);
				}
			}

			ContextManager.Singleton.SwitchToContext(typeof(SurvivalContext).AssemblyQualifiedName, 1F, Color.Black, false, true);
			// Only the host sends the transition. Clients reach the dimension through that packet.
			if (NetworkManagerBase.Singleton.IsHost)
			{
				NetworkManagerBase.Singleton.PacketMan.Write((byte)GamePacketType.SwitchToDimension, dimension, true);
			}
		}
		
		// Helpers
		public void ApplyEnemyRanks()
		{
			// Kids mode never sets ranks, so enemies keep whatever rank they have.
			if (Info.KidsMode)
				return;
			
			float[] weights = new float[3];
			// Level is 1-based. A level past the end of a weight list reuses its last entry: with
			// 5 entries, level 9 reads index 4.
			int r1LvlIdx = Info.Level - 1;
			int r2LvlIdx = Info.Level - 1;
			int r3LvlIdx = Info.Level - 1;
			
			
			// Choose the right lookup table based on the # of players in the round.
			WaveDifficulty waveDifficulty = CameraBlockTrigger.GetCurrentDifficulty();
			switch (waveDifficulty)
			{
				case WaveDifficulty.One:
					if (r1LvlIdx >= GameSettings.Singleton.SurvivalSoloEnemyRank1WeightsPerLevel.Count)
						r1LvlIdx = GameSettings.Singleton.SurvivalSoloEnemyRank1WeightsPerLevel.Count - 1;
					weights[0] = GameSettings.Singleton.SurvivalSoloEnemyRank1WeightsPerLevel[r1LvlIdx];
					
					if (r2LvlIdx >= GameSettings.Singleton.SurvivalSoloEnemyRank2WeightsPerLevel.Count)
						r2LvlIdx = GameSettings.Singleton.SurvivalSoloEnemyRank2WeightsPerLevel.Count - 1;
					weights[1] = GameSettings.Singleton.SurvivalSoloEnemyRank2WeightsPerLevel[r2LvlIdx];
					
					if (r3LvlIdx >= GameSettings.Singleton.SurvivalSoloEnemyRank3WeightsPerLevel.Count)
						r3LvlIdx = GameSettings.Singleton.SurvivalSoloEnemyRank3WeightsPerLevel.Count - 1;
					weights[2] = GameSettings.Singleton.SurvivalSoloEnemyRank3WeightsPerLevel[r3LvlIdx];
					break;
				case WaveDifficulty.TwoOrThree:
					if (r1LvlIdx >= GameSettings.Singleton.SurvivalTwoThreeEnemyRank1WeightsPerLevel.Count)
						r1LvlIdx = GameSettings.Singleton.SurvivalTwoThreeEnemyRank1WeightsPerLevel.Count - 1;
					weights[0] = GameSettings.Singleton.SurvivalTwoThreeEnemyRank1WeightsPerLevel[r1LvlIdx];
					
					if (r2LvlIdx >= GameSettings.Singleton.SurvivalTwoThreeEnemyRank2WeightsPerLevel.Count)
						r2LvlIdx = GameSettings.Singleton.SurvivalTwoThreeEnemyRank2WeightsPerLevel.Count - 1;
					weights[1] = GameSettings.Singleton.SurvivalTwoThreeEnemyRank2WeightsPerLevel[r2LvlIdx];
					
					if (r3LvlIdx >= GameSettings.Singleton.SurvivalTwoThreeEnemyRank3WeightsPerLevel.Count)
						r3LvlIdx = GameSettings.Singleton.SurvivalTwoThreeEnemyRank3WeightsPerLevel.Count - 1;
					weights[2] = GameSettings.Singleton.SurvivalTwoThreeEnemyRank3WeightsPerLevel[r3LvlIdx];
					break;
				case WaveDifficulty.FourOrMore:
					if (r1LvlIdx >= GameSettings.Singleton.SurvivalFourPlusEnemyRank1WeightsPerLevel.Count)
						r1LvlIdx = GameSettings.Singleton.SurvivalFourPlusEnemyRank1WeightsPerLevel.Count - 1;
					weights[0] = GameSettings.Singleton.SurvivalFourPlusEnemyRank1WeightsPerLevel[r1LvlIdx];
					
					if (r2LvlIdx >= GameSettings.Singleton.SurvivalFourPlusEnemyRank2WeightsPerLevel.Count)
						r2LvlIdx = GameSettings.Singleton.SurvivalFourPlusEnemyRank2WeightsPerLevel.Count - 1;
					weights[1] = GameSettings.Singleton.SurvivalFourPlusEnemyRank2WeightsPerLevel[r2LvlIdx];
					
					if (r3LvlIdx >= GameSettings.Singleton.SurvivalFourPlusEnemyRank3WeightsPerLevel.Count)
						r3LvlIdx = GameSettings.Singleton.SurvivalFourPlusEnemyRank3WeightsPerLevel.Count - 1;
					weights[2] = GameSettings.Singleton.SurvivalFourPlusEnemyRank3WeightsPerLevel[r3LvlIdx];
					break;
			}

			// If the difficulty matches no case, all three weights stay 0. The roll is then 0,
			// neither test passes, and every enemy gets rank 3.
			float weightSum = weights[0] + weights[1] + weights[2];
			
			foreach (Enemy e in Scene2d.Active.GetGameObjectsOfType<Enemy>())
			{
				// Only apply ranks to enemies that have ranks not already set
				if (e.Rank <= 0 && e.Active)
				{
					// Determine what rank this enemy should be
					// Enemy rank weights are used to determine what rank an enemy has after being generated
					// The higher the weights, the higher the chances to get this rank for an enemy
					int rank = 3; // Guaranteed rank 3
					// With weights 5, 3 and 2 the sum is 10. A roll of 6 is not below 5 but is
					// below 8, so it gives rank 2. A roll of 8 or more gives rank 3.
					float diceRoll = (float)ParisMath.GetRandom(WaveRandomizer) * weightSum;
					if (diceRoll < weights[0])
					{
						rank = 1;
					}
					else if (diceRoll < weights[0] + weights[1])
					{
						rank = 2;
					}
					else
					{
						rank = 3;
					}
						
					// Assign the rank - Enemy has a special sync update function so we'll use a special message for convenience
					SendMessage(e, (int)GameNetworkMessageType.EnemyRankSet, new IntNetworkMessageExtraInfo(rank));
				}
			}	
		}
		
		/// <summary>
		/// Resets the foreground fade so it can play again.
		/// </summary>
		private void ResetForegroundFadeIn()
		{
			_foregroundFadeEnabled = false;
			_foregroundFadeDelayTimer = 0F;
			_foregroundFadeAlphaTimer = 0F;
		}
		
		/// <summary>
		/// Enables foreground fade in, based on if played a mutation intro or not
		/// </summary>
		private void EnableForegroundFadeIn()
		{
			// Calling this while a fade is running does not restart its delay.
			if (_foregroundFadeEnabled)
				return;
			
			_foregroundFadeEnabled = true;
			// Any SpawningMutationPlayerID other than 255 chooses the mutation-intro delay.
			_foregroundFadeDelayTimer = (Info.SpawningMutationPlayerID != 255 ? GameSettings.Singleton.SurvivalForegroundFadeDelayAfterMutationIntro : GameSettings.Singleton.SurvivalForegroundFadeDelayAfterNormalIntro);
			_foregroundFadeAlphaTimer = 0F;
		}
		
		/// <summary>
		/// The fade never turns itself off. After the delay it sets the alpha every frame until
		/// ResetForegroundFadeIn is called.
		/// </summary>
		private void UpdateForegroundFadeIn(float deltaTime)
		{
			if (!_foregroundFadeEnabled)
				return;
			
			// Tick delay timer
			_foregroundFadeDelayTimer -= deltaTime;
			
			if (_foregroundFadeDelayTimer <= 0F)
			{
				// delay ended, start tick alpha timer
				_foregroundFadeAlphaTimer += deltaTime;
				
				if (Info.CurrentDimension?.ForegroundVisibleBeforeIntro ?? false)
				{
					ShowForeground();
				}
				else
				{
					// compute alpha and set
					float alpha = ParisMath.Clamp(_foregroundFadeAlphaTimer / GameSettings.Singleton.SurvivalBackgroundFadeInDuration, 0F, 1F);
					SetForegroundAlpha(alpha, false);
				}
			}
		}
		
		/// <summary>
		/// Sets the fade on the foreground to the given percentage
		/// </summary>
		private void SetForegroundAlpha(float alpha, bool fadeOut)
		{
			// Alpha is multiplied onto each object's base colour (AnimationColor or TextureColor)
			// and written to a separate field. Repeated calls therefore do not compound, and alpha
			// 1 restores the base colour.
			foreach (GameObjectData data in Scene2d.Active.GameObject2dList)
			{
				GameObject2d gameObject = data.GameObject;
				
				// A simpler version of alpha adjustment for objects
				BasicAnimatedGameObject basicAnimObj = gameObject as BasicAnimatedGameObject;
				TextureGameObject textureObj = gameObject as TextureGameObject;
				if (basicAnimObj != null || textureObj != null)
				{
					// Only objects at or below the foreground layer's render priority are faded.
					if (gameObject.GetRenderPriority() <= FOREGROUND_LAYER_PRIORITY.GetRenderPriority())
					{
						if (basicAnimObj != null)
						{
							basicAnimObj.Animator.AnimColor = basicAnimObj.AnimationColor * alpha;
						}
						else if (textureObj != null)
						{
							textureObj.OverrideTextureColor = textureObj.TextureColor * alpha;
						}
					}
				}

				// Handle boss priority
				if (gameObject is Boss boss && boss.Active)
				{
					// Only part-way through a fade-out does the boss render at foreground
					// priority. At alpha 0 or 1, or when fading in, its override is cleared.
					if (fadeOut && alpha > 0F && alpha < 1F)
					{
						boss.OverrideRenderPriority.ID = FOREGROUND_LAYER_PRIORITY.ID; // Render at foreground lightmap priority for free shadows
					}
					else
					{
						boss.OverrideRenderPriority.Clear(); // Render at boss
					}
					
					if (fadeOut)
					{
						// The boss texture colour is changed only when fading out. Hide and Show
						// leave it as it is.
						boss.SetTextureColor(Color.White * alpha); // Have to fade the texture directly otherwise
					}
				}
			}
		}

		private void HideForeground()
		{
			// fadeOut is false, so hiding also clears any boss priority override.
			SetForegroundAlpha(0F, false);
		}
		
		private void ShowForeground()
		{
			SetForegroundAlpha(1F, false);
		}
		
		private void SetPlayfieldTint(float alpha)
		{
			Scene2d.Active.BackgroundAmbientColor = Color.Black.WithAlpha(alpha);
		}

		private void ResetPlayfieldTint()
		{
			Scene2d.Active.BackgroundAmbientColor = Color.Transparent;
		}
		
		/// <summary>
		/// Camera blocks must be mapped to their spawn points, portals and backgrounds before the
		/// FSM acts on them.
		/// </summary>
		private void OnDimensionLoaded()
		{
			Scene2d scene = Scene2d.Active;
			Assert.Throw(scene != null, "Loaded without a scene.");
			if (scene == null) return;
			
			// Before kicking off the FSM, we need to assign GameObject2ds to the appropriate camera blocks
			foreach (CameraBlockTrigger cameraBlock in scene.GetGameObjectsOfType<CameraBlockTrigger>().Cast<CameraBlockTrigger>())
			{
				// Add player spawn points and portal links to camera block info
				CameraBlockInfo info = new CameraBlockInfo();
				_cameraBlockInfos[cameraBlock] = info;
				
				// Iterate over all gameObject 2ds
				foreach (GameObjectData data in scene.GameObject2dList)
				{
					GameObject2d gameObject = data.GameObject;
					PlayerSpawnPoint spawn = gameObject as PlayerSpawnPoint;
					// Each object is filed under the first matching kind only. An object in
					// overlapping zones is added to every block whose zone contains it.
					if (spawn != null && cameraBlock.ZoneAtWorldPos.Contains(spawn.Position2D))
					{
						info.SpawnPoints.Add(spawn);
						continue;
					}

					SurvivalSpawnPortal spawnPortal = gameObject as SurvivalSpawnPortal;
					if (spawnPortal != null && cameraBlock.ZoneAtWorldPos.Contains(spawnPortal.Position2D))
					{
						info.SpawnPortal = spawnPortal;
						continue;
					}
					
					SurvivalPortal portal = gameObject as SurvivalPortal;
					if (portal != null && cameraBlock.ZoneAtWorldPos.Contains(portal.Position2D))
					{
						info.Portals.Add(portal);
						continue;
					}
				}
			}
			
			// Find any background groups by name
			foreach (GameObjectGroup group in scene.Groups)
			{
				if (IsBackgroundGroupName(group.Name))
				{
					Rectangle bgZone = Rectangle.Empty;
					int bgGoCount = 0;
					
					foreach (KeyValuePair<Guid, GameObjectGroup.GroupMembership> member in group.Members)
					{
						// Members that no longer resolve are skipped and do not widen the group's
						// zone.
						GameObject2d gameObject = Scene2d.Active.Registry.Resolve(member.Key);
						if (gameObject != null)
						{
							// Hide all gameobjects in the group upfront since we'll only show them once the camera arrives
							Rectangle gameObjectZone = gameObject.GetVisibilityZone();
							Assert.Throw(gameObjectZone.Right > gameObjectZone.Left && gameObjectZone.Bottom > gameObjectZone.Top, $@"{Info.CurrentDimension?.Name}.{group.Name}.{gameObject.Id} {gameObject.Name} had a bogus geometry zone.");

							// The group's zone is the union of its members' visibility zones. A
							// group is attached to every camera block its zone overlaps.
							bgZone = bgZone.IsEmpty ? gameObjectZone : Rectangle.Union(bgZone, gameObjectZone);
							// Background members start inactive and are shown only when the camera
							// arrives at their block.
							gameObject.Active = false;
							++bgGoCount;
						}
					}
					
					Assert.Throw(bgGoCount > 0, $@"Background group {group.Name} has no members.");
					
					// Assign this to any camera block that it overlaps
					foreach (KeyValuePair<CameraBlockTrigger, CameraBlockInfo> pair in _cameraBlockInfos)
					{
                        CameraBlockTrigger ct = pair.Key;
                        CameraBlockInfo cbi = pair.Value;
                        
                        if (ct.ZoneAtWorldPos.Intersects(bgZone))
                        {
	                        cbi.BackgroundGroups.Add(group);
                        }
					}
		
				}
			}
			
			// Build the list of current dimension game objects for this scene since it won't change
			PopulateDimensionGameObjects();
			
			// Clear out the player from the previous dimension and cruft
			CleanupBeforeArena();
			
			// Reset the wave history
			_recentBackgroundGroups.Clear();
			// This starts one cumulative step below the starting chance. With 0.2 and 0.05 it is
			// 0.15.
			_chanceBossBattle = GameSettings.Singleton.SurvivalBossBattleStartingChance - GameSettings.Singleton.SurvivalBossBattleCumulativeChance;
			
			if (_startedFromGameSync)
			{
				// Activate any wave gameobjects that were pool objects saved before the game synced.
				ActivateWaveMembers();

				// Load extra context-sensitive scene data if provided - useful for reloading this scene from a pose where a networked object may be active that normally would not be 
				if (SceneSyncData != null)
				{
					// The scene sync data is read after the pooled wave members are reactivated,
					// so that sync can reach them.
					Scene2d.Active.ReadNetworkGameSync(new ParisBinaryReader(new MemoryStream(SceneSyncData)));
				}
				
				// 0xFF means no state was saved, so the FSM is left where it is.
				if (_stateAfterLoading != 0xFF)
					_fsm.ChangeState(_stateAfterLoading);
				
				if (_stateAfterLoading == (byte)SurvivalStates.NewDimensionIntro || _stateAfterLoading == (byte)SurvivalStates.TravelDeeper)
				{
					// Do not fade in background -- we want to start faded out for intro / travel deeper
					_needsToStartFadedOut = true;
				}
				else if (_stateAfterLoading != (byte)SurvivalStates.ReturnHome)
				{
					// Starting back up from a pause, etc. Start fading in!!
					ContextManager.Singleton.RequestFadeIn(0.5F);
					_needsToStartFadedOut = false;
				}
				
				// Load overrides from event where applicable. If we're booting back into the survival idle state, then we'll lose the dimension control panel selection
				_timer = _timerAfterLoading;
				_winningPortal = _winningPortalAfterLoading;
				// With no winning portal, the panel selection falls back to TravelDeeper.
				_dimensionControlPanelSelection = _winningPortal != null ? _winningPortal.PortalType : SurvivalPortalType.TravelDeeper;
				
				// Reset
				_startedFromGameSync = false;
				
				// Activate background provided (server only)
				if (_activeBackgroundGroupAfterLoading != null)
				{
					SwitchBackground(_activeBackgroundGroupAfterLoading);
				}
			}
			else
			{
				// Clear out player preview waves
				_wavesAvailable.Clear();
				
				// Make it obvious the background content needs to be loaded
				_isNewDimension = true;
				
				Info.ManuallyTriggerCameraBlocks = true;
				
				// Prepare the first wave if we're joining a round in progress, as the very first wave is skipped when arriving at a dimension.
				if (NetworkManagerBase.Singleton.IsHost)
				{
					// Only the host prepares waves. A missing last portal tier counts as tier 0.
					PrepareNextWave(GameInfo.Singleton.SurvivalInfo.LastPortalTier == null ? 0 : GameInfo.Singleton.SurvivalInfo.LastPortalTier.Value);
				}
			}

			Info.ToggleHUD(true);
		}

		/// <summary>
		/// Pool objects are left out. If two objects share an Id, the dictionary keeps the later
		/// one, but the list holds both.
		/// </summary>
		private void PopulateDimensionGameObjects()
		{
			Scene2d scene = Scene2d.Active;
			
			// Build the full list of all gameobjects we need to check, which will never change for the dimension
			_dimensionGameObjects.Clear();
			_dimensionGameObjectsById.Clear();
			foreach (GameObjectData data in scene.GameObject2dList)
			{
				GameObject2d gameObject = data.GameObject;
				if (gameObject != null && !gameObject.PoolObject)
				{
					_dimensionGameObjects.Add(data);
					_dimensionGameObjectsById[gameObject.Id] = data;
				}
			}
		}
		
		/// <summary>
		/// Players are removed first. Then the list is walked backwards so RemoveAt does not skip
		/// entries.
		/// </summary>
		private void CleanupBeforeArena()
		{
			Scene2d scene = Scene2d.Active;
			
			// Have the game yoink players from the overworld even though we're not using a game context for survival mode. Handle any player impl setup in this function
			foreach (Player player in scene.GetGameObjectsOfType<Player>())
			{
				scene.RemovePlayer(player.PInfo);
			}
			
			// Wipe all stuff from the site - including cameras and spawn points since we have dedicated
			// For now this is just anything that's not part of the untagged objects (assuming survival content properly registers its network prefabs in a tag)
			
			for (int i = scene.GameObject2dList.Count - 1; i >= 0; --i)
			{
				GameObjectData data = scene.GameObject2dList[i];
				GameObject2d gameObject = data.GameObject;

				if (gameObject != null)
				{
					// Pool objects are only deactivated so they can be reused. Untagged objects
					// are kept. Everything else is uninitialised, detached from the scene and
					// removed.
					if (gameObject.PoolObject)
					{
						gameObject.Active = false;
					}
					else if (!scene.UntaggedObjects.Contains(data))
					{
						gameObject.Uninit();
						gameObject.Scene = null;
						scene.GameObject2dList.RemoveAt(i);
					}
				}
			}
		}
		
		/// <summary>
		/// Inactive objects are skipped. Hazards flagged SurvivalEnabledOutsideArena are left
		/// running.
		/// </summary>
		private void CleanupAfterArena()
		{
			Scene2d scene = Scene2d.Active;
			if(scene == null) return;
			
			// Reset hazards and kill remaining combat enemies and turrets
			for (int i = scene.GameObject2dList.Count - 1; i >= 0; --i)
			{
				GameObject2d gameObject = scene.GameObject2dList[i]?.GameObject;
				
				if(gameObject == null || !gameObject.Active) continue;
				
				switch(gameObject)
				{
					case Hazard hazard:
						if(!hazard.SurvivalEnabledOutsideArena) gameObject.Reset();
						break;
					case Enemy enemy:
						// Only enemies that have entered combat are killed. Enemies that were
						// spawned but never engaged stay as they are.
						if (enemy.Active && !enemy.IsKO && enemy.HasEnteredCombat)
						{
							// Exploding behaviour is switched off before the kill.
							enemy.CanBeExplodingEnemy = false;
							enemy.Kill();
						}
						break;
					case Turret turret:
						if (turret.Active && !turret.IsKO)
						{
							turret.Kill();
						}
						break;
				}
			}
		}
	}
}
