/*
 * Runs the character-select and continue screens as a row of per-player panels, and keeps every
 * networked peer in agreement about picks, palettes and continues. Each panel reports user actions
 * through callbacks wired in the constructor. Those callbacks validate the action, apply it
 * locally and write a context message; ReadContextMessage applies the same messages when they
 * arrive from peers. When the host must answer a request, it queues the panel index, and Tick
 * drains those queues as packets. Tick also lays out and shows panels for the current mode, and
 * republishes the lobby's picked-character string whenever a pick or palette has changed.
 */
using Paris.Game.Actor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.Menu.Control
{
	/// <summary>
	/// Container for a collection of CharacterSelectionPanels.
	/// </summary>
	public class CharacterSelectionContainer
	{
		public const string LOBBY_CHARACTER_SELECTION_V2 = "CHARACTERSELECTIONV2";
		public const string LOBBY_CHARACTER_SELECTION_V1 = "CHARACTERSELECTION";
		/// <summary>
		/// Picked from the mode in the constructor. When set, CreateContextMessage builds packets
		/// through the active scene's HUD message; otherwise it writes them into a standalone
		/// memory stream.
		/// </summary>
		bool _messageFromHUD;
		CharacterSelectMode _mode;
		/// <summary>
		/// One panel per EngineSettings.MaxPlayers slot. The array index is the slot used in every
		/// packet, and the code also indexes it by PlayerID.
		/// </summary>
		CharacterSelectionPanel[] _panels;
		bool _howToPlayActive;
		/// <summary>
		/// Set whenever a pick or palette changes. Tick rebuilds and publishes the lobby string
		/// only while this is true, then clears it.
		/// </summary>
		bool _lobbyCharacterInfoDirty = false;
		int _maxPlayerAllowed;
		/// <summary>
		/// Panel indices whose character changed through SetCharacter, with no duplicates.
		/// ValidateCharacterChanges drains it on the next Tick.
		/// </summary>
		Queue<int> _changedCharacterQueue = new Queue<int>();
		/// <summary>
		/// The queues below are filled by ReadContextMessage, on the host only, and are emptied by
		/// Tick into CancelCharacterSelection or ConfirmUseContinue(false/true) packets.
		/// </summary>
		Queue<int> _deniedCharacterQueue = new Queue<int>();
		Queue<int> _deniedContinueQueue = new Queue<int>();
		Queue<int> _acceptedContinueQueue = new Queue<int>();

		/// <summary>
		/// These are one-shot requests from outside. The next Tick hands each one to the local
		/// host's panel and then clears it.
		/// </summary>
		public bool NextCharPalette = false;
		public bool PrevCharPalette = false;
		public bool ValidateCharacter = false;

		public CharacterSelectionContainer(GameMenu menu, CharacterSelectMode mode)
		{
			_mode = mode;
			// WorldMap and Game send through the HUD, and the menu mode does not. Any other mode
			// fails the assert.
			switch (mode)
			{
				case CharacterSelectMode.CharacterSelectMenu:
					_messageFromHUD = false;
					break;
				case CharacterSelectMode.WorldMap:
				case CharacterSelectMode.Game:
					_messageFromHUD = true;
					break;
				default:
					Assert.Throw(false, "Need to specify if the message will be treated in a HUD");
					break;
			}
			_panels = new CharacterSelectionPanel[EngineSettings.Singleton.MaxPlayers];
			for (int i = 0; i < _panels.Length; i++)
			{
				// Each panel gets its slot index, the same mode and a back reference. The
				// container methods are wired as its action callbacks before Init.
				_panels[i] = new CharacterSelectionPanel(menu, i, mode, this);
				_panels[i].CancelCharacter = new CharacterSelectionPanel.OnPanelAction(CancelCharacter);
				_panels[i].CancelPalette = new CharacterSelectionPanel.OnPanelAction(CancelPalette);
				_panels[i].ConfirmCharacter = new CharacterSelectionPanel.OnPanelActionEx(ConfirmCharacter);
				_panels[i].ConfirmPalette = new CharacterSelectionPanel.OnPanelActionEx(ConfirmPalette);
				_panels[i].SelectionChange = new CharacterSelectionPanel.OnPanelAction(SelectionChange);
				_panels[i].PaletteChange = new CharacterSelectionPanel.OnPanelActionEx(PaletteChange);
				_panels[i].ContinueSelectionChange = new CharacterSelectionPanel.OnPanelAction(ContinueSelectionChange);
				_panels[i].ConfirmContinue = new CharacterSelectionPanel.OnPanelAction(ConfirmContinue);
				_panels[i].CancelContinue = new CharacterSelectionPanel.OnPanelAction(CancelContinue);
				_panels[i].Init();
			}
		}

		public void Init()
		{
			_lobbyCharacterInfoDirty = true;
		}

		public CharacterSelectionPanel[] Panels
		{
			get { return _panels; }
		}

		/// <summary>
		/// Uninit leaves _panels null, so afterwards IsValidPanelIndex rejects every index.
		/// </summary>
		public void Uninit()
		{
			if (_panels != null)
			{
				foreach (CharacterSelectionPanel panel in _panels)
				{
					panel.Uninit();
				}
			}
			_panels = null;
		}

		public void SetInputEnabled(bool enabled)
		{
			foreach (CharacterSelectionPanel panel in Panels)
			{
				panel.DisableInput = !enabled;
			}
		}

		public int MaxPlayerAllowed
		{
			get { return _maxPlayerAllowed; }
			// Setting this also re-runs AdjustPanelsEnabled, so values applied by
			// ReadNetworkGameSync update panel enabling right away.
			set 
			{
				_maxPlayerAllowed = value;
				AdjustPanelsEnabled();
			}
		}

		public void Reset()
		{
			_howToPlayActive = false;
			// Skipped in editor mode. Otherwise each panel is reset, and only slots below
			// MaxPlayerAllowed stay enabled.
			if (!ContextManager.Singleton.EditorMode)
			{
				for (int i = 0; i < _panels.Length; i++)
				{
					_panels[i].Reset();
					_panels[i].SetEnabled(i < MaxPlayerAllowed);
				}
			}
		}

		public void SetupHowToPlay()
		{
			_howToPlayActive = true;
			for (int i = 0; i < _panels.Length; i++)
			{
				_panels[i].SetupHowToPlay();
			}
		}

		public void ProcessMessage(CalteRia.ParisObject sender, int messageType, MessageExtraInfo param)
		{
			for (int i = 0; i < _panels.Length; i++)
			{
				_panels[i].ProcessMessage(sender, messageType, param);
			}
		}

		/// <summary>
		/// A panel that already has a player is always enabled. An empty panel is enabled by
		/// comparing its slot, shifted by the players counted so far, with the room left once local
		/// players are counted. Example: 4 slots, _maxPlayerAllowed 4, one local player and no
		/// players assigned. Slot 0 gives 0-(-1)=1&lt;=3, slot 1 gives 2&lt;=3, slot 2 gives
		/// 3&lt;=3, and slot 3 gives 4&lt;=3, which is false.
		/// </summary>
		public void AdjustPanelsEnabled()
		{
			int remoteCount = 0;
			int localHostCount = PlayerManager.Singleton.GetPlayerCount();
			for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; i++)
			{
				bool hasPanel = _panels[i].PlayerInfo != null;
				_panels[i].SetEnabled(hasPanel || i - (remoteCount - 1) <= _maxPlayerAllowed - localHostCount);
				if (hasPanel)
				{
					remoteCount++;
				}
			}
		}

		public bool IsLocalHostSelectingPalette()
		{
			PlayerInfo localHost = PlayerManager.Singleton.GetLocalHost();
			// The local host's PlayerID is used directly as the panel index.
			if (localHost != null && _panels[localHost.PlayerID].IsSelectingPalette)
			{
				return true;
			}
			
			return false;
		}

		public bool IsLocalHostReady()
		{
			PlayerInfo localHost = PlayerManager.Singleton.GetLocalHost();
			if (localHost != null && _panels[localHost.PlayerID].IsReady)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Panels without a player are ignored, so this is also true when no panel has a player.
		/// </summary>
		public bool IsEveryoneReady()
		{
			for (int i = 0; i < _panels.Length; i++)
			{
				if (_panels[i].PlayerInfo != null && !_panels[i].IsReady)
				{
					return false;
				}
			}
			return true;
		}

		private void CancelCharacter(int index)
		{
			GamePlayerInfo player = _panels[index].PlayerInfo;
			// The cancel goes ahead unless the player is the local host on a hosting peer outside
			// the menu mode. It also needs a player who currently has a character.
			bool isRemote = player != PlayerManager.Singleton.GetLocalHost() ||
							!NetworkManagerBase.Singleton.IsHost ||
							_mode == CharacterSelectMode.CharacterSelectMenu;
			if (isRemote && player != null && player.SelectedCharacter != Character.ID_Error)
			{
				// Clearing the pick resets the palette to 1 as well, the same value the
				// CancelCharacterSelection handler uses.
				player.SelectedCharacter = Character.ID_Error;
				player.SelectedPalette = 1;

				_lobbyCharacterInfoDirty = true;

				((MenuController)player.Controller).MenuCancel.Reset();

				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.CancelCharacterSelection);
				packet.Write(player.PlayerID);
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}
		}

		private void CancelPalette(int index)
		{
			GamePlayerInfo player = _panels[index].PlayerInfo;

			BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.CancelPaletteSelection);
			packet.Write(player.PlayerID);
			NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
		}

		private void ConfirmCharacter(int index, int palette)
		{
			// Duplicate picks are blocked unless the SameCharacterPicks custom setting is on, or
			// this is Survival in kids mode. The same test guards ValidateCharacterChanges and the
			// ConfirmCharacterSelection handler.
			if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.SameCharacterPicks)  &&
				 (GameInfo.Singleton.GameMode != GameMode.Survival ||
				  !GameInfo.Singleton.SurvivalInfo.KidsMode))
			{
				// The confirm is dropped silently if CharacterManager already maps this character
				// to a player. It is also dropped if another panel is ready on the same character.
				if (CharacterManager.Singleton.GetPlayerIDForCharacter(_panels[index].CurrentSelection) != Character.ID_Error)
				{
					return;
				}
				for (int i = 0; i < _panels.Length; i++)
				{
					if (i != index && _panels[i].IsReady && _panels[i].CurrentSelection == _panels[index].CurrentSelection)
					{
						return;
					}
				}
			}

			PlayerInfo player = _panels[index].PlayerInfo;
			if (player != null)
			{
				// The payload is slot, character and palette, each as one byte. It is read back in
				// that order by the ConfirmCharacterSelection case. The sender applies the pick
				// itself, because the packet goes only to peers.
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.ConfirmCharacterSelection);
				packet.Write((byte)index);
				packet.Write((byte)_panels[index].CurrentSelection);
				packet.Write((byte)palette);

				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
				SetCharacter(index, _panels[index].CurrentSelection);
				SetPalette(index, palette);
			}
		}

		private void ConfirmPalette(int index, int palette)
		{
			PlayerInfo player = _panels[index].PlayerInfo;
			if (player != null)
			{
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.ConfirmPaletteSelection);
				packet.Write((byte)index);
				packet.Write((byte)_panels[index].CurrentSelection);
				packet.Write((byte)palette);
				// The extra boolean is the local forced-classic-palette setting. The receiver
				// reads it as "skipped".
				packet.Write(SettingsSaveGame.StaticForceClassicPalette);
				

				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
				SetCharacter(index, _panels[index].CurrentSelection);
				SetPalette(index, palette);
			}

			// This runs even when the panel has no player. With the classic palette forced, the
			// panel is not marked as having a chosen palette.
			_panels[index].IsRemotePaletteSelected = !SettingsSaveGame.StaticForceClassicPalette;
		}
		private void DebugMessage(string msg)
		{
			// Shown only while the PlayerScoreInformation cheat is on, for five seconds.
			if (CheatManager.Singleton.IsActive((int)CheatType.PlayerScoreInformation))
			{
				GameContextManager.Singleton.DisplayMessage(msg, 5.0f);
			}
		}

		private string DebugGetPanelDisplayName(int playerId)
		{
			if (_panels[playerId].PlayerInfo != null && _panels[playerId].PlayerInfo.NetInfo != null)
			{
				return _panels[playerId].PlayerInfo.NetInfo.DisplayName;
			}
			// The fallback used when a panel has no player or no network info, e.g. "Invalid User
			// 2".
			return "Invalid User " + playerId;
		}

		public bool EveryoneGameOver()
		{
			foreach (CharacterSelectionPanel panel in _panels)
			{
				// A panel that is switched off counts as finished, so the result is true if every
				// panel is either off or at game over.
				if (!panel.IsOff && !panel.IsGameOver)
				{
					return false;
				}
			}
			return true;
		}

		public void SendAcceptTouch()
		{
			((MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller).MenuAccept.Action.MobileForceJustTriggered = true;
		}

		public void SendCancelTouch()
		{
			((MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller).MenuCancel.Action.MobileForceJustTriggered = true;
		}

		private bool IsValidPanelIndex(int index)
		{
			// Used on every incoming packet index, so bad slot numbers from peers are ignored
			// instead of indexing out of range.
			return _panels != null && index >= 0 && index < _panels.Length;
		}

		public bool IsPlayerReady(byte playerId)
		{
			return _panels[playerId].IsReady;
		}

		public bool IsPlayerSelectingCharacter(byte playerId)
		{
			return _panels[playerId].IsSelectingCharacter;
		}

		private void SetCharacter(int index, int selection)
		{
			// Both the player's SelectedCharacter and the panel cursor are synced to the new
			// selection. The index is queued once only if either one actually changed.
			Assert.Throw(index >= 0 && index < _panels.Length, "Invalid index ({1}) in SetCharacter.", index);

			GamePlayerInfo playerInfo = _panels[index].PlayerInfo;
			bool dirty = false;

			Assert.Throw(playerInfo != null, "Invalid PlayerInfo in SetCharacter with index ({0}).", index);
			if (playerInfo == null)
			{
				return;
			}

			if (playerInfo.SelectedCharacter != selection)
			{
				playerInfo.SelectedCharacter = (byte)selection;
				dirty = true;
			}

			if (_panels[index].CurrentSelection != selection)
			{
				_panels[index].CurrentSelection = selection;
				dirty = true;
			}
			
			if (dirty && !_changedCharacterQueue.Contains(index))
			{
				_changedCharacterQueue.Enqueue(index);
			}

			// The lobby string is marked stale even when nothing changed.
			_lobbyCharacterInfoDirty = true;
		}

		private void SetPalette(int index, int palette)
		{
			// Only PlayerInfo is updated here. Callers that also move the panel's palette cursor
			// set CurrentPalette themselves.
			GamePlayerInfo playerInfo = _panels[index].PlayerInfo;
			Assert.Throw(playerInfo != null, "Invalid PlayerInfo in SetCharacter with index ({0}).", index);
			if (playerInfo == null)
			{
				return;
			}

			playerInfo.SelectedPalette = (byte)palette;
		}

		private void ValidateCharacterChanges()
		{
			// For each changed slot, any other panel whose cursor sits on the same character is
			// pushed to the next available one. This never touches PlayerInfo picks. Example: if
			// slot 0 confirms character 2 while slot 1 is hovering 2, slot 1 moves to what
			// GetNextAvailableCharacterIndex returns for 2.
			while (_changedCharacterQueue.Count > 0)
			{
				int validateIndex = _changedCharacterQueue.Dequeue();
				if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.SameCharacterPicks) &&
					 (GameInfo.Singleton.GameMode != GameMode.Survival ||
					  !GameInfo.Singleton.SurvivalInfo.KidsMode))
				{
					for (int i = 0; i < _panels.Length; i++)
					{
						if (i != validateIndex && _panels[i].CurrentSelection == _panels[validateIndex].CurrentSelection)
						{
							_panels[i].CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(_panels[i].CurrentSelection, _panels[i].Save, true);
						}
					}
				}
			}
		}

		private void SelectionChange(int index)
		{
			PlayerInfo player = _panels[index].PlayerInfo;
			// Only local players broadcast cursor moves. These messages pass false as the last
			// Write argument, unlike confirms and cancels, which pass true.
			if (player != null && player.IsLocalPlayer)
			{
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.MoveSelection);
				packet.Write(player.PlayerID);
				packet.Write((byte)_panels[player.PlayerID].CurrentSelection);

				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, false);
			}
		}

		private void PaletteChange(int index, int palette)
		{
			// The palette is applied locally before the local-player check, so remote panels
			// update their PlayerInfo too.
			SetPalette(index, palette);
			PlayerInfo player = _panels[index].PlayerInfo;
			if (player != null && player.IsLocalPlayer)
			{
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.PaletteSelection);
				packet.Write(player.PlayerID);
				packet.Write((byte)_panels[player.PlayerID].CurrentSelection);
				packet.Write((byte)palette);
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, false);
			}
		}

		private void ContinueSelectionChange(int index)
		{
			PlayerInfo player = _panels[index].PlayerInfo;
			if (player != null && player.IsLocalPlayer)
			{
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.MoveContinueSelection);
				packet.Write(player.PlayerID);
				packet.Write(_panels[player.PlayerID].ContinueSelection);

				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, false);
			}
		}

		private void ConfirmContinue(int index)
		{
			BinaryWriter packet;
			// The host decides continues itself and announces the result directly. A client sends
			// ContinueAction(true) as a request, and the host answers it through the continue
			// queues.
			if (NetworkManagerBase.Singleton.IsHost)
			{
				packet = CreateContextMessage(CharacterSelectionContextMessage.ConfirmUseContinue);
				packet.Write((byte)index);
				packet.Write(true);
				
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}
			else
			{
				packet = CreateContextMessage(CharacterSelectionContextMessage.ContinueAction);
				packet.Write((byte)index);
				packet.Write(true);
				
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}
		}

		private void CancelContinue(int index)
		{
			// Declining is sent as ContinueAction(false). Every receiver handling it sends that
			// panel to game over.
			BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.ContinueAction);
			packet.Write((byte)index);
			packet.Write(false);

			NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
		}

		public void Tick(float deltaTime)
		{
			// Nothing runs until players are synced, including the lobby update and the outgoing
			// queues.
			if (!PlayerManager.Singleton.Synched)
			{
				return;
			}

			for (int i = 0; i < _panels.Length; i++)
			{
				_panels[i].Tick(deltaTime);
				// Any panel reporting a changed selection makes the lobby string get rebuilt at
				// the end of this Tick.
				if (_panels[i].CharacterSelectDirty)
				{
					_lobbyCharacterInfoDirty = true;
				}
			}

			if (NextCharPalette)
			{
				_panels[PlayerManager.Singleton.LocalHostPlayer.PlayerID].NextCharPalette = true;
				NextCharPalette = false;
			}
			if (PrevCharPalette)
			{
				_panels[PlayerManager.Singleton.LocalHostPlayer.PlayerID].PrevCharPalette = true;
				PrevCharPalette = false;
			}
			if (ValidateCharacter)
			{
				_panels[PlayerManager.Singleton.LocalHostPlayer.PlayerID].ValidateCharacter = true;
				ValidateCharacter = false;
			}

			// Duplicate cursors are resolved before the queued replies are sent.
			ValidateCharacterChanges();
			while (_deniedCharacterQueue.Count > 0)
			{
				int deniedIndex = _deniedCharacterQueue.Dequeue();
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.CancelCharacterSelection);
				// This writes the index with the BinaryWriter overload for an int, whereas the
				// cancel sent from CancelCharacter writes PlayerID.
				packet.Write(deniedIndex);
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}

			while (_deniedContinueQueue.Count > 0)
			{
				int deniedContinue = _deniedContinueQueue.Dequeue();
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.ConfirmUseContinue);
				packet.Write((byte)deniedContinue);
				packet.Write(false);
				
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}

			while (_acceptedContinueQueue.Count > 0)
			{
				int acceptedContinue = _acceptedContinueQueue.Dequeue();
				BinaryWriter packet = CreateContextMessage(CharacterSelectionContextMessage.ConfirmUseContinue);
				packet.Write((byte)acceptedContinue);
				packet.Write(true);
				
				NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, packet, true);
			}

			int maxLocalPlayers = PlayerManager.Singleton.GetMaxLocalPlayers();
			if (_mode == CharacterSelectMode.Game || _mode == CharacterSelectMode.WorldMap)
			{
				//Lockin down the positions, and nessing the panels in the correct spots
				if (!_howToPlayActive)
				{
					int numReady = 0;
					int panelCount = EngineSettings.Singleton.MaxPlayers;
					// The SuperDuperFourPlayer cheat forces the layout to assume four panel slots.
					bool showFull = CheatManager.Singleton.IsActive((int)CheatType.SuperDuperFourPlayer);
					if (showFull)
					{
						panelCount = 4;
					}
					Vector3 spaceUsed = Vector3.Zero;
					Vector3 position = Vector3.Zero;
					if (_mode == CharacterSelectMode.Game)
					{
						// In Game mode the panels sit in a row and each takes an equal share of
						// the screen width. For example, a width of 1280 split over 4 gives 320,
						// or 330 with the cheat on.
						spaceUsed.X = (int)Math.Round(EngineSettings.Singleton.GameResolution.X / panelCount);
						if (showFull && _mode == CharacterSelectMode.Game)
						{
							spaceUsed.X += 10;
						}
					}
					else if (_mode == CharacterSelectMode.WorldMap)
					{
						// In WorldMap mode the panels stack down from a fixed point, 30 units
						// apart, and shake offset is ignored.
						position = new Vector3(357, 13, 0);
						spaceUsed.Y = 30;
					}
					int? firstGameOver = null;

					int localCnt = 0;
					for (int i = 0; i < _panels.Length; i++)
					{
						// Panels past panelCount are hidden. An off panel is hidden but remembered
						// if it is the first one, so it can come back as a join slot. Every other
						// panel takes the next layout position.
						if ( i > panelCount)
						{
							_panels[i].Visible = false;
						}
						else if (_panels[i].IsOff)
						{
							if (!firstGameOver.HasValue)
							{
								firstGameOver = i;
							}
							_panels[i].Visible = false;
						}
						else
						{

							Vector3 newPos = position + ParisMath.ToVector3(_panels[i].ShakeOffset);
							if (_mode == CharacterSelectMode.WorldMap)
							{
								newPos = position;
							}
							if (_panels[i].Position != newPos)
							{
								_panels[i].Position = newPos;
							}
							
							// The position moves on only for panels that are shown, so the visible
							// panels close up with no gaps.
							position += spaceUsed;
							_panels[i].Visible = true;
							if (_panels[i].IsReady)
							{
								numReady++;
							}
							if ( _panels[i].PlayerInfo != null && _panels[i].PlayerInfo.IsLocalPlayer)
							{
								localCnt++;
							}
						}
					}

					// record the highest player count of the run

					if (GameInfo.Singleton.GameMode == GameMode.Arcade)
					{
						// Only the peak number of ready panels is kept, per mode, across the run.
						GameInfo.Singleton.ArcadeHighestPlayerCount = Math.Max(GameInfo.Singleton.ArcadeHighestPlayerCount, numReady);
					}
					else if (GameInfo.Singleton.GameMode == GameMode.Survival)
					{
						GameInfo.Singleton.SurvivalHighestPlayerCount = Math.Max(GameInfo.Singleton.SurvivalHighestPlayerCount, numReady);
					}

					// The first off panel is shown after the others as an open slot while there
					// are fewer local players than the local maximum. It stays hidden while a
					// Survival run is locked.
					if (firstGameOver.HasValue && localCnt < maxLocalPlayers)
					{
						_panels[firstGameOver.Value].Position = position;
						_panels[firstGameOver.Value].Visible = true;
						if (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.IsLocked)
						{
							_panels[firstGameOver.Value].Visible = false;
						}
					}
				}
			}
			else if (_mode == CharacterSelectMode.CharacterSelectMenu)
			{
				int localCnt = 0;
				for (int i = 0; i < _panels.Length; i++)
				{
					//Lock in the visiblity state to the local players
					_panels[i].Visible = i < _maxPlayerAllowed;
					if (_panels[i].PlayerInfo != null)
					{
						if (_panels[i].PlayerInfo.IsLocalPlayer)
						{
							localCnt++;
						}
					}
					else if (localCnt >= maxLocalPlayers)
					{
						_panels[i].Visible = false;
					}
				}
			}
			if (_lobbyCharacterInfoDirty)
			{
				// Builds "InternalName+palette" for every panel whose player has a pick, joined by
				// ";", for example "A+1;B+3". It uses "none" when nobody has picked, and publishes
				// the result under the V2 lobby key.
				StringBuilder extraInfo = new StringBuilder();
				foreach (CharacterSelectionPanel panel in _panels)
				{
					if (panel.PlayerInfo != null && panel.PlayerInfo.SelectedCharacter != Character.ID_Error)
					{
						if (extraInfo.Length > 0)
						{
							extraInfo.Append(";");
						}
						extraInfo.Append(CharacterManager.Singleton.Characters[panel.PlayerInfo.SelectedCharacter].InternalName);
						extraInfo.Append("+");
						extraInfo.Append(panel.PlayerInfo.SelectedPalette.ToString());
					}
				}
				if (extraInfo.Length == 0)
				{
					extraInfo.Append("none");
				}
				NetworkManagerBase.Singleton.UpdateLobbyExtraInfo(LOBBY_CHARACTER_SELECTION_V2, extraInfo.ToString());
				_lobbyCharacterInfoDirty = false;
			}
		}
		public void Render()
		{
			for (int i = 0; i < _panels.Length; i++)
			{
				_panels[i].Render();
			}
		}
		
		public void RenderDebug()
		{
			Renderer renderer = Renderer.Singleton;
			Vector2 point = new Vector2(10, 10);
			renderer.DrawText(0, point, "Selected Characters", Color.Red, Color.Black);
			foreach (PlayerInfo player in PlayerManager.Singleton.Players)
			{
				GamePlayerInfo gameplayer = (GamePlayerInfo)player;
				if (gameplayer.SelectedCharacter != Character.ID_Error)
				{
					point.Y += 12;
					string panelUserName = DebugGetPanelDisplayName(player.PlayerID);
					CharacterInfo info = CharacterManager.Singleton.GetCharacterInfo(player.PlayerID);
					renderer.DrawText(0, point, info.InternalName + ":" + panelUserName, Color.Red, Color.Black);
				}
			}
		}

		public BinaryWriter CreateContextMessage(CharacterSelectionContextMessage message)
		{
			BinaryWriter packet = null;
			// The message id always comes first as an int. ReadContextMessage receives the id
			// already decoded and reads only what follows it.
			if (_messageFromHUD)
			{
				packet = Scene2d.Active.CreateContextMessage(Scene2d.Scene2dMessages.HUD);
			}
			else
			{
				MemoryStream ms = new MemoryStream();
				packet = new BinaryWriter(ms);
			}
			packet.Write((int)message);
			return packet;
		}

		/// <summary>
		/// Returns true for every message type it knows, even when the slot is invalid and the
		/// payload is ignored. It returns false for unknown types and for a denied character
		/// confirm.
		/// </summary>
		public bool ReadContextMessage(BinaryReader packetReader, CharacterSelectionContextMessage message)
		{
			switch (message)
			{
				case CharacterSelectionContextMessage.MoveSelection:
				{
					int i = packetReader.ReadByte();
					byte index = packetReader.ReadByte();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					// Remote cursor moves are ignored once the panel is ready, so a confirmed pick
					// cannot be overwritten.
					if (!_panels[i].IsReady)
					{
						_panels[i].CurrentSelection = index;
					}
					return true;
				}
				case CharacterSelectionContextMessage.PaletteSelection:
				{
					int i = packetReader.ReadByte();
					byte index = packetReader.ReadByte();
					byte palette = packetReader.ReadByte();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					// Outside the menu a remote palette change always applies; in the menu it
					// applies only before the panel is ready. In either case it is ignored when
					// the classic palette is forced locally.
					if (_mode != CharacterSelectMode.CharacterSelectMenu || !_panels[i].IsReady)
					{
						if (!SettingsSaveGame.StaticForceClassicPalette) 
						{
							_panels[i].CurrentPalette = palette;
							SetPalette(i, palette);
						}
					}
					return true;
				}
				
				case CharacterSelectionContextMessage.ConfirmCharacterSelection:
				{
					int i = packetReader.ReadByte();
					byte index = packetReader.ReadByte();
					byte palette = packetReader.ReadByte();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					
					bool accepted = true;
					if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.SameCharacterPicks)  &&
						(GameInfo.Singleton.GameMode != GameMode.Survival ||
						 !GameInfo.Singleton.SurvivalInfo.KidsMode))
					{
						// If any other player already holds this character, the host queues a
						// cancel for the sender. No peer applies the pick in that case.
						foreach (PlayerInfo playerInfoBase in PlayerManager.Singleton.Players)
						{
							if (playerInfoBase.PlayerID != i)
							{
								GamePlayerInfo player = (GamePlayerInfo)playerInfoBase;
								if (player.SelectedCharacter == index)
								{
									if (NetworkManagerBase.Singleton.IsHost)
									{
										_deniedCharacterQueue.Enqueue(i);
									}
									accepted = false;
									return accepted;
								}
							}
						}
					}

					if (accepted)
					{
						SetCharacter(i, index);
					}
					// The pick is written to the player found by ID as well as through
					// SetCharacter, and the lobby string is marked stale.
					PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(i);
					if (playerInfo != null)
					{
						GamePlayerInfo player = (GamePlayerInfo)playerInfo;
						player.SelectedCharacter = index;
						_lobbyCharacterInfoDirty = true;
					}
					return true;
				}

				case CharacterSelectionContextMessage.ConfirmPaletteSelection:
				{
					int i = packetReader.ReadByte();
					byte index = packetReader.ReadByte();
					byte palette = packetReader.ReadByte();
					bool skipped = packetReader.ReadBoolean();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					// The local forced-classic-palette setting overrides the received palette with
					// 1.
					if (SettingsSaveGame.StaticForceClassicPalette)
					{
						palette = 1;
					}                    
					SetPalette(i, palette);
					PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(i);
					if (playerInfo != null)
					{
						GamePlayerInfo player = (GamePlayerInfo)playerInfo;
						player.SelectedPalette = palette;
						_lobbyCharacterInfoDirty = true;
						// The sender's skipped flag is stored, so the panel can tell a palette
						// that was chosen apart from one that was skipped.
						_panels[i].IsRemotePaletteSelected = true;
						_panels[i].IsRemotePaletteSkipped = skipped;
                    }
					return true;
				}
				case CharacterSelectionContextMessage.CancelCharacterSelection:
				{
					int i = packetReader.ReadByte();
					PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(i);
					// Only players that have a save are cleared. The palette returns to 1,
					// matching CancelCharacter.
					if (playerInfo != null && playerInfo.Save != null)
					{
						GamePlayerInfo player = (GamePlayerInfo)playerInfo;
						player.SelectedCharacter = Character.ID_Error;
						player.SelectedPalette = 1;
						_lobbyCharacterInfoDirty = true;
					}
					return true;
				}
				case CharacterSelectionContextMessage.CancelPaletteSelection:
				{
					int i = packetReader.ReadByte();
					PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByID(i);
					if (playerInfo != null && playerInfo.Save != null && IsValidPanelIndex(i))
					{
						_panels[i].IsRemotePaletteSelected = false;
						_panels[i].IsRemotePaletteSkipped = false;
					}
					return true;
				}
				case CharacterSelectionContextMessage.MoveContinueSelection:
				{
					int i = packetReader.ReadByte();
					bool continueSelection = packetReader.ReadBoolean();
					if (IsValidPanelIndex(i))
					{
						_panels[i].ContinueSelection = continueSelection;
					}
					return true;
				}
				case CharacterSelectionContextMessage.ContinueAction:
				{
					int i = packetReader.ReadByte();
					bool usingContinue = packetReader.ReadBoolean();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					// Only the host spends continues. It accepts while ArcadeContinuesLeft is
					// above zero and denies otherwise, queuing the reply for Tick. A client
					// getting this message, or any decline, goes straight to game over.
					if (usingContinue && NetworkManagerBase.Singleton.IsHost)
					{
						if (GameInfo.Singleton.ArcadeContinuesLeft > 0)
						{
							_acceptedContinueQueue.Enqueue(i);
							_panels[i].UseContinue();
						}
						else
						{
							_deniedContinueQueue.Enqueue(i);
							_panels[i].GoToGameOver();
						}
					}
					else
					{
						_panels[i].GoToGameOver();
					}
					return true;
				}
				case CharacterSelectionContextMessage.ConfirmUseContinue:
				{
					int i = packetReader.ReadByte();
					bool usingContinue = packetReader.ReadBoolean();
					if (!IsValidPanelIndex(i))
					{
						return true;
					}
					// This is the host's verdict, applied as-is on every receiver.
					if (usingContinue)
					{
						_panels[i].UseContinue();
					}
					else
					{
						_panels[i].GoToGameOver();
					}
					return true;
				}

			}
			return false;
		}

		public void WriteNetworkGameSync(BinaryWriter writer)
		{
			// Writes every panel in slot order followed by MaxPlayerAllowed as one byte.
			// ReadNetworkGameSync must read in exactly this order.
			for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; i++)
			{
				_panels[i].WriteNetworkGameSync(writer);
			}

			writer.Write((byte)MaxPlayerAllowed);
		}

		public bool ReadNetworkGameSync(BinaryReader packetReader)
		{
			for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; i++)
			{
				_panels[i].ReadNetworkGameSync(packetReader);
			}

			// Assigning through the property re-runs AdjustPanelsEnabled with the synced limit.
			MaxPlayerAllowed = packetReader.ReadByte();

			return true;
		}
	}
}
