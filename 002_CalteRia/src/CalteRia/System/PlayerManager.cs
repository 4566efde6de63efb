#region File Description
//-----------------------------------------------------------------------------
// PlayerManager
//
// This class manages the controlling player(s), their controllers and saves,
// and keeps the players in step across a network session.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Paris.System.Input;
using CalteRia.Save;
using CalteRia.Messaging;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.System.Networking;
using System.IO;
#endregion
namespace CalteRia.System
{
	public class PlayerManager : ParisObject
	{
		#region Fields
		private List<PlayerInfo> _playerInfo = new List<PlayerInfo>();
		#endregion

		#region Fields
		private static Type _saveType = null;
		private bool _sendSave = false;
		#endregion

		#region Fields

		private static Type networkControllerType = null;
		private static Type localControllerType = null;
		#endregion

		#region Fields

		private Dictionary<int, byte> _playerNetSync  = new Dictionary<int,byte>();
		#endregion
		#region Fields
		private static PlayerManager singleton = null;
		private bool synched = false;
		private bool requestedSave = false;
		private bool needToSendNewSync = false;
		private float delayRequestSync = 0;
		private float delayRequestSave = msDelayRequestSave;	// Wait before requesting save, to allow network to do its thing
		private int syncAttempts = 0;
		#endregion
		#region Fields
		private const float msDelayRequestSync = 3.0f;
		private const float msDelayRequestSave = 3.0f;	
		private bool _doReadyUp = false;
		private static object _playermutex = new object();
		public static Type PlayerInfoType { get; set; } = typeof(PlayerInfo);
		public static bool SingletonCreated = false;
		public static Type DebugControllerType { get; set; } = null;

		#endregion
		#region Properties
		public bool CollisionVisible { get { return false; } set { } }
		#endregion

		#region Singleton
		public static PlayerManager Singleton
		{
			get
			{
				if ( singleton == null )
				{
					SingletonCreated = true;
					singleton = new PlayerManager();
					singleton.Init();
				}
				return singleton;
			}
		}
		#endregion

		#region Queries
		public bool Synched
		{
			get
			{
				if ( NetworkManager.Singleton.IsHost )
					return true;

				return synched;
			}
			set
			{
				synched = value;
				if ( !value ) 
					_playerNetSync.Clear();
			}
		}

		public bool ReadyForOnline
		{
			get
			{
				foreach ( PlayerInfo player in Players )
					if ( player.NetInfo == null )
						return false;

				return true;
			}
		}
		#endregion
		#region Singleton

		static public Type SaveGameType
		{ set { _saveType = value; } }
		#endregion

		#region Singleton

		static public Type LocalControllerType
		{ set { localControllerType = value; } }
		#endregion

		#region Singleton

		static public Type NetworkControllerType
		{ set { networkControllerType = value; } }
		#endregion

		#region Singleton
		public List<PlayerInfo> Players
		{
			get
			{
				return _playerInfo;
			}
		}
		public PlayerInfo NetworkedHostPlayer
		{
			get
			{
				if ( NetworkManager.Singleton.IsConnected && NetworkManager.Singleton.Host != null )
				{
					PlayerInfo output = Singleton.GetPlayerByNetInfo( NetworkManager.Singleton.Host.GetUniqueID() );
					if ( output != null )
						return output;
				}
				return LocalHostPlayer;
			}
		}
		public PlayerInfo LocalHostPlayer
		{
			get
			{
				foreach ( PlayerInfo player in Players )
				{
					if ( player.IsLocalPlayer )
						return player;
				}
				return null;
			}
		}
		#endregion

		#region Initialization & Uninitialization
		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();

