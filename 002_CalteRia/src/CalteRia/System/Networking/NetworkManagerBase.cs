/*
 * Manages an online multiplayer session for the game: session state, the member list, lobby codes,
 * invites, friend lobby lookups, lobby and member metadata, and the per-frame packet pump. Callers
 * request operations such as hosting, joining or joining an invite by setting DesiredState, and
 * TransitionToDesiredState or a disconnect carries them out. Tick is the main loop: it ages remote
 * members, expires invites, and starts at most one friend-lobby fetch at a time. While connected
 * it also flushes written packets, receives, serves sync requests, and pushes dirty metadata under
 * rate limiters. Shared collections such as members and friend lobbies are guarded by their own
 * locks, while platform subclasses fill in the empty virtual transport hooks.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics; // Stopwatch
using System.IO;
using System.Reflection;
using Paris;
using CalteRia;
using Paris.System.Input;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Data;
using Newtonsoft.Json;
using Microsoft.Xna.Framework;

namespace CalteRia.System.Networking
{
	/// <summary>
	/// Abstract base for the platform network manager. Singleton always constructs NetworkManager,
	/// so that subclass is the instance every static caller reaches.
	/// </summary>
	public abstract class NetworkManagerBase : IDisposable
	{
		/// <summary>
		/// Length of a joinable lobby code, matching the five characters GetLobbyID builds;
		/// LobbyCode returns "" for any lobby id of another length.
		/// </summary>
		public const int LOBBYCODE_LENGTH = 5;
		/// <summary>
		/// Marks "no channel assigned". Channel starts with it, JustEnteredLobby resets to it when
		/// joining someone else's lobby, and ValidateChannels and EveryoneReadyToPlay treat it as
		/// unassigned.
		/// </summary>
		public const byte INVALID_CHANNEL = 255;

		public const string SERVER_TRIBUTE_ONLY = "TRIBUTE_ONLY";
		public const string SERVER_VERSION = "SERVER_VERSION";

		public const NetworkGameType DEFAULT_GAMETYPE = NetworkGameType.Public;

		public const float DELAY_KICK_PLAYER = 8f;

		// Lobby
		protected int _frameCount = 0;
		/// <summary>
		/// Created only by Init when online multiplayer is enabled, otherwise it stays null, so
		/// Disconnect, SendPackets and the PacketMan.Tick call test it first.
		/// </summary>
		protected PacketManager _packetManager;

		private bool _receivedGameSync = false;

		/// <summary>
		/// Tick clears this at the start of every frame, so a value set by a subclass is visible
		/// only until the next Tick.
		/// </summary>
		public bool HostJustChanged { get; protected set; } = false;
		public bool LobbyLocked { get; protected set; } = false;
		public byte Channel { get; private set; } = INVALID_CHANNEL;
		public List<NetworkChannelInfo> NetworkChannels { get; set; } = null;
		public NetworkUserInfo Host { get; set; } = null;

		public List<LobbyInfo> Lobbies { get; private set; } = new List<LobbyInfo>();
		/// <summary>
		/// CurrentState is what the session is doing now; DesiredState is the operation requested.
		/// Disconnect(true) leaves DesiredState alone so the requested operation survives the
		/// teardown.
		/// </summary>
		public NetworkSessionState CurrentState { get; protected set; } = NetworkSessionState.Disconnected;
		protected NetworkSessionState DesiredState { get; set; } = NetworkSessionState.Disconnected;

		/// <summary>
		/// Id of the lobby we are in; LobbyCode exposes it only when it is code-length, and
		/// InviteNetworkUser passes it to the invited user.
		/// </summary>
		protected string _currentLobbyId = "";

		// If this is set, Tick() will call 'Disconnect()'
		private bool _delayedDisconnect = false;

		// debug display in lobby
		public virtual bool IsSupported { get { return true; } }
		protected StringBuilder _sBytesSent = new StringBuilder(64);
		protected StringBuilder _sBytesReceived = new StringBuilder(64);

		/// <summary>
		/// Set through CurrentSender, which also resets that user's LastPlayerUpdate.
		/// </summary>
		private NetworkUserInfo _currentSender = null;
		protected bool _bInitialized = false;

		/// <summary>
		/// The next four fields hold the arguments TransitionToDesiredState replays for the pending
		/// DesiredState.
		/// </summary>
		protected LobbyInfo _lobbyToJoin = null;
		protected string _inviteToJoin = "";
		protected string _lobbyToFind = "";
		protected NetworkGameType _gameType = NetworkGameType.Public;
		/// <summary>
		/// Capacity used by AddMember and IsFull; it stays 0 until HostGame or
		/// ChangeLobbyMaxPlayers sets it, so until then every AddMember fails and IsFull is true.
		/// </summary>
		protected uint _maxPlayers = 0;

		public const ulong INVALID_MEMBER_ID = 0ul;

		// room search rules
		protected List<NetworkFindRules> _findrules = new List<NetworkFindRules>();

		/// <summary>
		/// Guards _members; every read or write of the list in this class takes this lock.
		/// </summary>
		protected object _memberLock = new object();
		protected List<NetworkUserInfo> _members = new List<NetworkUserInfo>();


		// Pooling
		private SortedList<int, Queue<Packet>> _packetsPool = new SortedList<int, Queue<Packet>>();
		/// <summary>
		/// SortedList keeps buckets in ascending capacity order, so AllocatePacket's forward scan
		/// finds the smallest bucket that fits.
		/// </summary>
		private object allocationLock = new object();

		/// <summary>
		/// Guest approvals queued by QueueSlotSave; Tick drains all of them each frame into
		/// reliable RequestGuestJoin packets marked HostAccept.
		/// </summary>
		private Queue<KeyValuePair<NetworkUserInfo, InputHandlePair>> _approvedGuestRequestsReadyToSend = new Queue<KeyValuePair<NetworkUserInfo, InputHandlePair>>();
        private List<PlayerInfo> _syncGameRequests = new List<PlayerInfo>();
        private List<NetworkUserInfo> _friends = new List<NetworkUserInfo>();

		protected object _friendLobbyLock = new object();
		/// <summary>
		/// Friend lobby cache keyed by lobby id. A null value is a placeholder for an id that has
		/// been queued but not yet fetched.
		/// </summary>
		protected Dictionary<string, LobbyInfo> _friendLobbies = new Dictionary<string, LobbyInfo>();
		/// <summary>
		/// Ids waiting to be fetched. Tick hands one to FetchFriendLobby per limiter tick, and only
		/// while _fetchingFriendLobbyID is empty.
		/// </summary>
		private Queue<string> _friendLobbiesToFetchLobbies = new Queue<string>();
		protected string _fetchingFriendLobbyID = "";

		/// <summary>
		/// Attempt counter reset by HostGame; GetLobbyID builds a fresh code when it is 0 and gives
		/// up (returns null) at 20.
		/// </summary>
		protected int _createLobbyIdAttempts = 0;
		protected string _currentLobbyIdAttempt = "";

		private float _lobbyUpdateTimer = 0f;

		/// <summary>
		/// Written only through MaxLocalGamers, whose setter turns any value above 2 into 4.
		/// </summary>
		protected static int _maxLocalPlayers = 4;
		protected static string s_entryOnConnect = "";

		#region Invites
		private List<NetworkInviteInfo> _invites = new List<NetworkInviteInfo>();
		#endregion

		public NetworkManagerBase()
		{

		}

		/// <summary>
		/// Finalizer path calls Dispose(false), which does nothing here because cleanup requires
		/// disposing to be true.
		/// </summary>
		~NetworkManagerBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected bool mIsDisposed = false;
		/// <summary>
		/// Runs cleanup once, only on an explicit Dispose; mIsDisposed stops a second call from
		/// disconnecting again.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !mIsDisposed)
			{
				mIsDisposed = true;

				Disconnect();
			}
		}

		/// <summary>
		/// Created lazily and initialised on first access. The null check is not locked, so first
		/// access is expected from a single thread.
		/// </summary>
		public static NetworkManager Singleton
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = new NetworkManager();
					_singleton.Init();
				}

				return _singleton;
			}
		}
		protected static NetworkManager _singleton = null;

		/// <summary>
		/// _bInitialized makes repeated calls no-ops, so the packet manager is built at most once
		/// per instance.
		/// </summary>
		protected virtual void Init()
		{
			if (_bInitialized == false)
			{
				if (EngineSettings.Singleton.HasOnlineMultiplayer)
				{
					// Initialize Packets
					_packetManager = new PacketManager();
					_packetManager.Init();
				}

				_bInitialized = true;
			}
		}

		/// <summary>
		/// ValidateChannels counts this five seconds down by deltaTime and skips its checks until
		/// it reaches zero.
		/// </summary>
		public void DelayContextValidation()
		{
			_delayContextValidation = 5.0f;
		}

		// Testing
		public virtual bool CanConnect(int i_playerId)
		{
			return true;
		}

		public virtual void SetChannel(byte channel)
		{
			Channel = channel;
		}

		/// <summary>
		/// Returns null for an empty id, an unknown id, or an id that only holds the
		/// not-yet-fetched placeholder.
		/// </summary>
		public LobbyInfo GetFriendLobby(string lobbyid)
		{
			if (string.IsNullOrEmpty(lobbyid))
				return null;

			LobbyInfo ret = null;

			lock (_friendLobbyLock)
			{
				if (_friendLobbies.ContainsKey(lobbyid))
					ret = _friendLobbies[lobbyid];
			}

			return ret;
		}

		/// <summary>
		/// An existing entry is only overwritten with a non-null lobby, so a null never erases
		/// fetched data, while a new key is added even with a null value.
		/// </summary>
		protected void SetFriendLobby(string lobbyid, LobbyInfo lobby)
		{
			lock (_friendLobbyLock)
			{
				if (_friendLobbies.ContainsKey(lobbyid))
				{
					if (lobby != null)
						_friendLobbies[lobbyid] = lobby;
				}
				else
					_friendLobbies.Add(lobbyid, lobby);
			}
		}

		public virtual CantConnectError ConnectError(int i_playerId)
		{
			return CantConnectError.Count;
		}

		/// <summary>
		/// Drops earlier invites from the same user, matched by GetUniqueID, so each user keeps at
		/// most one pending invite; the new one has an empty lobby id.
		/// </summary>
		protected void AddInvite(NetworkUserInfo user, string inviteId)
		{
            for (int i = _invites.Count - 1; i >= 0; i--)
            {
                if(_invites[i].User.GetUniqueID() == user.GetUniqueID())
                    _invites.RemoveAt(i);
            }

			_invites.Add(new NetworkInviteInfo(user, inviteId, ""));
		}

		// Internal. Use JoinInvite(NetworkInviteInfo)
		protected void InternalJoinInvite(string id)
		{
			DesiredState = NetworkSessionState.JoiningInvite;
			_inviteToJoin = id;

			// If we're already connected, we need to disconnect first
			if (IsConnected)
				Disconnect(true);
			else
				TransitionToDesiredState();

			// Remove it once they're joined
			for (int i = _invites.Count - 1; i >= 0; --i)
			{
				if (_invites[i].InviteID == id)
					_invites.RemoveAt(i);
			}
		}

		/// <summary>
		/// An invite without an invite id is handled as a lobby search on its LobbyID instead.
		/// </summary>
		public void JoinInvite(NetworkInviteInfo invite)
		{
			_invites.Remove(invite);

			if(string.IsNullOrEmpty(invite.InviteID))
				FindSpecificLobbyToJoinAndJoin(invite.LobbyID);
			else
				InternalJoinInvite(invite.InviteID);
		}

		protected virtual void JoinLobbyInvite(string invite)
		{
			_inviteToJoin = "";
		}

		public void RemoveInvite(NetworkInviteInfo invite)
		{
			_invites.Remove(invite);
		}

		/// <summary>
		/// Called every Tick; iterating backwards keeps RemoveAt from skipping the element after a
		/// removed one.
		/// </summary>
		private void RemoveExpiredInvites()
		{
			for (int i = _invites.Count - 1; i >= 0; --i)
			{
				if (_invites[i].Expired)
					_invites.RemoveAt(i);
			}
		}

		/// <summary>
		/// Base part of hosting: records the game type and size, turns off auto-join, marks
		/// CreatingGame as desired, and resets the attempt counter so the next GetLobbyID starts a
		/// fresh code. TransitionToDesiredState replays this method with the stored arguments.
		/// </summary>
		public virtual void HostGame(NetworkGameType gameType, uint maxPlayers)
		{
			_gameType = gameType;
			_maxPlayers = maxPlayers;
			AutoJoinGames = false;
			DesiredState = NetworkSessionState.CreatingGame;
			_createLobbyIdAttempts = 0;
		}

		public virtual void ChangeLobbyMaxPlayers(uint maxPlayers)
		{
			_maxPlayers = maxPlayers;
		}

		public virtual void ChangeLobbyLocked(bool isLocked)
		{
			LobbyLocked = isLocked;
		}

		/// <summary>
		/// Each LobbyCodeRanges entry's range begins one past the previous entry's CodeRangeEnd.
		/// The method returns the start of the first entry whose Platform has the iOS flag. For
		/// example, if the first entry ends at 'F' and the second has the flag, the result is 'G'.
		/// An empty table yields 'A'.
		/// </summary>
		public char PlatformLobbyCodeRangeStart()
		{
			char range_start = 'A';

			for (int i = 0; i < PlatformsExtraInfo.LobbyCodeRanges.Length; ++i)
			{
				if (((Platforms)PlatformsExtraInfo.LobbyCodeRanges[i].Platform & Platforms.iOS) != 0)
					return range_start;

				range_start = Convert.ToChar(PlatformsExtraInfo.LobbyCodeRanges[i].CodeRangeEnd + 1);
			}

			return range_start;
		}

		/// <summary>
		/// Returns null when lobby codes are off or 20 attempts are used up. On the first attempt,
		/// or after a short previous code, it builds five characters: the first from the
		/// iOS-flagged range, and four from 'A' to 'Z'. Later attempts keep the first four and step
		/// the last letter, so "GKQMZ" becomes "GKQMA". The attempt counter itself is not changed
		/// here.
		/// </summary>
		protected string GetLobbyID()
		{
			if (LobbyCodesEnabled && _createLobbyIdAttempts < 20)
			{
				if (_createLobbyIdAttempts == 0 || _currentLobbyIdAttempt.Length < 5)
				{
					_currentLobbyIdAttempt = "";
					for (int i = 0; i < 5; ++i)
					{
						if (i == 0)
						{
							char range_start = 'A';
							char range_end = 'A';
							// Same range walk as PlatformLobbyCodeRangeStart, but it also records
							// the matching entry's end.
							for (int stupid = 0; stupid < PlatformsExtraInfo.LobbyCodeRanges.Length; ++stupid)
							{
								if (((Platforms)PlatformsExtraInfo.LobbyCodeRanges[stupid].Platform & Platforms.iOS) != 0)
								{
									range_end = PlatformsExtraInfo.LobbyCodeRanges[stupid].CodeRangeEnd;
									break;
								}

								range_start = Convert.ToChar(PlatformsExtraInfo.LobbyCodeRanges[stupid].CodeRangeEnd + 1);
							}

							// Equal bounds are treated as an unknown platform: this happens when
							// the table is empty and both bounds stay 'A', or when the matching
							// range is a single letter.
							if (range_start == range_end)
							{
								throw new NotImplementedException("Unknown platform for lobby code.");
							}

							_currentLobbyIdAttempt += Convert.ToChar(ParisMath.GetRandom(range_start, range_end));
						}
						else
						{
							// 65 is 'A', so offsets 0 to 25 reach 'Z'.
							_currentLobbyIdAttempt += Convert.ToChar(65 + ParisMath.GetRandom(0, 25));
						}
					}
				}
				else
				{
					// Index 4 is the last of the five characters; 90 is 'Z' and wraps to 65, 'A'.
					int end_char = _currentLobbyIdAttempt[4];
					if (end_char == 90)
						end_char = 65;
					else
						end_char += 1;
					_currentLobbyIdAttempt = _currentLobbyIdAttempt.Substring(0, 4);
					_currentLobbyIdAttempt += Convert.ToChar(end_char);
				}

				return _currentLobbyIdAttempt;
			}

			return null;
		}

		/// <summary>
		/// Checks only that the first character lies in the iOS-flagged range computed as in
		/// GetLobbyID; length and later characters are not checked. With a range of 'G' to 'M',
		/// "HABCD" passes and "ABCDE" fails.
		/// </summary>
		public bool ValidateLobbyCode(string lobbyCode)
		{
			if (string.IsNullOrEmpty(lobbyCode))
				return false;

			char first_char = lobbyCode[0];
			char range_start = 'A';
			char range_end = 'A';
			for (int i = 0; i < PlatformsExtraInfo.LobbyCodeRanges.Length; ++i)
			{
				if (((Platforms)PlatformsExtraInfo.LobbyCodeRanges[i].Platform & Platforms.iOS) != 0)
				{
					range_end = PlatformsExtraInfo.LobbyCodeRanges[i].CodeRangeEnd;
					break;
				}

				range_start = Convert.ToChar(PlatformsExtraInfo.LobbyCodeRanges[i].CodeRangeEnd + 1);
			}

			return first_char >= range_start && first_char <= range_end;
		}

		public virtual void FetchFriends()
		{

		}

		public virtual bool ShouldUdpateFriendLobby(NetworkUserInfo friend)
		{
			return true;
		}

		/// <summary>
		/// Base part of a fetch: counts it against the lobby search limiter and marks the id as in
		/// flight, which blocks Tick from starting another fetch.
		/// </summary>
		public virtual void FetchFriendLobby(string lobbyid)
		{
			_lobbySearchRateLimiter.Increment();
			_fetchingFriendLobbyID = lobbyid;
		}

		/// <summary>
		/// Ids already queued are skipped. An id unknown to the cache gets a null placeholder and
		/// is always queued, while a cached id is queued only when forceRefresh is set.
		/// </summary>
		public void EnqueueFetchFriendLobby(string lobbyid, bool forceRefresh = false)
		{
			if (!_friendLobbiesToFetchLobbies.Contains(lobbyid))
			{
				lock (_friendLobbyLock)
				{
					bool force_refresh = forceRefresh;
					if (!_friendLobbies.ContainsKey(lobbyid))
					{
						_friendLobbies.Add(lobbyid, null);
						force_refresh = true;
					}

					if (force_refresh)
						_friendLobbiesToFetchLobbies.Enqueue(lobbyid);
				}
			}
		}

        private RateLimiter _lobbyExtraInfoUpdateRateLimiter = new RateLimiter(80, 60f);
		private RateLimiter _lobbySearchRateLimiter = new RateLimiter(28, 60f);
		private RateLimiter _friendLobbyRefreshRateLimiter = new RateLimiter(2, 60f);
		private RateLimiter _pingRateLimiter = new RateLimiter(1, 8f);
		/// <summary>
		/// Called at the end of every Tick and skipped while a fetch or a search is pending. It
		/// first prunes cached lobbies that no friend is in any more. Then, when both limiters are
		/// ready, it picks the last friend lobby with no fetched data that ShouldUdpateFriendLobby
		/// accepts. Failing that, it picks the cached lobby with the oldest FetchedTime and queues
		/// it with a forced refresh.
		/// </summary>
		public void RefreshFriendsLobbies(float deltaTime)
		{
			_friendLobbyRefreshRateLimiter.Tick(deltaTime);

			if (RefreshingFriendsLobbies || FindingGames)
				return;

			lock (_friendLobbyLock)
			{
				// Ids are collected first because removing from the dictionary while enumerating
				// its keys would throw.
				Queue<string> remove_lobby_ids = new Queue<string>();
				foreach (string lobby_id in _friendLobbies.Keys)
				{
					bool found = false;
					foreach(NetworkUserInfo user_info in _friends)
					{
						if (user_info.LobbyID == lobby_id)
						{
							found = true;
							break;
						}
					}

					if (!found)
						remove_lobby_ids.Enqueue(lobby_id);
				}

				while(remove_lobby_ids.Count > 0)
				{
					string removeid = remove_lobby_ids.Dequeue();
					_friendLobbies.Remove(removeid);
				}
			}

			if(_friendLobbyRefreshRateLimiter.Ready && _lobbySearchRateLimiter.Ready)
			{
				string lobbyToFind = "";
				foreach(NetworkUserInfo user_info in _friends)
				{
					if (!string.IsNullOrEmpty(user_info.LobbyID) && GetFriendLobby(user_info.LobbyID) == null && ShouldUdpateFriendLobby(user_info))
					{
						lobbyToFind = user_info.LobbyID;
					}
				}

				if (string.IsNullOrEmpty(lobbyToFind))
				{
					lock (_friendLobbyLock)
					{
						LobbyInfo stalestLobby = null;
						// The stalestLobby null test makes the first non-null lobby win regardless
						// of this start value; later ones win only with a strictly larger age.
						TimeSpan timeSinceRefresh = TimeSpan.MinValue;
						foreach(KeyValuePair<string, LobbyInfo> pair in _friendLobbies)
						{
							if (pair.Value != null)
							{
								TimeSpan diff = DateTime.Now - pair.Value.FetchedTime;
								if (stalestLobby == null || diff.TotalSeconds > timeSinceRefresh.TotalSeconds)
								{
									stalestLobby = pair.Value;
									timeSinceRefresh = diff;
									lobbyToFind = pair.Key;
								}
							}
						}
					}
				}

				if(!string.IsNullOrEmpty(lobbyToFind))
				{
					EnqueueFetchFriendLobby(lobbyToFind, true);
					_friendLobbyRefreshRateLimiter.Increment();
				}
			}
		}

		public List<NetworkUserInfo> Friends
		{
			get { return _friends; }
		}

        public virtual bool SupportsFriendsLists 
        {
            get { return false; } 
        }

        public virtual bool RefreshingFriendList 
        {
            get { return false; }
        }

		public virtual bool RefreshingFriendsLobbies
		{
			get { return _friendLobbiesToFetchLobbies.Count > 0 || (!string.IsNullOrEmpty(_fetchingFriendLobbyID)); }
		}
		
		public virtual bool FriendsListUpToDate
		{
			get { return true; }
		}

		public List<NetworkInviteInfo> Invites 
		{
			get { return _invites; } 
		}

		public static int MaxLocalGamers
		{
			get { return _maxLocalPlayers; }
			// Any value above 2 is stored as 4, so 3 becomes 4; values of 2 or less are stored
			// unchanged.
			set
			{
				if (value > 2)
					_maxLocalPlayers = 4;
				else
					_maxLocalPlayers = value;
			}
		}

		public virtual bool SkipVersionCheck
		{
			get { return false; }
		}

		public void ClearFindRules()
		{
			_findrules.Clear();
		}

		/// <summary>
		/// Key-value metadata for the lobby and for our member entry; the dirty flags below tell
		/// Tick when a push is needed.
		/// </summary>
		protected Dictionary<string, VariableData> AdditionalLobbyInfo { get; set; } = new Dictionary<string, VariableData>();
		protected Dictionary<string, VariableData> MemberInfo { get; set; } = new Dictionary<string, VariableData>();

		private bool _lobbyExtraInfoDirty = false;
		private bool _memberInfoDirty = false;

		/// <summary>
		/// Marks the info dirty only when a key is new or the stored entry's Equals rejects the new
		/// data, so repeating the same value does not trigger a push.
		/// </summary>
		public virtual void UpdateLobbyExtraInfo(string infoName, object data)
		{
			if (!AdditionalLobbyInfo.ContainsKey(infoName))
			{
				AdditionalLobbyInfo.Add(infoName, new VariableData(data));
			}
			else
			{
				if (AdditionalLobbyInfo[infoName].Equals(data))
					return;

				AdditionalLobbyInfo[infoName].SetData(data);
			}

			_lobbyExtraInfoDirty = true;
		}

		public virtual void RemoveLobbyExtraInfo(string infoName)
		{
			int lastCount = AdditionalLobbyInfo.Count;
			AdditionalLobbyInfo.Remove(infoName);
			// The dirty flag is set only when a key was actually removed.
			_lobbyExtraInfoDirty |= AdditionalLobbyInfo.Count != lastCount;
		}

		/// <summary>
		/// Tick calls this only when the extra-info limiter ticks and the flag is set; the base
		/// clears the flag and counts the push against that limiter.
		/// </summary>
		protected virtual void PushLobbyExtraInfo()
		{
			_lobbyExtraInfoDirty = false;
			_lobbyExtraInfoUpdateRateLimiter.Increment();
		}

		public virtual void UpdateMemberInfo(string infoName, object data)
		{
			if (!MemberInfo.ContainsKey(infoName))
			{
				MemberInfo.Add(infoName, new VariableData(data));
			}
			else
			{
				if (MemberInfo[infoName].Equals(data))
					return;

				MemberInfo[infoName].SetData(data);
			}

			_memberInfoDirty = true;
		}

		/// <summary>
		/// Tick calls this on every connected frame while the flag is set, with no rate limiter.
		/// </summary>
		public virtual void PushMemberInfo()
		{
			_memberInfoDirty = false;
		}

		public virtual void FindGames(bool autoJoin, string lobbyId = null)
		{
			AutoJoinGames = autoJoin;
		}

		public virtual void FindSpecificLobbyToJoinAndJoin(string lobbyId)
		{
			_lobbyToFind = lobbyId;
		}

		public bool HasRemotePlayers
		{
			get
			{
				foreach (PlayerInfo player in PlayerManager.Singleton.Players)
				{
					if (player.IsNetworkPlayer) return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Only CreatingGame, JoiningGame and JoiningInvite act; any other desired state does
		/// nothing.
		/// </summary>
		protected void TransitionToDesiredState()
		{
			// Here we actually perform the desired network operation
			switch (DesiredState)
			{
				case NetworkSessionState.CreatingGame:
					HostGame(_gameType, _maxPlayers);
					break;

				case NetworkSessionState.JoiningGame:
					JoinGame(_lobbyToJoin);
					break;

				case NetworkSessionState.JoiningInvite:
					JoinLobbyInvite(_inviteToJoin);
					break;
			}
		}

		/// <summary>
		/// Tears down the current session with transition=true so no pending desire is cleared,
		/// then records the lobby as the desired join.
		/// </summary>
		public virtual void JoinGame(LobbyInfo lobby)
		{
			Disconnect(true);

			DesiredState = NetworkSessionState.JoiningGame;
			_lobbyToJoin = lobby;
		}

		public void DelayedDisconnect()
		{
			_delayedDisconnect = true;
		}

		/// <summary>
		/// Acts when a session exists, or on a plain call while an operation is still desired,
		/// which cancels it. For example, with CurrentState Disconnected and DesiredState
		/// JoiningGame, Disconnect() resets everything, while Disconnect(true) does nothing. State
		/// moves to Disconnecting, and sync flags, queued packets, join and sync data, and members
		/// are all cleared.
		/// </summary>
		public virtual void Disconnect(bool transition = false)
		{
			if (CurrentState != NetworkSessionState.Disconnected || (!transition && DesiredState != NetworkSessionState.Disconnected))
			{
				CurrentState = NetworkSessionState.Disconnecting;

				if (!transition)
					DesiredState = NetworkSessionState.Disconnected;

				// No longer synced up with players due to disconnect
				PlayerManager games_plr_man = PlayerManager.Singleton;

				games_plr_man.Synched = false;

				AutoJoinGames = false;

				if (_packetManager != null)
					_packetManager.ResetAllPackets();

				PacketPrepareJoinGame.DiscardJoinData();
				PacketSyncGame.ConsumeSyncImport();

				ClearMembers();
				_syncGameRequests.Clear();

				ReceivedGameSync = false;
				ShouldRequestSyncGame = false;

				_delayedDisconnect = false;
			}
		}

		/// <summary>
		/// Closes the connection of every member, local ones included, unlike RemoveMember. It then
		/// detaches NetInfo from every player, outside the member lock.
		/// </summary>
		protected void ClearMembers()
		{
			lock (_memberLock)
			{
				foreach(NetworkUserInfo user in _members)
					CloseConnection(user);
				
				_members.Clear();
			}

			foreach (PlayerInfo player in PlayerManager.Singleton.Players)
			{
				player.NetInfo = null;
			}
		}

		/// <summary>
		/// The base ignores input and handle, and returns the new info even when AddMember refused
		/// it because the lobby was full.
		/// </summary>
		public virtual NetworkUserInfo AddLocalGuest(ParisInputType input, ulong handle)
		{
			NetworkUserInfo info = CreateNetworkUserInfo(true);
			AddMember(info);

			return info;
		}

		public abstract NetworkUserInfo CreateNetworkUserInfo(bool local);

		/// <summary>
		/// Refuses the user once the count reaches _maxPlayers. Local users are flagged NeedsSync.
		/// The count check and the add take the lock separately.
		/// </summary>
		protected virtual bool AddMember(NetworkUserInfo user)
		{
			if (GetMemberCount() < _maxPlayers)
			{
				user.NeedsSync = user.IsLocal;
				lock (_memberLock)
				{
					_members.Add(user);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Only remote users have their connection closed; a null user is ignored.
		/// </summary>
		public virtual void RemoveMember(NetworkUserInfo user)
		{
			if (user != null)
			{
				lock (_memberLock)
				{
					_members.Remove(user);
	
					if (!user.IsLocal)
					{
						CloseConnection(user);
					}
				}
			}
		}

		protected virtual void CloseConnection(NetworkUserInfo user)
		{

		}

		public NetworkUserInfo GetMemberInfo(uint index)
		{
			NetworkUserInfo ret = null;
			lock (_memberLock)
			{
				if (index < _members.Count)
					ret = _members[(int)index];
			}

			return ret;
		}

		public uint GetMemberCount()
		{
			uint ret = 0;
			lock (_memberLock)
			{
				ret = (uint)_members.Count;
			}

			return ret;
		}

		public void QueueSlotSave(NetworkUserInfo user, ParisInputType input, ulong handle)
		{
			_approvedGuestRequestsReadyToSend.Enqueue(new KeyValuePair<NetworkUserInfo, InputHandlePair>(user, new InputHandlePair(input, handle)));
		}

		public virtual void AddRule(NetworkFindRules rule) {
			_findrules.Add(rule);
		}

		public virtual void AddMatchmakingInfo(string i_sRuleName, int i_value) {

		}

		public virtual void ShowLobbyInviteWindow(int i_playerID)
		{
			
		}

		public virtual void InviteNetworkUser(NetworkUserInfo user)
		{
			user.Invite(_currentLobbyId);
		}

		private struct InputHandlePair
		{
			public ParisInputType InputType;
			public ulong InputHandle;

			public InputHandlePair(ParisInputType inputType, ulong handle)
			{
				InputType = inputType;
				InputHandle = handle;
			}
		}

		/// <summary>
		/// Takes the smallest pooled bucket whose capacity is at least size. With buckets of 64 and
		/// 256, a 100-byte request uses the 256 bucket. If that bucket is empty, a new 100-byte
		/// packet is built. A reused packet keeps its larger Payload and only has Size set, so Size
		/// can be below Payload.Length. When no bucket fits, an empty bucket keyed by size is
		/// added.
		/// </summary>
		private Packet AllocatePacket(int size)
		{
			// recyle
			var stopwatch = Stopwatch.StartNew();
			lock (allocationLock)
			{
				KeyValuePair<int, Queue<Packet>> candidatePool = default(KeyValuePair<int, Queue<Packet>>);
				foreach (var p in _packetsPool)
					if (p.Key >= size)
					{
						candidatePool = p;
						break;
					}
				Packet alloc = null;
				if (candidatePool.Value == null)
					_packetsPool[size] = new Queue<Packet>();
				else
				{
					if (candidatePool.Value.Count > 0)
						alloc = candidatePool.Value.Dequeue();
				}
				if (alloc==null)
				{
					alloc = new Packet();
					alloc.Size = size;
					alloc.Payload = new byte[size];
				}
				else
				{
					alloc.Size = size;
				}
				return alloc;
			}
		}

		/// <summary>
		/// Buckets are keyed by payload capacity, matching the keys AllocatePacket scans.
		/// </summary>
		private void Recycle(Packet packet)
		{
			var stopwatch = Stopwatch.StartNew();

			lock (allocationLock)
			{
				Queue<Packet> recycleBin;
				if(!_packetsPool.TryGetValue(packet.Payload.Length, out recycleBin))
				{
					recycleBin = new Queue<Packet>();
					_packetsPool[packet.Payload.Length] = recycleBin;
				}
				recycleBin.Enqueue(packet);
			}
		}

		/// <summary>
		/// Local and guest members are skipped; only remote non-guest members receive the packet.
		/// </summary>
		protected void SendPacketToAll(Packet packet, bool reliable)
		{
			lock (_memberLock)
			{
				foreach (var member in _members)
				{
					if (!member.IsLocal && !member.IsGuest)
						SendPacketTo(member, packet, reliable);
				}
			}
		}

		/// <summary>
		/// For each used packet type, every stream's Position gives the number of bytes written.
		/// Those bytes are copied into a pooled packet and sent to the target user, or to all
		/// members when there is none. For example, a stream at position 37 becomes a 37-byte
		/// packet. All packets are reset afterwards, so each write is sent once.
		/// </summary>
		protected virtual void SendPackets()
		{
			if (_packetManager != null)
			{
				foreach (var packetData in _packetManager.Packets)
				{
					if (!packetData.Used)
						continue;
					lock (packetData.InUseMutex)
					{
						foreach (MemoryStream packetStream in packetData.UsedPacketStreams)
						{
							int size = (int)packetStream.Position;
							if (size > 0)
							{
								Packet packet = AllocatePacket(size);
								// Read value from the stream, and place it into our send payload buffer
								packetStream.Seek(0, SeekOrigin.Begin);
								packetStream.Read(packet.Payload, 0, size);

								if(packetData.User != null)
									SendPacketTo(packetData.User, packet, packetData.Reliable);
								else
									SendPacketToAll(packet, packetData.Reliable);
							}
						}
					}
				}

				_packetManager.ResetAllPackets();
			}
		}

		protected virtual void SendPacketTo(NetworkUserInfo member, Packet packet, bool reliable)
		{
		}

		public virtual bool TryAutoConnect()
		{
			return false;
		}

		public virtual void ReceivePackets()
		{
		}

		public virtual void LogIn(bool forceRetry = false)
		{

		}

		public virtual void LogOut()
		{
			_invites.Clear();
			Disconnect();
		}

		public virtual bool IsPlayerStillInGame(NetworkUserInfo userInfo)
		{
			bool ret = false;
			lock (_memberLock)
			{
				ret = _members.Contains(userInfo);
			}
			return ret;
		}

		/// <summary>
		/// Frame order matters: member ages and invites are updated first, then auto-join and
		/// friend fetches. When connected, queued writes are flushed before receiving, and anything
		/// written later in the frame goes out in the next frame's SendPackets. A delayed
		/// disconnect runs after the network work, then auto-connect, guest approvals and friend
		/// lobby refresh.
		/// </summary>
		public virtual void Tick(float deltaTime)
		{
			HostJustChanged = false;

			// Increment all non-local users' last update time
			lock (_memberLock)
			{
				foreach (NetworkUserInfo member in _members)
				{
					if (!member.IsLocal)
						member.LastPlayerUpdate += deltaTime;
				}
			}

			RemoveExpiredInvites();

			if (PacketMan != null)
				PacketMan.Tick(deltaTime);

			bool has_network_players = PlayerManager.Singleton.HasNetworkPlayers() || GetRemoteUserCount() != 0;

			if (AutoJoinGames)
			{
				if (IsLobbyListReady())
				{
					if (!ContextManager.Singleton.Loading && IsLobbyListReady())
					{
						if (!has_network_players)
						{
							if (AllowPlayersToJoin)
							{
								if (Lobbies.Count > 0)
								{
									// Random index counted down over the list; only the lobby
									// where it reaches zero is joined. With three lobbies and an
									// index of 1, the second is joined, and the count then goes
									// negative.
									int culprit = ParisMath.GetRandom(0, Lobbies.Count - 1);

									foreach (LobbyInfo lobby in Lobbies)
									{
										if (culprit == 0)
										{
											JoinGame(lobby);
										}

										--culprit;
									}
								}
							}
						}
					}
				}
			}

			if (IsLoggedIn && _lobbySearchRateLimiter.Tick(deltaTime))
			{
				// Only one friend lobby fetch is in flight at a time; the next waits until
				// _fetchingFriendLobbyID is cleared.
				if (_friendLobbiesToFetchLobbies.Count > 0 && string.IsNullOrEmpty(_fetchingFriendLobbyID))
				{
					string lobbyid = _friendLobbiesToFetchLobbies.Dequeue();
					FetchFriendLobby(lobbyid);
				}
			}

			if (IsConnected)
			{
				if (ShouldRequestSyncGame)
				{
					// Sent reliably to the host once; clearing the flag stops it from repeating
					// every frame.
					Singleton.PacketMan.Write((byte)PacketType.RequestSyncGame, null, true, Singleton.Host);
					ShouldRequestSyncGame = false;
				}

				// Mark end of frame
				Singleton.PacketMan.Write((byte)PacketType.KeepAlive, null, false, null);

				// Handle pending prepare join
				if (PacketPrepareJoinGame.JoinReady && !PacketPrepareJoinGame.JoinDisabled)
					PacketPrepareJoinGame.ApplyJoinData();

				SendPackets();

				ReceivePackets();

				MessageSystem.Singleton.SendQueuedNetworkMessages();

				// SyncGame packets written here are sent by the next frame's SendPackets.
				ProcessSyncGameRequests();

				// check to see if we need to send lobby data
				if (LobbyUpdateFrequency > 0)
				{
					// The base LobbyUpdateFrequency is 0, which disables this. With a frequency of
					// 10, the lobby info is marked dirty again after 10 accumulated seconds.
					_lobbyUpdateTimer += deltaTime;

					if (_lobbyUpdateTimer >= LobbyUpdateFrequency)
					{
						_lobbyUpdateTimer = 0f;
						_lobbyExtraInfoDirty = true;
					}
				}

				// The limiter is ticked every connected frame, and the push happens only when it
				// allows it and data is dirty.
				if (_lobbyExtraInfoUpdateRateLimiter.Tick(deltaTime) && _lobbyExtraInfoDirty)
					PushLobbyExtraInfo();

				if (_memberInfoDirty)
				{
					PushMemberInfo();
				}

				ValidateChannels(deltaTime);

				// Pings go out only with remote players present, with the limiter incremented per
				// request.
				if (_pingRateLimiter.Tick(deltaTime) && HasRemotePlayers)
				{
					_pingRateLimiter.Increment();
					Singleton.PacketMan.Write((byte)PacketType.Ping, PacketPing.PingType.Request, false, null);
				}

				PacketPing.ParseQueue();
			}

			if (_delayedDisconnect)
			{
				Disconnect();
			}
			
			// Cannot autojoin in the middle of sync
			if (!ContextManager.Singleton.Loading && PlayerManager.Singleton.Players.Count > 0)
				TryAutoConnect();

			// Drained every Tick, whether or not connected.
			while (_approvedGuestRequestsReadyToSend.Count > 0)
			{
				KeyValuePair<NetworkUserInfo, InputHandlePair> readyToSave = _approvedGuestRequestsReadyToSend.Dequeue();
				PacketMan.Write((byte)PacketType.RequestGuestJoin, new PacketRequestGuestJoin.RequestJoinInfo(readyToSave.Value.InputType, readyToSave.Value.InputHandle, PacketRequestGuestJoin.GuestRequestType.HostAccept), true, readyToSave.Key);
			}

			RefreshFriendsLobbies(deltaTime);
		}

        public virtual void KickPlayer(NetworkUserInfo user)
        {

        }

		private RateLimiter _validateChannelsRateLimiter = new RateLimiter(1, 15);
		private float _delayContextValidation = 0;
		/// <summary>
		/// Host only, and only when not loading or at DelayEnd. It finds non-guest network players
		/// whose assigned channel differs from the host's. Each of them is sent a reliable
		/// PrepareJoinGame carrying their own NetInfo. Players with an unassigned channel are left
		/// alone. The limiter is incremented only when something was sent.
		/// </summary>
		private void ValidateChannels(float deltaTime)
		{
			if (_delayContextValidation > 0)
			{
				_delayContextValidation -= deltaTime;
				return;
			}

			if (IsHost && (ContextManager.Singleton.State == ContextManager.LoadingState.None || ContextManager.Singleton.State == ContextManager.LoadingState.DelayEnd))
			{
				if(_validateChannelsRateLimiter.Tick(deltaTime))
				{
					List<PlayerInfo> needChange = new List<PlayerInfo>();
					PlayerInfo hostTiedPlayer = PlayerManager.Singleton.LocalHostPlayer;
					if(hostTiedPlayer != null && hostTiedPlayer.NetInfo != null)
					{
						byte hostChannel = hostTiedPlayer.NetInfo.Channel;
						if(hostChannel != INVALID_CHANNEL)
						{
							foreach (PlayerInfo player in PlayerManager.Singleton.Players)
							{
								if (player != null && player.IsNetworkPlayer && player.NetInfo != null && !player.NetInfo.IsGuest)
								{
									if (player.NetInfo.Channel != hostChannel && player.NetInfo.Channel != INVALID_CHANNEL)
									{
										needChange.Add(player);
									}
								}
							}
						}
					}

					if (needChange.Count > 0)
					{
						foreach(PlayerInfo player in needChange)
							PacketMan.Write((byte)PacketType.PrepareJoinGame, player.NetInfo, true, player.NetInfo);

						_validateChannelsRateLimiter.Increment();
					}
				}
			}
		}

		/// <summary>
		/// Resets ping data, and a joiner (not creator) drops its channel until one is assigned.
		/// Both info sets are marked dirty so the next connected Tick pushes them.
		/// </summary>
		public virtual void JustEnteredLobby(string lobbyId, bool created)
		{
			PacketPing.Reset();
            
			if (!created)
				SetChannel(INVALID_CHANNEL);
			
			_lobbyExtraInfoDirty = true;
			_memberInfoDirty = true;
		}

		// Methods for save/state syncing
		
		// Store all PI that need requests
		public bool AddSyncGameRequest(PlayerInfo playerInfo)
		{
			NetworkUserInfo user = playerInfo.NetInfo;
			if (user.IsGuest || user.IsLocal)
			{
				return false;
			}
			
			if (!_syncGameRequests.Contains(playerInfo))
			{
				_syncGameRequests.Add(playerInfo);
			}
			
			return true;
		}

		// Processes our requests - when OK.
		public void ProcessSyncGameRequests()
		{
			if (!ContextManager.Singleton.Loading || ContextManager.Singleton.State == ContextManager.LoadingState.DelayEnd)
			{
				foreach (PlayerInfo playerInfo in _syncGameRequests)
				{
					ProcessSyncGameRequest(playerInfo);
				}
				
				_syncGameRequests.Clear();
			}
		}
		
		// Process our request
		public void ProcessSyncGameRequest(PlayerInfo playerInfo)
		{
			NetworkUserInfo user = playerInfo.NetInfo;
			PacketSyncGame.SyncExport syncExport = PacketSyncGame.GenerateSyncExport(user);
			while (!syncExport.Done)
			{
				Singleton.PacketMan.Write((byte)PacketType.SyncGame, syncExport, true, user); 
			}
		}

		public uint GetRemoteUserCount()
		{
			uint ret = 0;
			lock (_memberLock)
			{
				foreach (NetworkUserInfo user in _members)
				{
					if (!user.IsLocal)
						++ret;
				}
			}

			return ret;
		}

		public virtual ulong GetRemoteUserID(int i_iUser)
		{
			return INVALID_MEMBER_ID;
		}

		public virtual void InviteFriend(int i_iFriendIndex)
		{
			
		}

		/// <summary>
		/// The host always reports true; the stored flag matters only for clients.
		/// </summary>
		public bool ReceivedGameSync
		{
			get
			{
				return IsHost || _receivedGameSync;
			}
			set
			{
				_receivedGameSync = value;
			}
		}

		protected virtual void LaunchGame()
		{

		}

		/// <summary>
		/// Tick grows LastPlayerUpdate for remote members each frame, so this reset makes it
		/// measure time since the user was last the sender.
		/// </summary>
		public NetworkUserInfo CurrentSender
		{
			get { return _currentSender; }
			protected set
			{
				_currentSender = value;
				if (_currentSender != null)
				{
					_currentSender.LastPlayerUpdate = 0f;
				}
			}
		}

		public bool IsFull
		{
			// True with no members while _maxPlayers is still 0.
			get { return GetMemberCount() >= _maxPlayers; }
		}

		public string LobbyCode
		{
			get
			{
				if (string.IsNullOrEmpty(_currentLobbyId) || _currentLobbyId.Length != NetworkManagerBase.LOBBYCODE_LENGTH)
					return "";

				return _currentLobbyId;
			}
		}

		/// <summary>
		/// False when the networked host player has no channel, or when any player lacks NetInfo,
		/// is not Ready, or sits on a different channel. Null player slots are skipped.
		/// </summary>
		public bool EveryoneReadyToPlay
		{
			get
			{
				// We are single player - trivially ready
				if (!IsConnected)
					return true;

				// We are the host, but we don't have any send channel
				PlayerInfo hostTiedPlayer = PlayerManager.Singleton.NetworkedHostPlayer;
				if (hostTiedPlayer == null || hostTiedPlayer.NetInfo == null)
					return false;

				int sendChannel = hostTiedPlayer.NetInfo.Channel;
				if (sendChannel == INVALID_CHANNEL)
					return false;

				for (int i = 0; i < PlayerManager.Singleton.GetPlayerCount(); ++i)
				{
					PlayerInfo player = PlayerManager.Singleton.GetPlayer(i);

					if (player != null)
					{
						// Not ready yet - we need to wait on more data to come through
						if (player.NetInfo == null || !player.Ready)
							return false;

						// Channels differ, we need to change channels, so for now we're not ready...
						if (sendChannel != player.NetInfo.Channel)
							return false;
					}
				}

				return true;
			}
		}

		public PacketManager PacketMan
		{
			get
			{
				return _packetManager;
			}
		}

		public virtual bool AutoJoinGames { get; protected set; }

		public virtual bool Ready
		{
			get { return true; }
		}

		public virtual bool CanSearchFriendLobby
		{
			get
			{
				return !RefreshingFriendsLobbies;
			}
		}

		// true if we are searching for a game
		public virtual bool FindingGames
		{
			// True while either field differs from the empty string, which blocks IsLobbyListReady
			// and friend lobby refresh.
			get { return _fetchingFriendLobbyID != "" || _lobbyToFind != ""; }
		}

		public static string EntryOnConnect
		{
			set
			{
				s_entryOnConnect = value;
			}
		}

		public virtual ulong AccountID
		{
			get { return 0; }
		}

		public virtual void RenderDebug()
		{
		}

		public virtual bool IsCreateGameReady()
		{
			return true;
		}

		public virtual bool IsLobbyListReady()
		{
			return !FindingGames;
		}

		public virtual bool IsLoggedIn
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsLoggingIn
		{
			get { return false; }
		}

		public virtual float LobbyUpdateFrequency { get { return 0f; } }

		public static bool CrossPlayEnabled { get; set; } = true;
		public static bool LobbyCodesEnabled { get; set; } = true;

		public static string ConnectToLobby { get; set; } = "";

		public virtual bool ShouldUpdateNetwork
		{
			get { return false; }
		}

		public virtual bool IsHost
		{
			get
			{
				return true;
			}
		}

		// True if we are connected to our game
		public virtual bool IsConnected
		{
			// Only Playing counts; Disconnecting and the joining or creating states report false.
			get { return CurrentState == NetworkSessionState.Playing; }
		}

		// The Type of the game that we are in
		public NetworkGameType GameType
		{
			get { return _gameType; }
		}

		/// <summary>
		/// The base always allows joining and ignores assignments.
		/// </summary>
		public virtual bool AllowPlayersToJoin
		{
			get { return true; }
			set { }
		}


		public virtual bool FailedLastLogging { get { return false; } }

		public virtual string LastLogInResultString { get { return ""; } }

		public bool ShouldRequestSyncGame { get; set; }

		/// <summary>
		/// Tag used by finding rules to match buckets.
		/// </summary>
		public static string BUCKETID_ATTRIBUTE { get; protected set; } = "BucketId";
	}
}
