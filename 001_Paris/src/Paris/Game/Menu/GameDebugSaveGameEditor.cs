/*
 * Adds game-specific rows to the debug save-game editor and edits the loaded save through them.
 * For each stage in the stage list, BuildTree adds either an add row or a remove row followed by
 * cameo, collectible and completion-count rows. It then adds side-mission rows, but only when the
 * world map HUD is active, and survival crystal rows for each hero. Most rows change CurrentSave
 * as soon as they are pressed. Completion counts are the exception: they live in Stat objects in
 * _stageCompletion and reach the save only in Save(). Adding or removing a level rebuilds the
 * whole tree through OnAddRemoveLevel.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Scene;
using Paris.Game.HUD;
using Paris.Game.System;
using System;
using System.Collections.Generic;
using Paris.Game.Actor;
namespace Paris.Game.Menu
{
	public class GameDebugSaveGameEditor : DebugSaveGameEditor
	{
		public static GameDebugSaveGameEditor Singleton => DebugSaveGameEditor.Singleton as GameDebugSaveGameEditor;
		public new SaveGame CurrentSave => base.CurrentSave as SaveGame;
		/// <summary>
		/// Writes each edited completion Stat back into its stage's level info before the base save
		/// runs. The dictionary lookup relies on BuildTree having made a Stat for every stage that
		/// has level info, and the rebuild after each add or remove keeps that true.
		/// </summary>
		protected override void Save()
		{
			foreach (StageData stageData in StageList.Singleton.Items)
			{
				SaveGameLevelInfo levelInfo = CurrentSave.GetLevelInfo(stageData.Name);
				if (levelInfo != null)
				{
					Stat value = this._stageCompletion[stageData];
					levelInfo.CompletionCount = (int)value.GetValue();
				}
			}
			base.Save();
		}
		/// <summary>
		/// Rows before the pressed one do not change on a rebuild, so the saved index lands on the
		/// replacement row for the same stage. For example, pressing an add row puts the cursor on
		/// that stage's new remove row.
		/// </summary>
		public void OnAddRemoveLevel(SelectionItem selection)
		{
			int savedSelection = this._selection.Selection;
			this.BuildTree();
			this._selection.Selection = savedSelection;
			this._selection.RefreshPositioning();
		}
		protected override void BuildTree()
		{
			base.BuildTree();
			// This is cleared even when the cheat is off or no save is loaded, so Save then writes
			// no completion counts back.
			this._stageCompletion.Clear();
			if (CheatManager.Singleton.IsCheatDebugEnabled() && CurrentSave != null)
			{
				// The stage-picker row always comes first, before any stage rows.
				this._selection.Items.Add(new GameInfoStageData());
				using (List<StageData>.Enumerator enumerator = StageList.Singleton.Items.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						StageData stageData = enumerator.Current;
						SaveGameLevelInfo levelInfo = CurrentSave.GetLevelInfo(stageData.Name);
						if (levelInfo == null)
						{
							SaveGameItemAddLevelInfo saveGameItemAddLevelInfo = new SaveGameItemAddLevelInfo(stageData.Name);
							saveGameItemAddLevelInfo.SelectCallback = OnAddRemoveLevel;
							this._selection.Items.Add(saveGameItemAddLevelInfo);
						}
						else
						{
							SaveGameItemLevelInfo saveGameItemLevelInfo = new SaveGameItemLevelInfo(stageData, levelInfo);
							saveGameItemLevelInfo.SelectCallback = OnAddRemoveLevel;
							this._selection.Items.Add(saveGameItemLevelInfo);
							foreach (CameoPickupInfo cameoPickupInfo in stageData.CameoPickups)
							{
								this._selection.Items.Add(new SaveGameItemCameoInfo(levelInfo, cameoPickupInfo));
							}
							this._selection.Items.Add(new SaveGameItemCollectibleInfo(levelInfo));
							// The stored count is loaded by incrementing a new Int Stat. Save
							// reads it back with GetValue, so edits made through the
							// SaveGameItemStat row reach the save.
							Stat stat = new Stat("CompletionCount", StatType.Int);
							stat.Increment(levelInfo.CompletionCount);
							this._stageCompletion.Add(stageData, stat);
							this._selection.Items.Add(new SaveGameItemStat(stat));
						}
					}
				}
				// Waypoint rows come from objects in the active scene, so they are listed only
				// when that scene's HUD is the world map; otherwise a single hint row is shown.
				if (Scene2d.Active != null && Scene2d.Active.HUD is WorldMap)
				{
					this._selection.Items.Add(new SaveGameItem("SideMissions", ""));
					List<GameObject2d> gameObjectsOfType = Scene2d.Active.GetGameObjectsOfType<WorldMapSideMissionWaypoint>();
					foreach (GameObject2d gameObject2d in gameObjectsOfType)
					{
						SaveGameItemSideMissionInfo saveGameItemSideMissionInfo = new SaveGameItemSideMissionInfo((WorldMapSideMissionWaypoint)gameObject2d);
						this._selection.Items.Add(saveGameItemSideMissionInfo);
					}
				}
				else
				{
					this._selection.Items.Add(new SaveGameItem("OPEN THIS MENU IN WORLD MAP TO EDIT SideMissions", ""));
				}
				// Hero i is labelled with the name of character i, so Characters must have at
				// least as many entries as Heroes.
				for (int i = 0; i < CurrentSave.Heroes.Count; i++)
				{
					HeroInfo hero = CurrentSave.Heroes[i];
					this._selection.Items.Add(new SurvivalHeroData(hero, CharacterManager.Singleton.Characters[i].InternalName));
				}
				this._selection.RefreshPositioning();
			}
		}
		private Dictionary<StageData, Stat> _stageCompletion = new Dictionary<StageData, Stat>();
        /// <summary>
        /// Row for a stage that has level info; selecting it removes that info.
        /// </summary>
        protected class SaveGameItemLevelInfo : DebugSaveGameEditor.SaveGameItem
		{
			public SaveGameItemLevelInfo(StageData stageData, SaveGameLevelInfo savegameInfo) : base("[action=MenuAccept] TO REMOVE [LevelInfo: " + savegameInfo.StageName + "]", "")
			{
				this._savegameInfo = savegameInfo;
				this._stageData = stageData;
			}
			/// <summary>
			/// First clears every cameo and side-mission collectible of the stage through the
			/// save's own methods. Only then does it drop the picked-up list and remove every level
			/// entry with the same stage name.
			/// </summary>
			public override void Select()
			{
				foreach (CameoPickupInfo cameoPickupInfo in this._stageData.CameoPickups)
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.ClearMissionCameoFreed(this._savegameInfo.StageName, cameoPickupInfo.Cameo, cameoPickupInfo.ID);
				}
				foreach (CollectiblePickupInfo collectiblePickupInfo in this._stageData.SideMissionCollectibles)
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.ResetSideMissionCollectible(this._savegameInfo.StageName, collectiblePickupInfo.Collectible, collectiblePickupInfo.ID);
				}
				this._savegameInfo.CollectiblesPickedUp.Clear();
				GameDebugSaveGameEditor.Singleton.CurrentSave.LevelsInfo.RemoveAll((SaveGameLevelInfo x) => x.StageName == this._savegameInfo.StageName);
				base.Select();
			}
			private SaveGameLevelInfo _savegameInfo;
			private StageData _stageData;
		}
        /// <summary>
        /// Row for a stage without level info; selecting it creates one.
        /// </summary>
        protected class SaveGameItemAddLevelInfo : DebugSaveGameEditor.SaveGameItem
		{
			public SaveGameItemAddLevelInfo(string stageName) : base("[action=MenuAccept] TO ADD [LevelInfo: " + stageName + "]", "")
			{
				this._stageName = stageName;
			}
			public override void Select()
			{
				SaveGameLevelInfo levelInfo = GameDebugSaveGameEditor.Singleton.CurrentSave.GetOrCreateLevelInfo(this._stageName);
				// A completion count of 1 marks the new stage as completed once. The rebuild that
				// follows creates its Stat from this value.
				levelInfo.CompletionCount = 1;
				base.Select();
			}
			private string _stageName;
		}
        /// <summary>
        /// Row showing one cameo's pickup and reveal state; pressing right steps it through those
        /// states.
        /// </summary>
        protected class SaveGameItemCameoInfo : DebugSaveGameEditor.SaveGameItem
		{
			public SaveGameItemCameoInfo(SaveGameLevelInfo levelInfo, CameoPickupInfo cameoInfo) : base(string.Format("Cameo - {0}", cameoInfo.Cameo), "")
			{
				this._levelInfo = levelInfo;
				this._cameoInfo = cameoInfo;
				this.UpdateValue();
			}
			/// <summary>
			/// Rebuilds the label and the three flags from the save. Value starts as "Not found" or
			/// "Picked Up", so each later flag is joined with " &amp; ". For example, a picked-up
			/// cameo that is still waiting to be revealed reads "Picked Up &amp; To Reveal".
			/// </summary>
			private void UpdateValue()
			{
				base.Value = "Not found";
				this._pickedUp = false;
				foreach (Guid cameoId in this._levelInfo.CameosPickedUp)
				{
					if (cameoId == this._cameoInfo.ID)
					{
						base.Value = "Picked Up";
						this._pickedUp = true;
						break;
					}
				}
				this._toReveal = false;
				if (GameDebugSaveGameEditor.Singleton.CurrentSave.UnlockedSideMissionNPCsToReveal.ContainsKey(this._cameoInfo.Cameo))
				{
					List<Guid> idsToReveal = GameDebugSaveGameEditor.Singleton.CurrentSave.UnlockedSideMissionNPCsToReveal[this._cameoInfo.Cameo];
					if (idsToReveal.Contains(this._cameoInfo.ID))
					{
						base.Value += ((base.Value.Length > 0) ? " & " : "") + "To Reveal";
						this._toReveal = true;
					}
				}
				this._alreadyRevealed = false;
				if (GameDebugSaveGameEditor.Singleton.CurrentSave.UnlockedSideMissionNPCs.ContainsKey(this._cameoInfo.Cameo))
				{
					List<Guid> revealedIds = GameDebugSaveGameEditor.Singleton.CurrentSave.UnlockedSideMissionNPCs[this._cameoInfo.Cameo];
					if (revealedIds.Contains(this._cameoInfo.ID))
					{
						base.Value += ((base.Value.Length > 0) ? " & " : "") + "Already revealed";
						this._alreadyRevealed = true;
					}
				}
			}
			public override void PressedLeft()
			{
			}
			/// <summary>
			/// If the cameo has not been picked up, it is marked freed. If it was picked up and is
			/// waiting to be revealed, it is revealed. Otherwise it is cleared, which returns it to
			/// not picked up. The flags are then re-read from the save.
			/// </summary>
			public override void PressedRight()
			{
				if (this._pickedUp)
				{
					if (this._toReveal && !this._alreadyRevealed)
					{
						GameDebugSaveGameEditor.Singleton.CurrentSave.OnCameoTypeRevealed(this._cameoInfo.Cameo, false);
					}
					else if (this._alreadyRevealed || !this._toReveal)
					{
						GameDebugSaveGameEditor.Singleton.CurrentSave.ClearMissionCameoFreed(this._levelInfo.StageName, this._cameoInfo.Cameo, this._cameoInfo.ID);
					}
				}
				else
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.OnSideMissionCameoFreed(this._levelInfo.StageName, this._cameoInfo.Cameo, this._cameoInfo.ID, false);
				}
				this.UpdateValue();
			}
			private SaveGameLevelInfo _levelInfo;
			private CameoPickupInfo _cameoInfo;
			private bool _pickedUp;
			private bool _toReveal;
			private bool _alreadyRevealed;
		}
        /// <summary>
        /// Row listing the collectible types picked up in one stage; left removes one and right
        /// adds one.
        /// </summary>
        protected class SaveGameItemCollectibleInfo : DebugSaveGameEditor.SaveGameItem
		{
			public SaveGameItemCollectibleInfo(SaveGameLevelInfo info) : base("Collectibles", "")
			{
				this._info = info;
				this.UpdateValue();
			}
			private void UpdateValue()
			{
				base.Value = "";
				foreach (Guid id in this._info.CollectiblesPickedUp)
				{
					base.Value += string.Format("{0} ", StageList.Singleton.GetTypeOfCollectible(id));
				}
			}
			/// <summary>
			/// Removes only the first picked-up collectible, and does nothing when the list is
			/// empty.
			/// </summary>
			public override void PressedLeft()
			{
				if (this._info.CollectiblesPickedUp.Count <= 0)
				{
					return;
				}
				SideMissionCollectible.SideMissionCollectibleType typeOfCollectible = StageList.Singleton.GetTypeOfCollectible(this._info.CollectiblesPickedUp[0]);
				GameDebugSaveGameEditor.Singleton.CurrentSave.ResetSideMissionCollectible(this._info.StageName, typeOfCollectible, this._info.CollectiblesPickedUp[0]);
				this.UpdateValue();
			}
			/// <summary>
			/// Adds one collectible per press: the first collectible of the stage whose type is not
			/// yet owned. Nothing happens when every type is owned or the stage name has no match.
			/// </summary>
			public override void PressedRight()
			{
				StageData stageDataByName = StageList.Singleton.GetStageDataByName(this._info.StageName);
				global::Paris.System.Utilities.Assert.Throw(stageDataByName != null, "No match for stage " + this._info.StageName);
				if (stageDataByName == null)
				{
					return;
				}
				foreach (CollectiblePickupInfo collectiblePickupInfo in stageDataByName.SideMissionCollectibles)
				{
					bool typeNotOwned = true;
					foreach (Guid id in this._info.CollectiblesPickedUp)
					{
						if (collectiblePickupInfo.Collectible == StageList.Singleton.GetTypeOfCollectible(id))
						{
							typeNotOwned = false;
							break;
						}
					}
					if (typeNotOwned)
					{
						GameDebugSaveGameEditor.Singleton.CurrentSave.OnSideMissionCollectiblePickUp(this._info.StageName, collectiblePickupInfo.Collectible, collectiblePickupInfo.ID, false);
						this.UpdateValue();
						return;
					}
				}
			}
			private SaveGameLevelInfo _info;
		}
        /// <summary>
        /// Row that steps GameInfo's current stage, toggles its just-completed flag and copies it
        /// into LastStagePlayed.
        /// </summary>
        protected class GameInfoStageData : SelectionItem
		{
			public GameInfoStageData()
			{
			}
			/// <summary>
			/// Steps CurrentStageData through the stages that have level info, in list order, and
			/// goes back to null after the last. With info for A and C and current A, A sets
			/// takeNext, B is skipped and C is taken. From C, the loop ends with takeNext still
			/// set, so the stage becomes null. If the current stage has no level info, every stage
			/// with info sets takeNext, so it also ends at null.
			/// </summary>
			public override void PressedRight()
			{
				if (GameInfo.Singleton.CurrentStageData == null)
				{
					foreach (StageData stageData in StageList.Singleton.Items)
					{
						SaveGameLevelInfo levelInfo = GameDebugSaveGameEditor.Singleton.CurrentSave.GetLevelInfo(stageData.Name);
						if (levelInfo != null)
						{
							GameInfo.Singleton.CurrentStageData = stageData;
							break;
						}
					}
					return;
				}
				bool takeNext = false;
				SaveGameLevelInfo currentLevelInfo = GameDebugSaveGameEditor.Singleton.CurrentSave.GetLevelInfo(GameInfo.Singleton.CurrentStageData.Name);
				foreach (StageData stage in StageList.Singleton.Items)
				{
					SaveGameLevelInfo stageLevelInfo = GameDebugSaveGameEditor.Singleton.CurrentSave.GetLevelInfo(stage.Name);
					if (stageLevelInfo != null)
					{
						if (currentLevelInfo == null || currentLevelInfo.StageName == stage.Name)
						{
							takeNext = true;
						}
						else if (takeNext)
						{
							GameInfo.Singleton.CurrentStageData = stage;
							takeNext = false;
							break;
						}
					}
				}
				if (takeNext)
				{
					GameInfo.Singleton.CurrentStageData = null;
				}
			}
			/// <summary>
			/// Does nothing when no stage is selected.
			/// </summary>
			public override void MenuActionX()
			{
				if (GameInfo.Singleton.CurrentStageData != null)
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.LastStagePlayed = GameInfo.Singleton.CurrentStageData.Name;
				}
			}
			public override void MenuActionY()
			{
				GameInfo gameInfo = GameInfo.Singleton;
				gameInfo.HasJustCompletedCurrentLevel = !gameInfo.HasJustCompletedCurrentLevel;
			}
			/// <summary>
			/// Draws the status text twice: first in black one pixel lower as a shadow, then in the
			/// row colour. A selected row is shifted 4 pixels left.
			/// </summary>
			public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
			{
				base.Render(pos, selected, centered, renderPriority);
				Renderer renderer = Renderer.Singleton;
				Color color = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
				string text = string.Format("CurrentStageData={0}   [action=MenuActionY] JustCompleted={1}   [action=MenuActionX] Set as LastStagePlayed={2}", (GameInfo.Singleton.CurrentStageData != null) ? GameInfo.Singleton.CurrentStageData.Name : "none", GameInfo.Singleton.HasJustCompletedCurrentLevel, GameDebugSaveGameEditor.Singleton.CurrentSave.LastStagePlayed);
				Vector2 textPos = selected ? (pos - Vector2.UnitX * 4f) : pos;
				renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, base.Position2D + textPos + Vector2.UnitY, text, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
				renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, base.Position2D + textPos, text, color, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
			}
		}
        /// <summary>
        /// Row for one world-map side mission; right cycles its completion state.
        /// </summary>
        protected class SaveGameItemSideMissionInfo : DebugSaveGameEditor.SaveGameItem
		{
			public SaveGameItemSideMissionInfo(WorldMapSideMissionWaypoint wp) : base(wp.Name ?? "", "")
			{
				this._wp = wp;
				this.UpdateValue();
			}
			/// <summary>
			/// Each flag comes from a separate set in the save, so both can be true at once. The
			/// label is then "Just Completed &amp; Completed".
			/// </summary>
			private void UpdateValue()
			{
				this._justCompleted = false;
				if (GameDebugSaveGameEditor.Singleton.CurrentSave.RedeemableSideMissionsToReveal.Contains(this._wp.Id))
				{
					this._justCompleted = true;
				}
				this._completed = false;
				if (GameDebugSaveGameEditor.Singleton.CurrentSave.CompletedSideMissions.Contains(this._wp.Id))
				{
					this._completed = true;
				}
				if (!this._justCompleted && !this._completed)
				{
					base.Value = "Incomplete";
					return;
				}
				base.Value = "";
				if (this._justCompleted)
				{
					base.Value += ((base.Value.Length > 0) ? " & " : "") + "Just Completed";
				}
				if (this._completed)
				{
					base.Value += ((base.Value.Length > 0) ? " & " : "") + "Completed";
				}
			}
			public override void PressedLeft()
			{
			}
			/// <summary>
			/// Incomplete becomes completed through the save. Both flags set removes only the
			/// to-reveal entry. Any single flag resets the mission.
			/// </summary>
			public override void PressedRight()
			{
				if (!this._justCompleted && !this._completed)
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.OnSideMissionCompleted(this._wp.Id, false);
					this.UpdateValue();
					return;
				}
				if (this._justCompleted && this._completed)
				{
					GameDebugSaveGameEditor.Singleton.CurrentSave.RedeemableSideMissionsToReveal.Remove(this._wp.Id);
					this.UpdateValue();
					return;
				}
				GameDebugSaveGameEditor.Singleton.CurrentSave.ResetSideMission(this._wp.Id);
				this.UpdateValue();
			}
			private WorldMapSideMissionWaypoint _wp;
			private bool _justCompleted;
			private bool _completed;
		}
        /// <summary>
        /// Row editing one hero's six survival crystal counts; left and right choose the column, X
        /// and Y change the count.
        /// </summary>
        protected class SurvivalHeroData : DebugSaveGameEditor.SaveGameItem
		{
			public SurvivalHeroData(HeroInfo hero, string name) : base(string.Concat("Survival Crystals - ", name), "")
			{
				this._hero = hero;
			}
			/// <summary>
			/// Wraps from column 0 to column 5.
			/// </summary>
			public override void PressedLeft()
			{
				if (GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex > 0)
				{
					GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex--;
					return;
				}
				GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex = 5;
			}
			/// <summary>
			/// Wraps from column 5 to column 0.
			/// </summary>
			public override void PressedRight()
			{
				GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex++;
				if (GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex >= 6)
				{
					GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex = 0;
				}
			}
			public override void MenuActionX()
			{
				this._hero.SurvivalCrystals[GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex]++;
			}
			/// <summary>
			/// Never takes a count below zero.
			/// </summary>
			public override void MenuActionY()
			{
				if (this._hero.SurvivalCrystals[GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex] > 0)
				{
					this._hero.SurvivalCrystals[GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex]--;
				}
			}
			/// <summary>
			/// Draws six counts starting at x=240 and 20 apart, each with a black shadow one pixel
			/// lower. The chosen column is yellow only on the selected row.
			/// </summary>
			public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
			{
				base.Render(pos, selected, centered, renderPriority);
				Renderer renderer = Renderer.Singleton;
				Color color = selected ? new Color(216, 109, 125) : new Color(206, 203, 191);
				Vector2 columnPos = pos.WithX(240f);
				for (int i = 0; i < 6; i++)
				{
					Color columnColor = (selected && i == GameDebugSaveGameEditor.SurvivalHeroData._dimensionIndex) ? new Color(255, 255, 0) : color;
					string text = this._hero.SurvivalCrystals[i].ToString();
					renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, base.Position2D + columnPos + Vector2.UnitY, text, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
					renderer.DrawTextAligned(DebugSaveGameEditor.Singleton.MainFont, base.Position2D + columnPos, text, columnColor, Color.Transparent, Renderer.Alignment.Left, 1f, renderPriority, false, 0f);
					columnPos = columnPos.WithX(columnPos.X + 20f);
				}
			}
			private HeroInfo _hero;
			/// <summary>
			/// Static, so every hero row shares one column choice; moving it on one row moves it on
			/// all of them.
			/// </summary>
			private static int _dimensionIndex;
		}
	}
}