			//add links to message types
			LinkMessage( (int)MessageType.RequestPlayerSync );
			LinkMessage( (int)MessageType.RequestNetworkSave );
		}
		#endregion
		#region Public
		public bool ControllerAlreadyUsed(ParisInputType inputType, ulong handle)
		{
			// This should iterate through the local users and return  true if a matching
			// device type and handle match are already used.  This catches against double-plugging of a controller with a built-in keyboard.
			foreach ( PlayerInfo player in Players )
			{
				#if IOS
				if ( player.Controller.GetControllerType() == default( ParisInputType ) && inputType == ParisInputType.Touch )
					return true;
				#endif
				// check controller type, type, and then handle
				if ( player.Controller != null && player.Controller.GetControllerType() == inputType && player.Controller.InputHandle == handle )
				{
					return true;
				}
			}
			return false;
		}
		public GuestID GetLocalGuests()
		{
			GuestID output = GuestID.Main;
			foreach ( PlayerInfo player in Players )
			{
				if ( player.IsLocalPlayer )
				{
					if ( player.NetInfo != null )
						output|= player.NetInfo.Guest;
				}
			}
			return output;
		}
		public IEnumerable<NetworkUserInfo> GetNetworkUsersByGuestID( GuestID guestID )
		{
			if ( guestID == GuestID.None )
				yield break;

			foreach ( PlayerInfo player in Players )
			{
				if ( player.NetInfo != null && ( player.NetInfo.Guest & guestID ) != 0 )
				{
					yield return player.NetInfo;
				}
			}
		}
		public List<T> GetUniquePlayerSaves<T>()
		{
			List<T> output = new List<T>();
			foreach ( PlayerInfo player in Players )
			{
				if ( player.Save != null && ( player.Save ) is T )
				{
					if ( !output.Contains( (T)(object)( player.Save ) ) )
						output.Add( (T)(object)( player.Save ) );
				}
			}
			return output;
		}
		NetworkUserInfo GetAvailableNetworkUser( bool local )
		{
			uint remoteCount = NetworkManager.Singleton.GetMemberCount();
			for ( uint i = 0; i < remoteCount; i++ )
			{
				NetworkUserInfo info = NetworkManager.Singleton.GetMemberInfo( i );
				if ( info != null && info.IsLocal == local )
				{
					bool found = false;
					foreach ( PlayerInfo playerInfo in Players )
					{
						if ( playerInfo.NetInfo == null )
							continue;
						int id = playerInfo.NetInfo.GetUniqueID();
						int netinfoID = info.GetUniqueID();
						if ( id == info.GetUniqueID() )
							found = true;
					}
					if ( !found )
						return info;
				}
			}
			return null;
		}
		public void JoinNetworkGame()
		{
			foreach ( PlayerInfo playerInfo in Players )
			{
				playerInfo.JoinNetworkGame();
			}
		}
		private void SendSave()
		{
			// Host sends local saves
			foreach ( PlayerInfo playerInfo in Players )
			{
				if ( playerInfo.IsLocalPlayer )
				{
					if ( playerInfo.Save == null )
						return;
					if (EngineSettings.Singleton.HasOnlineMultiplayer)
					{
						NetworkManager.Singleton.PacketMan.Write((byte)PacketType.Savegame, playerInfo, true);
						NetworkManager.Singleton.PacketMan.Write(9, playerInfo, true);
					}
				}
			}
			foreach ( PlayerInfo playerInfo in Players )
			{
				if ( playerInfo.IsLocalPlayer )
				{
					if (EngineSettings.Singleton.HasOnlineMultiplayer)
					{
                    NetworkManager.Singleton.PacketMan.Write((byte)PacketType.Savegame, playerInfo, true);
                    NetworkManager.Singleton.PacketMan.Write(9, playerInfo, true);
					}
				}
			}

			_sendSave = false;    
		}
		#endregion
		#region Public
		public PlayerInfo AddPlayer( ParisInputType inputType, UInt64 handle, bool authorized = false )
		{
			PlayerSave save = null;
			bool isLocal = inputType != ParisInputType.Network;
			if ( isLocal && !authorized && LocalHostPlayer != null )
			{
				NetworkManager net = NetworkManager.Singleton;
				if ( net.IsConnected )
				{
					bool isHost = false;
					if ( !net.IsHost  )  
					{
						if ( EngineSettings.Singleton.HasOnlineMultiplayer && PacketRequestGuestJoin.CanRequestJoin() )
							net.PacketMan.Write( (byte)PacketType.RequestGuestJoin, new PacketRequestGuestJoin.RequestJoinInfo( inputType, handle, PacketRequestGuestJoin.GuestRequestType.Join ), true, net.Host );
						return null;
					}
				}
			}

			NetworkUserInfo userInfo = GetAvailableNetworkUser( isLocal );
			if ( userInfo == null && isLocal )
			{
				if ( isLocal && NetworkManager.Singleton.IsHost && NetworkManager.Singleton.IsConnected )
				{
					userInfo = NetworkManager.Singleton.AddLocalGuest( inputType, handle );

					PlayerInfo player = GetPlayerByNetInfo( userInfo.GetUniqueID() );
					return player;
				}
			}

			byte playerID = FindAvailableID( userInfo );

			MainController newController = null;
			if ( inputType == ParisInputType.Debug && DebugControllerType != null )
				newController = (MainController)Activator.CreateInstance( DebugControllerType );
			else
				newController = (MainController)Activator.CreateInstance( isLocal ? localControllerType : networkControllerType );
			newController.Reset( );
			newController.SetInputType( inputType, handle );

			if ( isLocal )
			{
				int playerCount = 0;

				save = SaveSystemBase.Singleton.GetSaveOfType<PlayerSave>( playerCount );// Get existing save
			}
			else
			{
				save = (PlayerSave)Activator.CreateInstance( _saveType, new object[] { (byte)playerID } );
				save.IsLocal = false;
			}

			if ( save == null )
				return null;

			if ( !isLocal )
			{
				save.RequestLoad = true;
				save.SaveDisabled = true;
				if ( !requestedSave )
				{
					if (EngineSettings.Singleton.HasOnlineMultiplayer)
						NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.Message, new PacketMessageInfo( null, null, (int)MessageType.RequestNetworkSave, null ), true, null );
					requestedSave = true;
				}
			}

			PlayerInfo info = (PlayerInfo)Activator.CreateInstance( PlayerInfoType, new object[] { inputType, playerID, newController, save } );
			info.NetInfo = userInfo;
			if ( isLocal )
				info.SetReady( ContextManager.Singleton.CurrentContextNameStripped );

			MarkSaveUsed( save, info, true );
			info.Reset();

			lock ( _playermutex )
			{
				_playerInfo.Add( info );
			}

			MessageSystem.Singleton.SendMessage( null, (int)MessageType.JoinGame, new JoinLeaveGameExtraInfo( info ), false, false );
			return info;
		}
		public void RemoveLocalGuests()
		{
			for ( int i = Players.Count - 1; i >= 0; )
			{
				if ( Players[i].IsLocalPlayer && Players[i] != LocalHostPlayer )
				{
					RemovePlayer( Players[i].PlayerID );
					i = Players.Count - 1;
				}
				else
					i--;
			}
		}
		public PlayerInfo GetPlayer( int index )
		{
			PlayerInfo player = null;
			lock ( _playermutex )
			{
				if ( index < Players.Count )
				{
					player = Players[index];
				}
			}
			return player;
		}
		public int GetPlayerCount()
		{
			int playerCount = 0;
			lock ( _playermutex )
			{
				playerCount = Players.Count;
			}
			return playerCount;
		}
		public PlayerInfo GetPlayerByID( int i_playerID )
		{
			foreach ( PlayerInfo playerInfo in Players )
			{
				if ( playerInfo.PlayerID == i_playerID )
					return playerInfo;
			}
			return null;
		}
		public bool HasNetworkPlayers()
		{
			for ( int i = 0; i < Players.Count; i++ )
				if ( Players[i].IsNetworkPlayer )
					return true;

			return false;
		}
		public PlayerInfo GetPlayerByNetInfo( int netInfoUniqueID )
		{
			foreach ( PlayerInfo playerInfo in Players )
			{
				if ( playerInfo.NetInfo != null && netInfoUniqueID == playerInfo.NetInfo.GetUniqueID() )
					return playerInfo;
			}
			return null;
		}
		public uint GetLocalPlayerCount()
		{
			uint count = 0;
			foreach ( PlayerInfo player in Players )
			{
				if ( player.IsLocalPlayer )
					count++;
			}
			return count;
		}
		public int GetMaxLocalPlayers()
		{
			bool multipleControllerSupport = true;

			return 6;
		}
		public uint GetTotalGuestCount()
		{
			uint count = 0;
			foreach ( PlayerInfo player in Players )
			{
				if ( player.NetInfo != null && player.NetInfo.IsGuest )
					count++;
			}
			return count;
		}
		#endregion
		public override void ProcessMessage( ParisObject sender, int messageType, MessageExtraInfo param )
		{
			base.ProcessMessage( sender, messageType, param );
			switch ( (MessageType)messageType )
			{
				case MessageType.RequestPlayerSync:
					if ( NetworkManager.Singleton.IsHost && Synched )
						needToSendNewSync = true;
					break;
				case MessageType.RequestNetworkSave:
					_sendSave = true;	// An improvement would be a callback which will request a save immediately after the profile system has completed all of its saves.
					break;
			}
		}
		#region Private
		// Host's method
		private byte FindAvailableID(NetworkUserInfo userInfo)
		{
			// Local player on network will keep its ID until the game is over
			if ( NetworkManager.Singleton.IsConnected && !NetworkManager.Singleton.IsHost && userInfo != null)
			{
				if ( _playerNetSync.ContainsKey( userInfo.GetUniqueID() ) )
				{
					return _playerNetSync[userInfo.GetUniqueID()];
				}
			}

			byte current = 0;
			bool found = true;
			while ( found )
			{
				found = false;
				for ( int i = 0; i < Players.Count && !found; i++ )
					if ( Players[i].PlayerID == current )
						found = true;

				if ( found )
					current++;
			}
			return current;
		}
		#endregion
		#region Public
		public void RemovePlayer( int playerID )
		{
			lock ( _playermutex )
			{
				for ( int i = Players.Count - 1; i >= 0; i-- )
				{
					PlayerInfo player = Players[i];
					if ( player.PlayerID == playerID )
					{
						MessageSystem.Singleton.SendMessage( null, (int)MessageType.LeaveGame, new JoinLeaveGameExtraInfo( player ), false, false );
						if ( player.IsLocalPlayer && player.Save != null )
						{
							player.Save.RequestSave = true;
							MarkSaveUsed( player.Save, player, false );
						}
						if ( player.NetInfo != null )
						{
							NetworkManager.Singleton.RemoveMember( player.NetInfo );
						}

						player.Dispose();
						_playerInfo.RemoveAt( i );
						return;
					}
				}
			}
		}
		public void RestoreMarkSaveAsUsed()
		{
			foreach ( PlayerInfo player in Players )
			{
				if ( player.Save != null )
					player.Save.Used = true;
			}
		}
		void MarkSaveUsed( PlayerSave save, PlayerInfo user, bool used )
		{
			bool shared = false;
			foreach ( PlayerInfo info in Players )
			{
				if ( info == user )
					continue;
				if ( info.Save == save )
					shared = true;
			}

			// if nobody else has a reference to this save, mark it as used.
			if ( !shared )
				save.Used = used;
		}
		#endregion

		#region Initialization
		public override void Init()
		{
			base.Init();
			InitSaves();
		}
		public void InitSaves()
		{
			if ( !ContextManager.Singleton.EditorMode )
			{
				for ( int i = 0; i < EngineSettings.Singleton.MaxPlayers; i++ )
					SaveSystemBase.Singleton.AddSave( (SaveBase)Activator.CreateInstance( _saveType, new object[] { i } ) );
			}
		}
		#endregion

		#region Uninitialization
		public override void Uninit()
		{
			base.Uninit();

			singleton = null;
		}

		public void ResetReady()
		{
			foreach ( PlayerInfo player in Singleton.Players )
			{
				player.ResetReady();
			}

			if (EngineSettings.Singleton.HasOnlineMultiplayer)
				NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.PlayerReady, null, true );
		}
		public void ReadyUp()
		{
			_doReadyUp = true;
		}
		public void RemoveAllPlayers()
		{
			for ( int i = Players.Count - 1; i >= 0; i-- )
				RemovePlayer( _playerInfo[i].PlayerID );
		}

		public bool IsHost( PlayerInfo i_playerInfo )
		{
			if ( NetworkManager.Singleton.IsConnected && !NetworkManager.Singleton.IsHost )
			{
				return false;
			}

			return IsLocalHost( i_playerInfo );
		}
		/// <summary>
		/// returns if player is the first local player in list.
		/// </summary>
		/// <param name="i_playerInfo"></param>
		/// <returns></returns>
		public bool IsLocalHost( PlayerInfo i_playerInfo )
		{
			for ( int i = 0; i < Players.Count; i++ )
			{

				if ( Players[i].IsLocalPlayer )
					return ( Players[i] == i_playerInfo );
			}
			return false;
		}

		public PlayerInfo GetLocalHost()
		{
			for ( int i = 0; i < Players.Count; i++ )
			{

				if ( Players[i].IsLocalPlayer )
					return ( Players[i] );
			}
			return null;
		}
		public void ResetPlayers()
		{
			for ( int i = _playerInfo.Count - 1; i >= 0; i-- )
				RemovePlayer( _playerInfo[i].PlayerID );
		}
		public void ResetPlayerIDs()
		{
			if ( !NetworkManager.Singleton.IsConnected )
			{
				for ( int i = _playerInfo.Count - 1; i >= 0; i-- )
					_playerInfo[i].ForcePlayerID( (byte)i );
			}
		}
		#endregion

		#region Input Handling
		#region Update
		public void Tick(float deltaTime)
		{
			UpdatePlayers( deltaTime );

			requestedSave = false;

			if ( _doReadyUp )
			{
				string currentContext = ContextManager.Singleton.CurrentContextNameStripped;
				foreach ( PlayerInfo player in PlayerManager.Singleton.Players )
				{
					if ( player.IsLocalPlayer )
                    {
                        player.SetReady( currentContext );
                    }
				}
				_doReadyUp = false;
			}

			if ( PlayerManager.Singleton.ReadyForOnline )
			{
				bool sendPlayerSync = false;
				if ( needToSendNewSync )
				{
					if (EngineSettings.Singleton.HasOnlineMultiplayer)
						NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.SynchPlayerManager, null, true );
					needToSendNewSync = false;
					sendPlayerSync = true;
				}

				// Host looks through list of network player and sends out any changes 
				foreach ( PlayerInfo player in Players )
				{
					if ( player.IsNetworkPlayer && player.NetInfo != null )
					{
						if ( player.NetInfo.NeedsSync == true )
						{
							if ( !player.NetInfo.IsGuest )
							{
								NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.PlayerInfo, player.NetInfo, true, player.NetInfo );
								// Host notifies Clients that they have new sync and not to start the game yet
								if ( !sendPlayerSync )
									NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.SynchPlayerManager, null, true, player.NetInfo );
							}
							player.NetInfo.NeedsSync = false;
						}
					}
				}
			}
		}
		#endregion

		#region Debug Functionality
		public void RenderDebug()
		{
		}
		#endregion
		#endregion

		#region Update controllers

		void UpdatePlayers( float deltaTime )
		{
			bool needRequestSave = false;
			bool needRequestPlayerSync = false;
			int activePlayers = 0;
			int localPlayers = 0;

			List<byte> playerIDsToRemove = new List<byte>();
			// Update all the players - cache off the ones so they can be deleted later if necessary.
			lock ( _playermutex )
			{
				for ( int i = Players.Count - 1; i >= 0; i-- )
				{
					if ( Players[i] == null )
						continue;

					Players[i].Tick( deltaTime );

					Players[i].Controller?.Tick( deltaTime );

					// Sets the NetInfo to the first available one after a new player has
					// joined the game. 
					if ( Players[i].NetInfo == null )
					{
						if ( NetworkManager.Singleton.IsConnected )
						{
							Players[i].NetInfo = this.GetAvailableNetworkUser( Players[i].IsLocalPlayer );
						}
					}

					// Remove network players that do not exist anymore.
					if ( Players[i].IsNetworkPlayer )
					{
						if ( !NetworkManager.Singleton.IsPlayerStillInGame(Players[i].NetInfo) )
						{
							playerIDsToRemove.Add( Players[i].PlayerID );
						}
						else
						{
							if ( Players[i].Save != null && !Players[i].Save.Loaded )
								needRequestSave = true;
							activePlayers++;
						}
					}
					else
					{
						localPlayers++;
					}
				}
			}

			foreach ( byte playerToRemove in playerIDsToRemove )
				RemovePlayer( playerToRemove );

			if ( needRequestSave )
			{
				delayRequestSave -= deltaTime;
				if ( delayRequestSave <= 0 )
				{
					if (EngineSettings.Singleton.HasOnlineMultiplayer)
						NetworkManager.Singleton.PacketMan.Write( (byte)PacketType.Message, new PacketMessageInfo( null, null, (int)MessageType.RequestNetworkSave ), false, null );
					delayRequestSave = msDelayRequestSave;
				}
			}

			if ( NetworkManager.Singleton.IsConnected )
			{
				uint count = NetworkManager.Singleton.GetRemoteUserCount();

				// Create player if needed
				for ( int i = activePlayers; i < (uint)( count ); i++ )
				{
					PlayerInfo newPlayerInfo = AddPlayer( ParisInputType.Network, 0, false );
					if ( newPlayerInfo != null )
						_sendSave = true; // CLIENT: When a new player joins, send out save, because old ones are now invalid
				}

				if ( _sendSave )
				{
					SendSave();
				}
			}

			// If clients are synced, then they have unique player IDs and are safe to run the game ( add players, etc ) 
			if ( needRequestPlayerSync )
			{
				delayRequestSync -= deltaTime;
				if ( delayRequestSync <= 0 )
				{
					if ( syncAttempts > 20 ) // 20 times 3 seconds = 60 seconds.
					{
						NetworkManager.Singleton.Disconnect( false );
						syncAttempts = 0;
					}
					else
					{
						syncAttempts++;

						MessageSystem.Singleton.SendMessage( null, (int)MessageType.RequestPlayerSync, null, true, false );
						delayRequestSync = msDelayRequestSync;
					}
				}
			}

		}
		#endregion

		private ulong GetAvailablePlayerAccountID()
		{
			uint count = NetworkManager.Singleton.GetRemoteUserCount();

			return 0;
		}
        #region Data
        public bool IsIDAlreadyInGame( int playerID )
		{
			foreach ( PlayerInfo info in Players )
			{
				if ( info.PlayerID == playerID )
					return true;
			}
			return false;
		}
		#endregion
		public bool IsControllerInUse( ParisInputType input, ulong handle )
		{
			bool result = false;
			lock ( _playermutex )
			{
				foreach ( PlayerInfo player in Players )
				{
					if ( player.Controller != null && player.Controller.GetControllerType() == input && player.Controller.InputHandle == handle )
						result = true;
				}
			}
			return result;
		}

		public void WritePacket( BinaryWriter packetWriter )
		{
			if ( NetworkManager.Singleton.IsHost )
			{
				// Write player ID count
				packetWriter.Write( Players.Count );

				for ( int n = 0; n < Players.Count; n++ )
				{
					// Write player (network ) IDs
					if ( NetworkManager.Singleton.IsHost )
						packetWriter.Write( Players[n].PlayerID );

					// Write player network infos
					packetWriter.Write( Players[n].NetInfo.GetUniqueID() );
				}
			}
		}

		public void ReadPacket( BinaryReader packetReader )
		{
			_playerNetSync.Clear();
			
			int madePlayerCount = packetReader.ReadInt32();
			if ( packetReader.BaseStream.CanSeek )
			{
				long remainingEntries = ( packetReader.BaseStream.Length - packetReader.BaseStream.Position ) / ( sizeof( byte ) + sizeof( int ) );
				madePlayerCount = (int)Math.Min( (long)madePlayerCount, remainingEntries );
			}
			for ( int i = 0; i < madePlayerCount; i++ )
			{
				byte id = packetReader.ReadByte();
				int netUniqueID = packetReader.ReadInt32();
				_playerNetSync[netUniqueID] = id;
			}

			foreach ( PlayerInfo player in Players )
			{
				if ( player.NetInfo == null )
					continue;

				if ( _playerNetSync.ContainsKey( player.NetInfo.GetUniqueID() ) )
					player.ForcePlayerID( _playerNetSync[player.NetInfo.GetUniqueID()] );
				else
				{
					// This will happen if a client is spoofed to join the game.
				}
			}
			Synched = true;
			syncAttempts = 0;
		}
		
		
	}
}
