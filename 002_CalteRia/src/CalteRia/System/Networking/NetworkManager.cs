/*
 * Runs the online multiplayer session on Epic Online Services: login, lobby creation, search, join
 * and leave, lobby and member attributes, P2P packet exchange, display-name lookup and friends.
 * The host builds a LobbyModification handle for the current lobby id and submits it with
 * UpdateLobby. Joiners read the same keyed attributes back from LobbyDetails to filter and
 * validate lobbies: version, slots, locked, max members, platform, DLC and game type. Most SDK
 * calls finish in callbacks, which update the fields here and the base class's CurrentState and
 * DesiredState. Tick does the recurring work: draining queued name requests, retrying lobby
 * creation through a rate limiter, host timeout cleanup and republishing the local guest mask.
 * Name data moves between callers and callbacks through _userInfoMapping and _userInfoRequests,
 * which are guarded by _userInfoRequestsLock.
 */
using System;
using System.Linq;
using System.IO;
using Epic.OnlineServices;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.P2P;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Friends;
using Epic.OnlineServices.UserInfo;
using Epic.OnlineServices.Platform;
using System.Collections.Generic;
using CalteRia.Context;
using Paris.System.Input;
using Paris.System.Utilities;
using CalteRia.Data;
using CalteRia.Controller;
using CalteRia.System.Localisation;
using Epic.OnlineServices.Presence;
using CalteRia.System.DLC;
using Attribute = Epic.OnlineServices.Lobby.Attribute;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// Epic Online Services implementation of NetworkManagerBase; each override adds SDK calls
    /// around the base behaviour, and most completions come back through the private callback
    /// methods below.
    /// </summary>
    public class NetworkManager : NetworkManagerBase
    {
	    /// <summary>
	    /// Published as the VERSION lobby attribute and used as an Equal search rule. A lobby with
	    /// a missing or different VERSION is refused with the errNetworkMismatch popup, so builds
	    /// with different values never list or join each other's lobbies.
	    /// </summary>
	    const int CURRENT_VERSION = 8;

	    /// <summary>
	    /// P2P socket name. It is set on _socket in Init; incoming connection requests and received
	    /// packets on any other socket name are ignored.
	    /// </summary>
	    const string SOCKET_NAME = "GAME";
	    /// <summary>
	    /// Lobby and member attribute keys. At lobby level NAME is written as
	    /// 'productUserId;displayName' by ModifyLobby; as a member attribute it is just the display
	    /// name. GUESTS is a GuestID bit mask per member, and SLOTS is max players minus current
	    /// member entries.
	    /// </summary>
	    const string VERSION_ATTRIBUTE_KEY = "VERSION";
	    const string MEMBERNAME_ATTRIBUTE_KEY = "NAME";
        const string GUESTS_ATTRIBUTE_KEY = "GUESTS";
	    const string CHANNEL_ATTRIBUTE_KEY = "CHANNEL";
	    const string SLOTSAVAILABLE_ATTRIBUTE_KEY = "SLOTS";
	    const string LOCKED_ATTRIBUTE_KEY = "LOCKED";
	    const string MAXMEMBERS_ATTRIBUTE_KEY = "MAXMB";
	    const string PLATFORM_ATTRIBUTE_KEY = "PLATFORM";
        const string GAMETYPE_ATTRIBUTE_KEY = "GAMETYPE";
        const string DLCREQUIREMENT_ATTRIBUTE_KEY = "DLC";
	    /// <summary>
	    /// Presence record key that carries the current lobby id to friends. UpdateJoinInfo writes
	    /// it (empty for private games) and OnPresenceChanged reads it back.
	    /// </summary>
	    const string LOBBYID_PRESENCE_KEY = "LOBBY_ID";
	    /// <summary>
	    /// Size of the receive buffer that ReceivePackets allocates on each call; the per-read
	    /// limit it passes to the SDK is 4096 bytes.
	    /// </summary>
	    const uint MAX_PACKET_SIZE = 16000;

	    /// <summary>
	    /// Set from the lobby owner in JustEnteredLobby and on a Promoted member status; IsHost
	    /// only consults it while connected with lobby details.
	    /// </summary>
	    bool _isHost = false;
	    /// <summary>
	    /// Bucket string from GetBucketId when creating, or copied from the lobby info when
	    /// entering one; PushLobbyExtraInfo sends it again with every extra-info update.
	    /// </summary>
	    string _currentBucketId = "";
	    /// <summary>
	    /// Non-null while a general lobby search is in flight. It blocks new FindGames calls, makes
	    /// FindingGames true and IsLobbyListReady false, and OnLobbySearchFinished clears it.
	    /// </summary>
	    LobbySearch _currentSearch = null;
        /// <summary>
        /// Non-null while a single friend lobby lookup is in flight; CanSearchFriendLobby is false
        /// until OnFriendLobbySearchFinished clears it.
        /// </summary>
        LobbySearch _currentFriendSearch = null;
	    /// <summary>
	    /// Details handle for the lobby we are in. JustEnteredLobby copies it and OnLeaveLobby
	    /// clears it; lobby and member update handlers read attributes through it.
	    /// </summary>
	    LobbyDetails _currentLobbyDetails = null;

	    // Notification handlers
	    ulong _connectionNotificationId = 0ul;
	    /// <summary>
	    /// Notification ids are 0 when nothing is registered. SubscribeToConnectionRequests and
	    /// LoginResult only register when the id is still 0, and the unsubscribe methods reset the
	    /// ids to 0.
	    /// </summary>
	    ulong _disconnectNotificationId = 0ul;
	    ulong _interruptConnectionNotificationId = 0ul;
	    ulong _establishedConnectionNotificationId = 0ul;
	    ulong _lobbyUpdateNotificationId = 0ul;
	    ulong _memberUpdateNotificationId = 0ul;
	    ulong _memberStatusNotificationId = 0ul;
	    ulong _joinLobbyAcceptedNotificationId = 0ul;
	    ulong _lobbyInviteAcceptedNotificationId = 0ul;
        ulong _lobbyInviteReceivedNotificationId = 0ul;
	    ulong _presenceChangeNotificationId = 0ul;
	    /// <summary>
	    /// The same instance is passed to every P2P notify, accept, send and close call; its
	    /// SocketName is assigned in Init.
	    /// </summary>
	    SocketId _socket = new SocketId();

	    /// <summary>
	    /// Set when creation failed because the chosen lobby id already exists; Tick then calls
	    /// CreateLobbyInternal again the next time the rate limiter's Tick returns true.
	    /// </summary>
	    bool _attemptLobbyCreation = false;
	    /// <summary>
	    /// Each CreateLobbyInternal call increments it, and Tick retries a pending creation only
	    /// when its Tick(deltaTime) returns true.
	    /// </summary>
	    RateLimiter _lobbyCreationRateLimiter = new RateLimiter(26, 60);

	    /// <summary>
	    /// Cache from product user id to name info. Entries come from lobby NAME attributes,
	    /// external account lookups and user info queries; AddInfoMappingRequest never stores an
	    /// empty display name.
	    /// </summary>
	    Dictionary<ProductUserId, UserInfoData?> _userInfoMapping = new Dictionary<ProductUserId, UserInfoData?>();
        /// <summary>
        /// Ids whose names were asked for but are not cached yet. FetchNextDisplayName moves the
        /// whole list into one query batch.
        /// </summary>
        List<ProductUserId> _userInfoRequests = new List<ProductUserId>();
        object _userInfoRequestsLock = new object();
        
        /// <summary>
        /// Batch being resolved right now. While it is non-null Tick does not start another batch;
        /// OnQueryProductUserIdMappings sets it back to null.
        /// </summary>
        ProductUserId[] _queriedUserIds = null;
	    /// <summary>
	    /// When set, the next connected Tick republishes the local GUESTS member attribute and
	    /// clears the flag.
	    /// </summary>
	    bool _playerGuestsDirty = false;

        /// <summary>
        /// Members with a kick request in flight. A second KickPlayer for them is skipped, timeout
        /// cleanup ignores them, and OnKickMember removes them whatever the result.
        /// </summary>
        List<NetworkUserInfo> _usersToKick = new List<NetworkUserInfo>();

	    public override bool IsConnected
	    {
		    get
		    {
			    // Connected also needs a valid EOS login. Losing the login makes IsHost report
			    // true and stops the timeout handling in Tick.
			    return base.IsConnected && IsLoggedIn;
		    }
	    }

	    public override bool Ready
	    {
		    get
		    {
			    return base.Ready && IsLoggedIn;
		    }
	    }


	    // Properties
	    bool _refreshingFriendsList = false;
	    DateTime _lastFriendsListUpdate = DateTime.Now.AddYears(-1);
	    public override bool RefreshingFriendList { get{ return _refreshingFriendsList; } }
	    public override bool SupportsFriendsLists { get{ return false; } }
	    /// <summary>
	    /// Friends count as fresh for ten minutes after the last completed refresh: 9.9 minutes
	    /// later this is true, at 10 or more it is false. _lastFriendsListUpdate starts a year
	    /// back, so it is false until the first refresh ends.
	    /// </summary>
	    public override bool FriendsListUpToDate { get{ return (DateTime.Now - _lastFriendsListUpdate).TotalMinutes < 10.0f; } }
        public override bool IsLoggedIn { get { return EpicHelper.IsLoggedIn; } }
        public override bool IsLoggingIn { get { return EpicHelper.IsLoggingIn; } }
	    public override bool FailedLastLogging { get { return EpicHelper.FailedLastLogging; } }
	    public override string LastLogInResultString { get { return EpicHelper.LastLogInResultString; } }

	    /// <summary>
	    /// Outside a connected lobby with copied details the local side counts as host, so
	    /// host-only checks pass offline and while joining; inside a lobby it follows _isHost.
	    /// </summary>
	    public override bool IsHost
	    {
		    get
		    {
			    if(!IsConnected || _currentLobbyDetails == null)
				    return true;
			    return _isHost;
		    }
	    }

        /// <summary>
        /// Both read DesiredState, so they report what the state machine is heading for, not what
        /// has finished.
        /// </summary>
        public bool Joining { get { return DesiredState == NetworkSessionState.JoiningGame || DesiredState == NetworkSessionState.JoiningInvite; } }
        public bool Creating { get { return DesiredState == NetworkSessionState.CreatingGame; } }

	    public override bool CanSearchFriendLobby
	    {
		    // Only one friend lobby lookup may run at a time.
		    get{ return base.CanSearchFriendLobby && _currentFriendSearch == null; }
	    }

	    public override bool FindingGames
	    {
		    get{ return base.FindingGames || _currentSearch != null;}
	    }

	    /// <summary>
	    /// EpicHelper is initialised and the bucket attribute key and socket name are set before
	    /// the base initialisation runs.
	    /// </summary>
	    protected override void Init()
	    {
            EpicHelper.Init();
                
            BUCKETID_ATTRIBUTE = LobbyInterface.SearchBucketId;
            _socket.SocketName = SOCKET_NAME;
            base.Init();
	    }

	    /// <summary>
	    /// Stores name info for a user. Empty display names are dropped. An existing entry is
	    /// replaced only when force is true: a forced external-account name overrides one parsed
	    /// from a lobby, but a later lobby parse never overwrites it.
	    /// </summary>
	    public void AddInfoMappingRequest(ProductUserId user, UserInfoData userInfo, bool force = false)
	    {
            if (string.IsNullOrEmpty(userInfo.DisplayName))
                return;

		    if(!_userInfoMapping.ContainsKey(user))
		    {
			    _userInfoMapping.Add(user, userInfo);
		    }
		    else if(force)
		    {
			    _userInfoMapping[user] = userInfo;
		    }
	    }

	    /// <summary>
	    /// The local user gets GetLocalName directly. For others the cached nickname wins over the
	    /// display name. With no cache entry it returns an empty string and queues the id once, so
	    /// Tick resolves it and a later call returns the name. A cached null entry also returns
	    /// empty without queueing again.
	    /// </summary>
	    public string GetDisplayName(ProductUserId userId, bool allowNickname = true)
        {
		    if(userId == EpicHelper.LocalUserId)
			    return GetLocalName();

            string displayName = "";
            lock (_userInfoRequestsLock)
            {
                if (_userInfoMapping.ContainsKey(userId))
                {
                    var data = _userInfoMapping[userId];
                    if (data != null)
                    {
                        if (string.IsNullOrEmpty(data.Value.Nickname))
                            displayName = data.Value.DisplayName;
                        else
                            displayName = data.Value.Nickname;
                    }
                }
                else
                {
                    if (!_userInfoRequests.Contains(userId))
                        _userInfoRequests.Add(userId);
                }
            }

            return displayName;
	    }

	    public override bool IsLobbyListReady()
	    {
		    // The lobby list is only ready when no search of ours is still running.
		    return base.IsLobbyListReady() && _currentSearch == null;
	    }

	    public override float LobbyUpdateFrequency
	    {
		    get
		    {
			    return 45.0f;
		    }
	    }

	    /// <summary>
	    /// Starts an async friends query unless friend lists are unsupported, the list is still
	    /// fresh or a refresh is running. _refreshingFriendsList stays true until
	    /// FriendsListReceived or FriendUserIdsReceived ends the refresh.
	    /// </summary>
	    public override void FetchFriends()
	    {
		    if(!SupportsFriendsLists || FriendsListUpToDate || _refreshingFriendsList)
			    return;

		    _refreshingFriendsList = true;
            base.FetchFriends();

            QueryFriendsOptions options = new QueryFriendsOptions();
		    options.LocalUserId = EpicHelper.EpicUserId;

		    EpicHelper.Interface.GetFriendsInterface().QueryFriends(ref options, null, FriendsListReceived);
	    }

        public override bool ShouldUdpateFriendLobby(NetworkUserInfo friend)
        {
            // Only online friends have their lobby refreshed.
            return friend.Online;
        }

	    /// <summary>
	    /// Looks up one lobby by id for a friend. If the search cannot be created or given the id,
	    /// null is reported at once for _fetchingFriendLobbyID, which is then cleared. Otherwise
	    /// the result arrives in OnFriendLobbySearchFinished, and _currentFriendSearch blocks
	    /// another lookup until then.
	    /// </summary>
	    public override void FetchFriendLobby(string lobbyid)
	    {
            if (string.IsNullOrEmpty(lobbyid))
                return;

            base.FetchFriendLobby(lobbyid);
		    PlatformInterface platformInterface = EpicHelper.Interface;
		    LobbyInterface lobbyInterface = platformInterface.GetLobbyInterface();

		    CreateLobbySearchOptions csOptions = new CreateLobbySearchOptions();
		    csOptions.MaxResults = 1;
		    LobbySearch search = null;
		    Result res = lobbyInterface.CreateLobbySearch(ref csOptions, out search);
		    if(res != Result.Success)
		    {
			    SetFriendLobby(_fetchingFriendLobbyID, null);
                _fetchingFriendLobbyID = "";
			    return;
		    }

		    LobbySearchSetLobbyIdOptions slidOptions = new LobbySearchSetLobbyIdOptions();
		    slidOptions.LobbyId = lobbyid;
		    res = search.SetLobbyId(ref slidOptions);

		    if(res != Result.Success)
		    {
                SetFriendLobby(_fetchingFriendLobbyID, null);
                _fetchingFriendLobbyID = "";
                return;
		    }

		    LobbySearchFindOptions lsfOptions = new LobbySearchFindOptions();
		    lsfOptions.LocalUserId = EpicHelper.LocalUserId;

		    // Must be set before Find, because the completion callback returns early when it is
		    // null.
		    _currentFriendSearch = search;

		    search.Find(ref lsfOptions, null,  OnFriendLobbySearchFinished);
	    }

        /// <summary>
        /// Does nothing while a search is running, and skips its own search while a friend lookup
        /// is in flight. When not logged in it starts a login unless the user cancelled one. With a
        /// lobbyId only that lobby is searched. Otherwise the search needs VERSION equal to
        /// CURRENT_VERSION, every queued find rule, and SLOTS at least the local player count.
        /// Queued rules are cleared once the search is started.
        /// </summary>
        public override void FindGames(bool autoJoin, string lobbyId = null)
	    {
		    if (_currentSearch != null)
			    return;

            if (_currentFriendSearch == null)
            {
                if (!EpicHelper.IsLoggedIn)
                {
                    if (EpicHelper.LoginCancelledByUser)
                        return;
                    LogIn();
                }
                else if (EpicHelper.LocalUserId.IsValid())
                {
                    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                    // At most five lobbies come back from a general search.
                    CreateLobbySearchOptions options = new CreateLobbySearchOptions
                    {
                        MaxResults = 5
                    };

                    LobbySearch search = null;
                    Result res = lobbyInterface.CreateLobbySearch(ref options, out search);
                    if (res != Result.Success)
                    {
                        return;
                    }

                    LobbySearchFindOptions findOptions = new LobbySearchFindOptions();
                    findOptions.LocalUserId = EpicHelper.LocalUserId;

                    if (!string.IsNullOrEmpty(lobbyId))
                    {
                        LobbySearchSetLobbyIdOptions sltiOptions = new LobbySearchSetLobbyIdOptions();
                        sltiOptions.LobbyId = lobbyId;
                        res = search.SetLobbyId(ref sltiOptions);
                    }
                    else
                    {
                        // The version rule always comes first, so lobbies from other builds are
                        // never returned by a general search.
                        AddSearchRule(search, new NetworkFindRules(VERSION_ATTRIBUTE_KEY, CURRENT_VERSION, NetworkFindComparion.Equal));

                        // Add any additional interesting find rules
                        foreach (var rule in _findrules)
                            AddSearchRule(search, rule);

                        // Two local players only see lobbies that advertise SLOTS of 2 or more,
                        // e.g. a lobby with SLOTS 1 is filtered out.
                        AddSearchRule(search, new NetworkFindRules(SLOTSAVAILABLE_ATTRIBUTE_KEY, (int)PlayerManager.Singleton.GetLocalPlayerCount(), NetworkFindComparion.Greaterthanorequal));
                    }

                    // Must be set before Find, because OnLobbySearchFinished reads it and returns
                    // early when it is null.
                    _currentSearch = search;

                    search.Find(ref findOptions, null, OnLobbySearchFinished);

                    ClearFindRules();
                }
            }

		    base.FindGames(autoJoin, lobbyId);
	    }

        /// <summary>
        /// Searches for exactly one lobby by id. LoginResult uses it for a pending ConnectToLobby
        /// id. Results go through OnLobbySearchFinished, which joins the lobby when its id equals
        /// _lobbyToFind. Unlike FindGames, a SetLobbyId failure returns before the base call.
        /// </summary>
        public override void FindSpecificLobbyToJoinAndJoin(string lobbyId)
        {
            if (_currentSearch != null)
                return;

            if (!EpicHelper.IsLoggedIn)
            {
                if (EpicHelper.LoginCancelledByUser)
                    return;
                LogIn();
            }
            else if (EpicHelper.LocalUserId.IsValid())
            {
                LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                CreateLobbySearchOptions options = new CreateLobbySearchOptions
                {
                    MaxResults = 1
                };

                LobbySearch search = null;
                Result res = lobbyInterface.CreateLobbySearch(ref options, out search);
                if (res != Result.Success)
                {
                    return;
                }

                LobbySearchSetLobbyIdOptions sltiOptions = new LobbySearchSetLobbyIdOptions();
                sltiOptions.LobbyId = lobbyId;
                res = search.SetLobbyId(ref sltiOptions);
                if (res != Result.Success)
                {
                    return;
                }

                LobbySearchFindOptions findOptions = new LobbySearchFindOptions();
                findOptions.LocalUserId = EpicHelper.LocalUserId;

                _currentSearch = search;

                search.Find(ref findOptions, null, OnLobbySearchFinished);

                ClearFindRules();
            }

            base.FindSpecificLobbyToJoinAndJoin(lobbyId);
        }

	    /// <summary>
	    /// Turns a NetworkFindRules into an SDK search parameter. The comparison is a direct cast,
	    /// so NetworkFindComparion values must line up with ComparisonOp. String rules send
	    /// StringValue and others send Value. The SetParameter result does not change what happens
	    /// next.
	    /// </summary>
	    void AddSearchRule(LobbySearch search, NetworkFindRules rule)
	    {
		    LobbySearchSetParameterOptions options = new LobbySearchSetParameterOptions();
		    options.ComparisonOp = (ComparisonOp)rule.Comparion;
		    AttributeData data = new AttributeData();
		    data.Key = rule.RuleName;
		    if (rule.IsStringRule)
			    data.Value = rule.StringValue;
		    else
			    data.Value = rule.Value;
		    options.Parameter = data;

		    Result res = search.SetParameter(ref options);
		    if (res != Result.Success)
		    {
		    }
	    }

	    /// <summary>
	    /// Adds one keyed attribute to a pending modification; nothing reaches the lobby until
	    /// UpdateLobby is called with the handle.
	    /// </summary>
	    void AddLobbyModificationAttribute(LobbyModification modif, string keyName, AttributeDataValue value, LobbyAttributeVisibility visibility)
	    {
		    LobbyModificationAddAttributeOptions options = new LobbyModificationAddAttributeOptions();
		    options.Attribute = new AttributeData(){ Key = keyName, Value = value};
		    options.Visibility = visibility;

		    Result res = modif.AddAttribute(ref options);
		    if (res != Result.Success)
		    {
		    }
	    }

        /// <summary>
        /// Member-level variant: the attribute is attached to the local member of the lobby the
        /// handle was opened for.
        /// </summary>
        void AddMemberModificationAttribute(LobbyModification modif, string keyName, AttributeDataValue value, LobbyAttributeVisibility visibility)
	    {
		    LobbyModificationAddMemberAttributeOptions options = new LobbyModificationAddMemberAttributeOptions();
		    options.Attribute = new AttributeData(){ Key = keyName, Value = value};
		    options.Visibility = visibility;

		    Result res = modif.AddMemberAttribute(ref options);
		    if (res != Result.Success)
		    {
		    }
	    }

	    /// <summary>
	    /// Opens its own modification handle and submits it in a separate UpdateLobby. Nothing is
	    /// sent if the handle cannot be opened; the setter's own result does not stop the submit.
	    /// </summary>
	    void SetInvitesAllowed(bool val)
	    {
		    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

		    UpdateLobbyModificationOptions options = new UpdateLobbyModificationOptions();
		    options.LobbyId = _currentLobbyId;
		    options.LocalUserId = EpicHelper.LocalUserId;

		    LobbyModification mdOut = null;
		    Result res = lobbyInterface.UpdateLobbyModification(ref options, out mdOut);
		    if (res != Result.Success)
		    {
			    return;
		    }

		    LobbyModificationSetInvitesAllowedOptions lmsOptions = new LobbyModificationSetInvitesAllowedOptions();
		    lmsOptions.InvitesAllowed = val;

		    Result lmsRes = mdOut.SetInvitesAllowed(ref lmsOptions);
		    if (lmsRes != Result.Success)
		    {
		    }

		    UpdateLobbyOptions updateOptions = new UpdateLobbyOptions();
		    updateOptions.LobbyModificationHandle = mdOut;
		    lobbyInterface.UpdateLobby(ref updateOptions, null, OnLobbyUpdateFinished);
	    }

	    /// <summary>
	    /// Same shape as SetInvitesAllowed, but it changes only the permission level;
	    /// ChangeLobbyLocked calls both.
	    /// </summary>
	    void SetPermissionLevel(LobbyPermissionLevel val)
	    {
		    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

		    UpdateLobbyModificationOptions options = new UpdateLobbyModificationOptions();
		    options.LobbyId = _currentLobbyId;
		    options.LocalUserId = EpicHelper.LocalUserId;

		    LobbyModification mdOut = null;
		    Result res = lobbyInterface.UpdateLobbyModification(ref options, out mdOut);
		    if (res != Result.Success)
		    {
			    return;
		    }

		    LobbyModificationSetPermissionLevelOptions lmsOptions = new LobbyModificationSetPermissionLevelOptions();
		    lmsOptions.PermissionLevel = val;

		    Result lmsRes = mdOut.SetPermissionLevel(ref lmsOptions);
		    if (lmsRes != Result.Success)
		    {
		    }

		    UpdateLobbyOptions updateOptions = new UpdateLobbyOptions();
		    updateOptions.LobbyModificationHandle = mdOut;
		    lobbyInterface.UpdateLobby(ref updateOptions, null, OnLobbyUpdateFinished);
	    }

	    /// <summary>
	    /// Returns early if the friend search was already cleared. On success it reads each
	    /// result's info and attributes; missing MAXMB, LOCKED, GAMETYPE, PLATFORM and DLC fall
	    /// back to the SDK max members, unlocked, Public, 0 and 0. Locked lobbies are removed from
	    /// _friendLobbies instead of being reported. On failure every friend that points at the
	    /// fetched id has it cleared. Both paths end by clearing the fetch id and the search.
	    /// </summary>
	    void OnFriendLobbySearchFinished(ref LobbySearchFindCallbackInfo data)
        {
            if (_currentFriendSearch == null)
                return;

            if (data.ResultCode == Result.Success)
            {
                LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

                LobbySearchGetSearchResultCountOptions getSRCOptions = new LobbySearchGetSearchResultCountOptions();
                ulong numResults = _currentFriendSearch.GetSearchResultCount(ref getSRCOptions);

                LobbyDetailsCopyAttributeByIndexOptions copyOptions = new LobbyDetailsCopyAttributeByIndexOptions();

                for (uint i = 0; i < numResults; ++i)
                {
                    LobbyDetails lobbyDetails = null;
                    LobbySearchCopySearchResultByIndexOptions copyResultOptions = new LobbySearchCopySearchResultByIndexOptions();
                    copyResultOptions.LobbyIndex = i;
                    Result result = _currentFriendSearch.CopySearchResultByIndex(ref copyResultOptions, out lobbyDetails);

                    if (result == Result.Success)
                    {
                        LobbyDetailsInfo? lobbyDetailsInfo = null;
                        LobbyDetailsCopyInfoOptions copyDetailsOptions = new LobbyDetailsCopyInfoOptions();
                        result = lobbyDetails.CopyInfo(ref copyDetailsOptions, out lobbyDetailsInfo);

                        if (result == Result.Success && lobbyDetailsInfo.HasValue)
                        {
                            // Names are cached before the lock check, so even a locked lobby
                            // supplies member names.
                            ParseLobbyNames(lobbyDetails);
                            // A non-local entry with only the owner's product user id filled in.
                            NetworkUserInfoEpic owner = new NetworkUserInfoEpic(false);
                            owner.UserID = lobbyDetailsInfo.Value.LobbyOwnerUserId;

                            // Get Max Players
                            uint maxMembers = lobbyDetailsInfo.Value.MaxMembers;

                            Attribute? maxMembersAttr = GetLobbyAttribute(lobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                            if (maxMembersAttr != null)
                                maxMembers = (uint)maxMembersAttr.Value.Data.Value.Value.AsInt64.Value;

                            // Is Locked?
                            bool isLocked = false;

                            Attribute? lockedAttr = GetLobbyAttribute(lobbyDetails, LOCKED_ATTRIBUTE_KEY);
                            if (lockedAttr != null)
                                isLocked = lockedAttr.Value.Data.Value.Value.AsBool.Value;

                            NetworkGameType gameType = NetworkGameType.Public;

                            Attribute? gameTypeAttr = GetLobbyAttribute(lobbyDetails, GAMETYPE_ATTRIBUTE_KEY);
                            if (gameTypeAttr != null)
                                gameType = (NetworkGameType)gameTypeAttr.Value.Data.Value.Value.AsInt64.Value;

                            Platforms plat = 0;

                            Attribute? platformAttr = GetLobbyAttribute(lobbyDetails, PLATFORM_ATTRIBUTE_KEY);
                            if (platformAttr != null)
                                plat = (Platforms)platformAttr.Value.Data.Value.Value.AsInt64.Value;

                            int dlc = 0;
                            Attribute? dlcAttr = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                            if (dlcAttr != null)
                                dlc = (int)dlcAttr.Value.Data.Value.Value.AsInt64.Value;

                            if (isLocked)
                            {
                                _friendLobbies.Remove(lobbyDetailsInfo.Value.LobbyId);
                                continue;
                            }

                            LobbyInfo lobbyInfo = new LobbyInfo()
                            {
                                Details = lobbyDetails,
                                Info = lobbyDetailsInfo.Value,
                                MaxMembers = maxMembers,
                                Owner = owner,
                                GameType = gameType,
                                Platform = plat,
                                DLCRequirementsFlag = dlc,
                                AvailableSlots = lobbyDetailsInfo.Value.AvailableSlots
                            };

                            SetFriendLobby(lobbyInfo.Info.LobbyId, lobbyInfo);
                        }
                    }
                }
            }
            else
            {
                // Failure path: friends still pointing at the lobby lose that id, so they aren't
                // shown as joinable.
                foreach(var f in Friends)
                {
                    if(f.LobbyID == _fetchingFriendLobbyID)
                        f.LobbyID = "";
                }
                SetFriendLobby(_fetchingFriendLobbyID, null);
            }

            _fetchingFriendLobbyID = "";
            _currentFriendSearch = null;
	    }

	    /// <summary>
	    /// Caches names from lobby details. The lobby NAME is used only when it splits on ';' into
	    /// exactly two parts whose first part equals the owner id string. With owner abc,
	    /// 'abc;Player' caches Player for abc, while 'Player' alone or 'a;b;c' is skipped. Each
	    /// member's own NAME attribute is then cached if that member has no entry yet. Existing
	    /// entries are never replaced here.
	    /// </summary>
	    void ParseLobbyNames(LobbyDetails details)
	    {
            if (details == null)
                return;

		    LobbyDetailsGetLobbyOwnerOptions gloOptions = new LobbyDetailsGetLobbyOwnerOptions();
		    ProductUserId owner = details.GetLobbyOwner(ref gloOptions);

		    AttributeData? ownerName = EpicHelper.GetLobbyParam(details, MEMBERNAME_ATTRIBUTE_KEY);
		    if(owner != null && ownerName != null)
		    {
			    string nameString = ownerName.Value.Value.AsUtf8.ToString();
			    string[] name = nameString.Split(';');
			    if(name.Length == 2)
			    {
				    if(name[0] == owner.ToString())
				    {
					    string ownerDisplayName = name[1];

                        // The lock covers only the following if statement, which guards the
                        // check-then-add on the shared mapping.
                        lock(_userInfoRequestsLock)
					    if(ownerDisplayName != null)
					    {
						    if(!_userInfoMapping.ContainsKey(owner))
						    {
							    UserInfoData data = new UserInfoData();
							    data.DisplayName = ownerDisplayName;
							    AddInfoMappingRequest(owner, data);
						    }
					    }
				    }
			    }
		    }

		    LobbyDetailsGetMemberCountOptions opt = new LobbyDetailsGetMemberCountOptions();
		    uint numMembers = details.GetMemberCount(ref opt);
		    for(uint i = 0; i < numMembers; ++i)
		    {
			    LobbyDetailsGetMemberByIndexOptions getMili = new LobbyDetailsGetMemberByIndexOptions();
			    getMili.MemberIndex = i;
			    var playerId = details.GetMemberByIndex(ref getMili);

                // Locked per member, so the check and the insert see the same mapping state that
                // the name-query callbacks change.
                lock(_userInfoRequestsLock)
                {
			        if(!_userInfoMapping.ContainsKey(playerId))
			        {
				        LobbyDetailsCopyMemberAttributeByKeyOptions cmaOptions = new LobbyDetailsCopyMemberAttributeByKeyOptions();
                        cmaOptions.TargetUserId = playerId;
				        cmaOptions.AttrKey = MEMBERNAME_ATTRIBUTE_KEY;

				        Attribute? memberNameAttr = null;
				        Result result = details.CopyMemberAttributeByKey(ref cmaOptions, out memberNameAttr);
				        if(result == Result.Success)
				        {
					        UserInfoData data = new UserInfoData();
					        data.DisplayName = memberNameAttr.Value.Data.Value.Value.AsUtf8;
					        AddInfoMappingRequest(playerId, data);
				        }
			        }
                }
		    }
	    }

	    /// <summary>
	    /// Rebuilds Lobbies from a finished search, clearing the list first even on failure.
	    /// Lobbies owned by us or with no owner are skipped, and locked ones are left out. A result
	    /// whose id equals _lobbyToFind is joined instead of listed, if its VERSION matches. After
	    /// the loop the search and target are cleared. Unless the desired state is JoiningGame it
	    /// falls back to the current state; if it is JoiningGame, the state machine advances.
	    /// </summary>
	    void OnLobbySearchFinished(ref LobbySearchFindCallbackInfo data)
	    {
            Lobbies.Clear();

		    if(data.ResultCode == Result.Success)
		    {
                Lobbies.Clear();

			    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
			    
                LobbySearchGetSearchResultCountOptions getSRCOptions = new LobbySearchGetSearchResultCountOptions();
                // A late callback after the search was dropped still leaves the list cleared.
                if (_currentSearch == null)
                    return;
                    ulong numResults = _currentSearch.GetSearchResultCount(ref getSRCOptions);

			    LobbyDetailsCopyAttributeByIndexOptions copyOptions = new LobbyDetailsCopyAttributeByIndexOptions();

			    for(uint i = 0; i < numResults; ++i)
			    {
                    LobbyDetails lobbyDetails = null;
                    LobbySearchCopySearchResultByIndexOptions copyResultOptions = new LobbySearchCopySearchResultByIndexOptions();
				    copyResultOptions.LobbyIndex = i;
				    Result result = _currentSearch.CopySearchResultByIndex(ref copyResultOptions, out lobbyDetails);

				    if(result == Result.Success)
				    {
					    LobbyDetailsInfo? lobbyDetailsInfo = null;
					    LobbyDetailsCopyInfoOptions copyDetailsOptions = new LobbyDetailsCopyInfoOptions();
					    result = lobbyDetails.CopyInfo(ref copyDetailsOptions, out lobbyDetailsInfo);

					    if(result == Result.Success)
					    {
						    // Our own lobby and ownerless lobbies never appear in the list.
						    if(lobbyDetailsInfo.Value.LobbyOwnerUserId == EpicHelper.LocalUserId || lobbyDetailsInfo.Value.LobbyOwnerUserId == null)
							    continue;

						    // Get Max Players
						    uint maxMembers = lobbyDetailsInfo.Value.MaxMembers;

						    Attribute? maxMembersAttr = GetLobbyAttribute(lobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
						    if(maxMembersAttr != null)
							    maxMembers = (uint)maxMembersAttr.Value.Data.Value.Value.AsInt64.Value;
    					
						    // Is Locked?
						    bool isLocked = false;

						    Attribute? lockedAttr = GetLobbyAttribute(lobbyDetails, LOCKED_ATTRIBUTE_KEY);
						    if(lockedAttr != null)
							    isLocked = lockedAttr.Value.Data.Value.Value.AsBool.Value;

						    ParseLobbyNames(lobbyDetails);

						    NetworkUserInfoEpic owner = new NetworkUserInfoEpic(false);
						    owner.UserID = lobbyDetailsInfo.Value.LobbyOwnerUserId;

						    Platforms plat = 0;

						    Attribute? platformAttr = GetLobbyAttribute(lobbyDetails, PLATFORM_ATTRIBUTE_KEY);
						    if(platformAttr != null)
							    plat = (Platforms)platformAttr.Value.Data.Value.Value.AsInt64.Value;

                            int dlc = 0;
                            Attribute? dlcAttr = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                            if (dlcAttr != null)
                                dlc = (int)dlcAttr.Value.Data.Value.Value.AsInt64.Value;

						    if(!isLocked)
						    {
                                LobbyInfo lobbyInfo = new LobbyInfo()
                                {
                                    Details = lobbyDetails,
                                    Info = lobbyDetailsInfo.Value,
                                    MaxMembers = maxMembers,
                                    Platform = plat,
                                    DLCRequirementsFlag = dlc,
                                    Owner = owner,
                                    AvailableSlots = lobbyDetailsInfo.Value.AvailableSlots
                                };

							    // By-id searches carry no VERSION rule, so the version is checked
							    // here before joining.
							    if (lobbyInfo.Info.LobbyId == (Utf8String)_lobbyToFind)
							    {
								    // Found it, Grab version attribute
								    Attribute? versionAttr = GetLobbyAttribute(lobbyDetails, VERSION_ATTRIBUTE_KEY);
								    if(versionAttr != null && (int)versionAttr.Value.Data.Value.Value.AsInt64.Value == CURRENT_VERSION)
								    {
									    JoinGame(lobbyInfo);
								    }
								    else
								    {
									    _lobbyToFind = "";
									    Disconnect();
                                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																		    LocManager.Singleton.GetString("errNetworkMismatch"),
																		    Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
								    }
							    }
							    else
							    {
								    Lobbies.Add(lobbyInfo);
							    }
						    }
					    }
				    }
			    }
			
			    _lobbyToFind = "";
			    _currentSearch = null;
                
                // Only a pending join keeps its desired state; a plain browse settles back on the
                // current state.
                if (DesiredState != NetworkSessionState.JoiningGame)
                    DesiredState = CurrentState;
                else
                    TransitionToDesiredState();
        }
		    else
		    {
			    // A failed search still clears the target and the search, so FindGames can run
			    // again.
			    _lobbyToFind = "";
                _currentSearch = null;
		    }
	    }

	    /// <summary>
	    /// Attempts to Login
	    /// </summary>
        public override void LogIn(bool forceRetry = false)
        {
            base.LogIn();
            bool success = true;
            if (EpicHelper.EOSAuthToken.Length > 0)
                success = true;

            if (success)
                EpicHelper.Login(forceRetry);
        }

	    /// <summary>
	    /// Attempt to Log out
	    /// </summary>
	    public override void LogOut()
	    {
		    // The base bookkeeping runs first, then EpicHelper logs out of EOS.
		    base.LogOut();
		    EpicHelper.LogOut();
	    }

        /// <summary>
        /// Only the host of a connected lobby can kick, and only users backed by
        /// NetworkUserInfoEpic. The user goes into _usersToKick before the request and is passed as
        /// client data, so OnKickMember removes that exact entry. A second kick of the same user
        /// while one is pending is ignored.
        /// </summary>
        public override void KickPlayer(NetworkUserInfo user)
        {
            base.KickPlayer(user);
            if (IsConnected && IsHost && user != null && user is NetworkUserInfoEpic && !_usersToKick.Contains(user))
            {
                LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

                KickMemberOptions options = new KickMemberOptions();
                options.LobbyId = _currentLobbyId;
                options.LocalUserId = EpicHelper.LocalUserId;
                options.TargetUserId = ((NetworkUserInfoEpic)user).UserID;

                _usersToKick.Add(user);

                lobbyInterface.KickMember(ref options, user, OnKickMember);
            }
        }	

	    /// <summary>
	    /// Host only: opens one modification and sets the permission from the game type, max
	    /// members, the bucket and every AdditionalLobbyInfo entry as a public attribute, then
	    /// submits once. Any failing setter drops the whole update without submitting. The base
	    /// call runs for host and client alike.
	    /// </summary>
	    protected override void PushLobbyExtraInfo()
	    {
		    if(IsHost)
		    {
			    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

			    UpdateLobbyModificationOptions options = new UpdateLobbyModificationOptions();
			    options.LobbyId = _currentLobbyId;
			    options.LocalUserId = EpicHelper.LocalUserId;

			    LobbyModification mdOut = null;
			    Result res = lobbyInterface.UpdateLobbyModification(ref options, out mdOut);
			    if (res != Result.Success)
			    {
				    return;
			    }

			    LobbyModificationSetPermissionLevelOptions permOptions = new LobbyModificationSetPermissionLevelOptions();
			    permOptions.PermissionLevel = GetPermissionLevel(_gameType);

			    res = mdOut.SetPermissionLevel(ref permOptions);
			    if (res != Result.Success)
			    {
				    return;
			    }

			    LobbyModificationSetMaxMembersOptions maxMembersOptions = new LobbyModificationSetMaxMembersOptions();
			    // Guest slots are taken off the SDK member limit: with _maxPlayers 4 and 1 guest
			    // in total, the lobby allows 3 members.
			    maxMembersOptions.MaxMembers = _maxPlayers - PlayerManager.Singleton.GetTotalGuestCount();

			    res = mdOut.SetMaxMembers(ref maxMembersOptions);
			    if (res != Result.Success)
			    {
				    return;
			    }

                LobbyModificationSetBucketIdOptions bucketIdOptions = new LobbyModificationSetBucketIdOptions();
                bucketIdOptions.BucketId = _currentBucketId;

                res = mdOut.SetBucketId(ref bucketIdOptions);
                if (res != Result.Success)
                {
                    return;
                }

			    foreach(var data in AdditionalLobbyInfo)
			    {
				    AddLobbyModificationAttribute(mdOut, data.Key, data.Value.AsAttributeDataValue(), LobbyAttributeVisibility.Public);
			    }
			
			    UpdateLobbyOptions updateOptions = new UpdateLobbyOptions();
			    updateOptions.LobbyModificationHandle = mdOut;

			    lobbyInterface.UpdateLobby(ref updateOptions, null, OnLobbyUpdateFinished);
		    }

		    base.PushLobbyExtraInfo();
	    }


	    /// <summary>
	    /// Hosts a game
	    /// </summary>
	    /// <param name="gameType">Type of game</param>
	    /// <param name="maxPlayers"></param>
	    public override void HostGame(NetworkGameType gameType, uint maxPlayers)
	    {
		    base.HostGame(gameType, maxPlayers);

		    if (!IsLoggedIn)
		    {
			    if(IsLoggedIn)
				    return;
			    LogIn();
		    }
		    else
		    {
			    CreateLobbyInternal();
		    }
	    }

	    /// <summary>
	    /// Counts the attempt against the rate limiter, then asks the SDK for a lobby with the id
	    /// from GetLobbyID. Private games have presence disabled. Invites are allowed from the
	    /// start. The bucket is computed here and kept for later PushLobbyExtraInfo calls. The
	    /// outcome arrives in OnCreateLobbyCallback.
	    /// </summary>
	    void CreateLobbyInternal()
	    {
		    _lobbyCreationRateLimiter.Increment();

		    CreateLobbyOptions options = new CreateLobbyOptions();
		    options.MaxLobbyMembers = _maxPlayers;
		    options.LocalUserId = EpicHelper.LocalUserId;
		    options.PresenceEnabled = _gameType != NetworkGameType.Private;
		    options.PermissionLevel = GetPermissionLevel(_gameType);
		    options.AllowInvites = true;
		    options.LobbyId = GetLobbyID();
		    _currentBucketId = GetBucketId();
		    options.BucketId = _currentBucketId;

		    var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            lobbyInterface.CreateLobby(ref options, null, OnCreateLobbyCallback);
	    }

        /// <summary>
        /// Builds a ';'-joined list of platform names. It starts with iOS, ORs in each
        /// NormalCrossPlay entry that shares a bit with iOS, then appends the name of every
        /// Platforms value that overlaps the result, in enum order. With no overlapping cross-play
        /// entry the bucket is just 'iOS'. JoinGame later requires the current device's name to
        /// appear in a lobby's bucket.
        /// </summary>
        string GetBucketId()
	    {
            Platforms platform = Platforms.iOS;

            foreach (Platforms p in PlatformsExtraInfo.NormalCrossPlay)
                if ((p & Platforms.iOS) != 0)
                    platform |= p;

            string bucket = "";
            foreach (Platforms p in Enum.GetValues(typeof(Platforms)))
            {
                if ((platform & p) != 0)
                {
                    if (bucket.Length > 0)
                        bucket += ";";
                    bucket += p.ToString();
                }
            }

            return bucket;
	    }
        
	    /// <summary>
	    /// Ignores our own presence changes. For the friend with the changed Epic account it copies
	    /// the presence and stores the status. A non-empty LOBBY_ID record replaces a different
	    /// LobbyID, and a missing or empty record clears it. Presence without records leaves
	    /// LobbyID as it was.
	    /// </summary>
	    void OnPresenceChanged(ref PresenceChangedCallbackInfo data)
	    {
		    if(data.PresenceUserId == EpicHelper.LocalUserId)
		    {
                return;
		    }

		    foreach(var friend in Friends)
		    {
			    if(friend is NetworkUserInfoEpic)
			    {
				    NetworkUserInfoEpic niEpic = (NetworkUserInfoEpic)friend;
				    if(niEpic.EpicAccount == data.PresenceUserId)
				    {
					    PlatformInterface platforInterface = EpicHelper.Interface;

					    PresenceInterface presenceInterface = platforInterface.GetPresenceInterface();
					    CopyPresenceOptions options = new CopyPresenceOptions();
					    options.LocalUserId = EpicHelper.EpicUserId;
					    options.TargetUserId = niEpic.EpicAccount;

					    Info? info = null;

                        Result result = presenceInterface.CopyPresence(ref options, out info);
					    if(result == Result.Success)
					    {
						    niEpic.Status = info.Value.Status;

						    if(info.Value.Records != null)
						    {
							    DataRecord? lobbyId = EpicHelper.FindPresenceDataRecord(info.Value.Records, LOBBYID_PRESENCE_KEY);
							    if(lobbyId != null && lobbyId.Value.Value.Length > 0)
							    {
								    if((Utf8String)niEpic.LobbyID != lobbyId.Value.Value)
								    {
									    friend.LobbyID = lobbyId.Value.Value;
								    }
							    }
							    else
							    {
								    friend.LobbyID = "";
							    }
						    }
					    }
				    }
			    }
		    }
	    }

        /// <summary>
        /// Turns an invite id into lobby details and joins through JoinGameByLobbyDetails; if the
        /// details cannot be copied, both states drop to Disconnected.
        /// </summary>
        protected override void JoinLobbyInvite(string invite)
        {
            base.JoinLobbyInvite(invite);

            CopyLobbyDetailsHandleByInviteIdOptions options = new CopyLobbyDetailsHandleByInviteIdOptions();
            options.InviteId = invite;

            LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            LobbyDetails lobbyDetails = new LobbyDetails();
            Result res = lobbyInterface.CopyLobbyDetailsHandleByInviteId(ref options, out lobbyDetails);
            if (res == Result.Success)
                JoinGameByLobbyDetails(lobbyDetails);
            else
            {
                CurrentState = NetworkSessionState.Disconnected;
                DesiredState = NetworkSessionState.Disconnected;
            }
        }

        void OnLobbyInviteAccepted(ref LobbyInviteAcceptedCallbackInfo data)
		{
			// Handed to the base through InternalJoinInvite, which leads to JoinLobbyInvite.
			InternalJoinInvite(data.InviteId);
	    }

        void OnLobbyInviteReceived(ref LobbyInviteReceivedCallbackInfo data)
       	{
			// The invite is stored against a remote user info that carries the callback's
			// TargetUserId.
			NetworkUserInfoEpic ui = new NetworkUserInfoEpic(false);
			ui.UserID = data.TargetUserId;
			AddInvite(ui, data.InviteId);
        }

	    /// <summary>
	    /// Checks a lobby reached through an invite or UI event before joining. VERSION must equal
	    /// CURRENT_VERSION, and the DLC attribute, if present, must not name DLC the player lacks.
	    /// A missing DLC shows its requirement, a version mismatch shows errNetworkMismatch, and
	    /// both end in Disconnect. JoinGame is called only when CopyInfo reports success.
	    /// </summary>
	    void JoinGameByLobbyDetails(LobbyDetails lobbyDetails)
	    {
            bool kickPlayer = false;

		    LobbyInfo lobbyInfo = new LobbyInfo();
		    lobbyInfo.Details = lobbyDetails;
		    LobbyDetailsInfo? lobbyDetailsInfo;

		    Attribute? versionAttr = GetLobbyAttribute(lobbyDetails, VERSION_ATTRIBUTE_KEY);
		    if(versionAttr != null && (int)versionAttr.Value.Data.Value.Value.AsInt64.Value == CURRENT_VERSION)
		    {
                Attribute? dlc = GetLobbyAttribute(lobbyDetails, DLCREQUIREMENT_ATTRIBUTE_KEY);
                int dlcFlag = DLCManager.NO_DLC;
                if (dlc != null)
                {
			        dlcFlag = DLCManager.Singleton.GetFirstMissingDLCFromFlag((int)dlc.Value.Data.Value.Value.AsInt64.Value);
                }
                if (dlcFlag != DLCManager.NO_DLC)
                {
                    DLCManager.Singleton.ShowMissingRequirement(dlcFlag);
                    kickPlayer = true;
                }
                else
                {
                    LobbyDetailsCopyInfoOptions copyDetailsOptions = new LobbyDetailsCopyInfoOptions();
                    Result res = lobbyInfo.Details.CopyInfo(ref copyDetailsOptions, out lobbyDetailsInfo);
                    lobbyInfo.Info = lobbyDetailsInfo.Value;
                    if (res == Result.Success)
					    JoinGame(lobbyInfo);
                }
		    }
		    else
		    {
                ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																LocManager.Singleton.GetString("errNetworkMismatch"),
																Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                kickPlayer = true;
            }

            if(kickPlayer)
            {
                Disconnect();
            }
	    }

        /// <summary>
        /// Ignored unless Ready. The SDK UI event id is turned into lobby details, which then go
        /// through the same checks as invites; a failed copy does nothing.
        /// </summary>
        void OnJoinLobbyAccepted(ref JoinLobbyAcceptedCallbackInfo data)
	    {
            if (Ready)
            {
                CopyLobbyDetailsHandleByUiEventIdOptions options = new CopyLobbyDetailsHandleByUiEventIdOptions();
                options.UiEventId = data.UiEventId;

                LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                LobbyDetails details = new LobbyDetails();

                Result res = lobbyInterface.CopyLobbyDetailsHandleByUiEventId(ref options, out details);
                if (res == Result.Success)
				    JoinGameByLobbyDetails(details);
                else
                {
               }
            }
	    }

        /// <summary>
        /// Maps a permission level to a game type: join-via-presence reads as Friends, invite-only
        /// as Private, anything else as Public.
        /// </summary>
        static NetworkGameType GetGameType(LobbyPermissionLevel permission)
        {
            switch (permission)
            {
                case LobbyPermissionLevel.Joinviapresence:
                    return NetworkGameType.Friends;
                case LobbyPermissionLevel.Inviteonly:
                    return NetworkGameType.Private;
                default:
                    return NetworkGameType.Public;
            }
        }

	    /// <summary>
	    /// Private and Friends both use join-via-presence. Private differs because presence is
	    /// disabled on create and an empty LOBBY_ID presence record is published. Locking switches
	    /// to invite-only separately.
	    /// </summary>
	    LobbyPermissionLevel GetPermissionLevel(NetworkGameType gameType)
	    {
		    switch(gameType)
		    {
		    case NetworkGameType.Private:
		    case NetworkGameType.Friends:
			    return LobbyPermissionLevel.Joinviapresence;
		    case NetworkGameType.Public:
		    default:
			    return LobbyPermissionLevel.Publicadvertised;
		    };
	    }

	    /// <summary>
	    /// Ignores null and the lobby we are already in. The join is cancelled with Disconnect and
	    /// a Disconnected desired state when the lobby needs missing DLC, has no or a different
	    /// VERSION, or its bucket lacks the current device. Otherwise the base bookkeeping runs,
	    /// the SDK join starts unless the session is Disconnecting, and DesiredState becomes
	    /// JoiningGame; OnLobbyJoinCallback finishes the join.
	    /// </summary>
	    public override void JoinGame(LobbyInfo lobby)
	    {
            bool cancel = false;
            if(lobby == null)
                return;

            if(lobby.Info.LobbyId == (Utf8String)_currentLobbyId)
                return;

            int missingDLC = lobby.MissingDLCId();
            if(missingDLC != DLCManager.NO_DLC)
            {
                DLCManager.Singleton.ShowMissingRequirement(missingDLC);
                cancel = true;
            }

            if(!cancel && lobby.Details != null)
		    {
				Attribute? versionAttr = GetLobbyAttribute(lobby.Details, VERSION_ATTRIBUTE_KEY);
				if (versionAttr == null || (int)versionAttr.Value.Data.Value.Value.AsInt64.Value != CURRENT_VERSION)
				{
					ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																							LocManager.Singleton.GetString("errNetworkMismatch"),
																							Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
					cancel = true;
				}
		    }
            
            if(!cancel)
            {
                // A plain substring test, so the device name only has to appear somewhere in the
                // ';'-joined bucket string.
                if(!((string)lobby.Info.BucketId).Contains(PlatformsExtraInfo.CurrentDevice.ToString()))
                {
				    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																LocManager.Singleton.GetString("errFailedToJoinNonCrossPlayLobby"),
																Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
					cancel = true;
                }
            }

            if(cancel)
            {
                Disconnect();
                DesiredState = NetworkSessionState.Disconnected;
            }
            else
            {
                base.JoinGame(lobby);

                if(CurrentState != NetworkSessionState.Disconnecting)
                {
                    _lobbyToJoin = null;

                    JoinLobbyOptions options = new JoinLobbyOptions();
                    options.LocalUserId = EpicHelper.LocalUserId;
                    options.PresenceEnabled = true;
                    options.LobbyDetailsHandle = lobby.Details;

                    var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                    lobbyInterface.JoinLobby(ref options, null, OnLobbyJoinCallback);
                }

                // Set even when the SDK join was not started because the session is Disconnecting.
                DesiredState = NetworkSessionState.JoiningGame;
            }
	    }

	    // Host only
	    public override void ChangeLobbyMaxPlayers(uint maxPlayers)
	    {
		    base.ChangeLobbyMaxPlayers(maxPlayers);

		    // The new MAXMB is published first, so the SLOTS computed next uses the same
		    // _maxPlayers.
		    UpdateLobbyExtraInfo(MAXMEMBERS_ATTRIBUTE_KEY, (int)_maxPlayers);

            UpdateLobbyPlayerCount();
	    }

	    // Host only
	    public override void ChangeLobbyLocked(bool isLocked)
	    {
		    // Locking publishes LOCKED, turns invites off and drops permission to invite-only;
		    // unlocking turns invites back on and restores the game type's permission. Each SDK
		    // change is its own UpdateLobby. OnLobbyUpdateReceived also calls this when the
		    // received LOCKED value differs from LobbyLocked.
		    base.ChangeLobbyLocked(isLocked);

		    UpdateLobbyExtraInfo(LOCKED_ATTRIBUTE_KEY, isLocked);
		    SetInvitesAllowed(!isLocked);
		    SetPermissionLevel(isLocked ? LobbyPermissionLevel.Inviteonly : GetPermissionLevel(_gameType));
	    }

	    /// <summary>
	    /// Runs after this side creates a lobby. It publishes the owner NAME as
	    /// 'productUserId;name', the version, max players, lock state, game type, platform (iOS),
	    /// DLC flags and SLOTS, and marks GUESTS for the next Tick. Assert.Throw stops it when the
	    /// local name is empty.
	    /// </summary>
	    void ModifyLobby()
	    {
            _playerGuestsDirty = true;
		    string displayName = GetLocalName();
		    Assert.Throw(!string.IsNullOrEmpty(displayName), "Invalid name.");
		    UpdateLobbyExtraInfo(MEMBERNAME_ATTRIBUTE_KEY, $"{EpicHelper.LocalUserId};{displayName}");
		    UpdateLobbyExtraInfo(VERSION_ATTRIBUTE_KEY, CURRENT_VERSION);
            UpdateLobbyExtraInfo(MAXMEMBERS_ATTRIBUTE_KEY, (int)_maxPlayers);
		    UpdateLobbyExtraInfo(LOCKED_ATTRIBUTE_KEY, LobbyLocked);
            UpdateLobbyExtraInfo(GAMETYPE_ATTRIBUTE_KEY, (int)_gameType);
            UpdateLobbyExtraInfo(PLATFORM_ATTRIBUTE_KEY, (int)Platforms.iOS);
            UpdateLobbyExtraInfo(DLCREQUIREMENT_ATTRIBUTE_KEY, GameInfoBase.Singleton.GetDLCRequirementFlags());
            UpdateLobbyPlayerCount();
	    }

        string GetLocalName()
        {
            // The signed-in iOS services display name, or NetworkUserInfo.UNNAMED_PLAYER when not
            // signed in.
            return iOSServices.IsSignedIn ? iOSServices.MyGamerDisplayName : NetworkUserInfo.UNNAMED_PLAYER;
        }

        void UpdateLobbyPlayerCount()
        {
            // SLOTS is max players minus member entries, local guests included: 4 max with a host,
            // one guest and one remote player publishes 1.
            UpdateLobbyExtraInfo(SLOTSAVAILABLE_ATTRIBUTE_KEY, (int)(_maxPlayers - GetMemberCount()));
        }

	    /// <summary>
	    /// Submits every MemberInfo entry as a public attribute of the local member in one
	    /// UpdateLobby; nothing is sent if the modification handle cannot be opened.
	    /// </summary>
	    public override void PushMemberInfo()
	    {
		    base.PushMemberInfo();

		    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

		    UpdateLobbyModificationOptions options = new UpdateLobbyModificationOptions();
		    options.LobbyId = _currentLobbyId;
		    options.LocalUserId = EpicHelper.LocalUserId;

		    LobbyModification mdOut = null;
		    Result res = lobbyInterface.UpdateLobbyModification(ref options, out mdOut);
		    if (res != Result.Success)
		    {
			    return;
		    }

		    foreach(var data in MemberInfo)
		    {
			    AddMemberModificationAttribute(mdOut, data.Key, data.Value.AsAttributeDataValue(), LobbyAttributeVisibility.Public);
		    }

		    UpdateLobbyOptions updateOptions = new UpdateLobbyOptions();
		    updateOptions.LobbyModificationHandle = mdOut;

		    lobbyInterface.UpdateLobby(ref updateOptions, null, OnLobbyUpdateFinished);
	    }

        public override void InviteNetworkUser(NetworkUserInfo user)
        {
            base.InviteNetworkUser(user);
        }

	    /// <summary>
	    /// Shared completion for every UpdateLobby in this class; neither outcome triggers further
	    /// action.
	    /// </summary>
	    void OnLobbyUpdateFinished(ref UpdateLobbyCallbackInfo data)
	    {
            if (data.ResultCode == Result.Success)
		    {
			    // Anything we might want to do after we've successfully finished
		    }
	    }

	    /// <summary>
	    /// isGame is read before JustEnteredLobby, because that method sets DesiredState to
	    /// Playing. On success the lobby is entered as a joiner, and left again at once if the
	    /// desired state stopped being a join while the request was pending. A full lobby shows
	    /// mnuNetworkGameFull. Every failure resets both states to Disconnected.
	    /// </summary>
	    void OnLobbyJoinCallback(ref JoinLobbyCallbackInfo data)
	    {
		    if (data.ResultCode == Result.Success)
		    {
                bool isGame = DesiredState == NetworkSessionState.JoiningGame || DesiredState == NetworkSessionState.JoiningInvite;
                JustEnteredLobby(data.LobbyId, false);

                if (!isGame)
                    Disconnect();
            }
		    else if(data.ResultCode == Result.LobbyTooManyPlayers)
		    {
			    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																	    LocManager.Singleton.GetString("mnuNetworkGameFull"),
																	    Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                CurrentState = NetworkSessionState.Disconnected;
                DesiredState = NetworkSessionState.Disconnected;
            }
            else
            {
                CurrentState = NetworkSessionState.Disconnected;
                DesiredState = NetworkSessionState.Disconnected;
            }
        }

	    /// <summary>
	    /// isGame is captured before JustEnteredLobby overwrites DesiredState. Success enters as
	    /// creator, publishes the lobby attributes, and leaves at once if creation is no longer
	    /// wanted. An id collision bumps _createLobbyIdAttempts and queues a retry that Tick runs
	    /// when the rate limiter allows. Other failures disconnect and settle both states on
	    /// Disconnected.
	    /// </summary>
	    void OnCreateLobbyCallback(ref CreateLobbyCallbackInfo data)
	    {
            if (data.ResultCode == Result.Success)
		    {
                bool isGame = DesiredState == NetworkSessionState.CreatingGame;
				JustEnteredLobby(data.LobbyId, true);
			    ModifyLobby();

                if(!isGame)
                    Disconnect();
		    }
		    else if(data.ResultCode == Result.LobbyLobbyAlreadyExists)
            {
				_createLobbyIdAttempts++;
				_attemptLobbyCreation = true;
			}
		    else
		    {
                Disconnect();
			    CurrentState = NetworkSessionState.Disconnected;
                DesiredState = CurrentState;
            }
	    }

	    /// <summary>
	    /// Gives every local player a network entry with the local product user id, creating and
	    /// adding any that are missing; existing entries are updated in place.
	    /// </summary>
	    void SetupLocalNetworkUserInfo(ProductUserId user)
	    {
            int guestbits = 0;
            foreach(var player in PlayerManager.Singleton.Players)
            {
                if(player.IsLocalPlayer)
                {
                    bool newInfo = false;
                    if(player.NetInfo == null)
                    {
                        player.NetInfo = new NetworkUserInfoEpic(true);
                        newInfo = true;
                    }
                    if(player.NetInfo is NetworkUserInfoEpic)
                        ((NetworkUserInfoEpic)player.NetInfo).UserID = user;
				    // Guest bits follow player order: the first local player gets 1, the next 1<<1
				    // = 2, then 4, and so on.
				    player.NetInfo.Guest = (GuestID)(guestbits == 0 ? 1 : (1 << guestbits));
				    guestbits++;

                    if(newInfo)
                        AddMember(player.NetInfo);
                }
            }
	    }

	    /// <summary>
	    /// Copies one lobby attribute by key. The SDK result is not checked; callers treat a null
	    /// return as an absent attribute.
	    /// </summary>
	    Attribute? GetLobbyAttribute(LobbyDetails details, string keyName)
	    {
		    Attribute? retAttr = null;
		    LobbyDetailsCopyAttributeByKeyOptions copyOptions = new LobbyDetailsCopyAttributeByKeyOptions();
		    copyOptions.AttrKey = keyName;
		    Result res = details.CopyAttributeByKey(ref copyOptions, out retAttr);
		    return retAttr;
	    }

	    /// <summary>
	    /// Member-level counterpart of GetLobbyAttribute, for one member's attribute by key; null
	    /// means absent.
	    /// </summary>
	    Attribute? GetLobbyMemberAttribute(LobbyDetails details, ProductUserId member, string keyName)
	    {
		    Attribute? retAttr = null;
		    LobbyDetailsCopyMemberAttributeByKeyOptions copyOptions = new LobbyDetailsCopyMemberAttributeByKeyOptions();
		    copyOptions.TargetUserId = member;
		    copyOptions.AttrKey = keyName;
		    Result res = details.CopyMemberAttributeByKey(ref copyOptions, out retAttr);
		    return retAttr;
	    }

        public override void SetChannel(byte channel)
        {
            base.SetChannel(channel);
            // The base channel value is published as the local CHANNEL member attribute, which
            // SyncPlayerMembers copies to remote entries.
            UpdateMemberInfo(CHANNEL_ATTRIBUTE_KEY, Channel);
        }

	    /// <summary>
	    /// Called after we've joined a lobby
	    /// </summary>
	    public override void JustEnteredLobby(string lobbyId, bool created)
	    {
            // Shared entry path for creator and joiner. It sets Playing, subscribes to P2P and
            // lobby notifications, publishes the local NAME and PLATFORM member attributes, then
            // copies the lobby details. From these it caches names, adopts MAXMB, LOCKED, bucket
            // and GAMETYPE, decides host from the owner, builds local entries, publishes presence
            // and syncs each remote member. A full or locked lobby shows a popup and disconnects;
            // otherwise a joiner starts the network game flow.
            base.JustEnteredLobby(lobbyId, created);
            CurrentState = NetworkSessionState.Playing;
            DesiredState = CurrentState;

		    SubscribeToConnectionRequests();
		    SubscribeToLobbyUpdates();

            string displayName = GetLocalName();
		    Assert.Throw(!string.IsNullOrEmpty(displayName), "Invalid name.");
		    UpdateMemberInfo(MEMBERNAME_ATTRIBUTE_KEY, GetLocalName());
            UpdateMemberInfo(PLATFORM_ATTRIBUTE_KEY, (int)Platforms.iOS);
	
		    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();

		    CopyLobbyDetailsHandleOptions copyOptions = new CopyLobbyDetailsHandleOptions();
		    copyOptions.LocalUserId = EpicHelper.LocalUserId;
		    copyOptions.LobbyId = lobbyId;

		    // Everything below depends on the details handle and is skipped when the copy fails.
		    Result res = lobbyInterface.CopyLobbyDetailsHandle(ref copyOptions, out _currentLobbyDetails);
		    if (res == Result.Success)
		    {
			    ParseLobbyNames(_currentLobbyDetails);
			
			    Attribute? maxMembersAttr = GetLobbyAttribute(_currentLobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
			    if(maxMembersAttr != null)
				    _maxPlayers = (uint)maxMembersAttr.Value.Data.Value.Value.AsInt64.Value;

			    bool isLocked = false;
    			Attribute? lockedAttr = GetLobbyAttribute(_currentLobbyDetails, LOCKED_ATTRIBUTE_KEY);
			    if(lockedAttr != null)
				    isLocked = lockedAttr.Value.Data.Value.Value.AsBool.Value;
			    LobbyLocked = isLocked;

			    LobbyDetailsGetLobbyOwnerOptions gloOptions = new LobbyDetailsGetLobbyOwnerOptions();
			    ProductUserId owner = _currentLobbyDetails.GetLobbyOwner(ref gloOptions);
			    // _usersToKick is reset here because a new lobby starts with no pending kicks.
			    _isHost = (owner == EpicHelper.LocalUserId);
                _usersToKick.Clear();
    			
			    // Create or Update the Local User Info
			    SetupLocalNetworkUserInfo(EpicHelper.LocalUserId);

			    LobbyDetailsCopyInfoOptions copyDetailsOptions = new LobbyDetailsCopyInfoOptions();
			    LobbyDetailsInfo? lobbyDetailsInfo;
			    res = _currentLobbyDetails.CopyInfo(ref copyDetailsOptions, out lobbyDetailsInfo);
			    if (res != Result.Success)
			    {
			    }
			    else
            {
                _currentBucketId = lobbyDetailsInfo.Value.BucketId;
            }


			    Attribute? gameTypeAttr = GetLobbyAttribute(_currentLobbyDetails, GAMETYPE_ATTRIBUTE_KEY);
			    if(gameTypeAttr != null)
				    _gameType = (NetworkGameType)gameTypeAttr.Value.Data.Value.Value.AsInt64.Value;

			    UpdateJoinInfo(lobbyId);

			    // Check our slot amount
			    bool isFull = false;
			    LobbyDetailsGetMemberCountOptions gmcOptions = new LobbyDetailsGetMemberCountOptions();
			    // The member count is read on every pass, and the loop stops at the first remote
			    // member that cannot be added.
			    for(uint i = 0; i < _currentLobbyDetails.GetMemberCount(ref gmcOptions) && !isFull; ++i)
			    {
				    LobbyDetailsGetMemberByIndexOptions gmbioptions = new LobbyDetailsGetMemberByIndexOptions();
				    gmbioptions.MemberIndex = i;
				    ProductUserId playerId = _currentLobbyDetails.GetMemberByIndex(ref gmbioptions);
				    if(playerId != EpicHelper.LocalUserId)
				    {
					    // SyncPlayerMembers returns false only when AddMember fails, which counts
					    // as the lobby being full.
					    isFull = !SyncPlayerMembers(playerId);
				    }
			    }

			    if(isFull)
			    {
				    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																	    LocManager.Singleton.GetString("mnuNetworkGameFull"),
																	    Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
				    Disconnect();
			    }
			    else if(isLocked)
			    {
				    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																	    LocManager.Singleton.GetString("mnuNetworkGameLockedJoin"),
																	    Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
				    Disconnect();
			    }
			    else
			    {
                    if (!_isHost)
                    {
                        // Start first menu (before loading the data of existing players)
                        GameInfoBase.Singleton.JoinNetworkGame();
                        PlayerManager.Singleton.JoinNetworkGame();
                    }
                    // Our GUESTS mask is published on the next connected Tick.
                    _playerGuestsDirty = true;
			    }

                // Resolves the owner's main entry last, after members were synced; it is null if
                // that entry does not exist.
                Host = GetUserInfoByProductUserID(owner, GuestID.Main);
		    }
	    }

	    /// <summary>
	    /// Records the lobby id and publishes it in the LOBBY_ID presence record. Private games and
	    /// leaving (called with "") publish an empty value. Clearing _currentLobbyId this way makes
	    /// a later Disconnect skip LeaveLobby.
	    /// </summary>
	    void UpdateJoinInfo(string lobbyId)
	    {
		    _currentLobbyId = lobbyId;
		    PresenceInterface presenceInterface = EpicHelper.Interface.GetPresenceInterface();
		    CreatePresenceModificationOptions cpmOptions = new CreatePresenceModificationOptions();
		    cpmOptions.LocalUserId = EpicHelper.EpicUserId;

		    bool joinable = _gameType != NetworkGameType.Private;
		    PresenceModificationSetDataOptions setDataOptions = new PresenceModificationSetDataOptions();
		    setDataOptions.Records = new DataRecord[]{ new DataRecord() { Key = LOBBYID_PRESENCE_KEY, Value = joinable ? _currentLobbyId : "" } };

		    PresenceModification mdOut = new PresenceModification();
		    Result res = presenceInterface.CreatePresenceModification(ref cpmOptions, out mdOut);
		    if (res != Result.Success)
		    {
			    return;
		    }

		    res = mdOut.SetData(ref setDataOptions);
		    if (res != Result.Success)
		    {
			    return;
		    }

		    SetPresenceOptions sOptions = new SetPresenceOptions();
		    sOptions.LocalUserId = EpicHelper.EpicUserId;
		    sOptions.PresenceModificationHandle = mdOut;

		    presenceInterface.SetPresence(ref sOptions, null, SetJoinInfoCompleted);
	    }

        public override void Disconnect(bool transition = false)
        {
            // Read before base.Disconnect runs, so the checks reflect the state on entry.
            bool wasDisconnecting = CurrentState == NetworkSessionState.Disconnecting;
            bool wasDisconnected = CurrentState == NetworkSessionState.Disconnected;

            base.Disconnect(transition);

            // Teardown runs only when leaving a live session: pending kicks and creation retries
            // are dropped, both notification groups are removed, and LeaveLobby is requested if a
            // lobby id is set. OnLeaveLobby completes the transition, and repeat calls only reach
            // the base.
            if (!wasDisconnecting && !wasDisconnected)
            {
                _usersToKick.Clear();
                _attemptLobbyCreation = false;
                // Stop listening for any further messages
                UnsubscribeFromConnectionRequests();
                UnsubscribeFromLobbyUpdates();

                // Leave Lobby
                if (_currentLobbyId.Length > 0)
                {
                    LeaveLobbyOptions options = new LeaveLobbyOptions();
                    options.LobbyId = _currentLobbyId;
                    options.LocalUserId = EpicHelper.LocalUserId;

                    var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
                    lobbyInterface.LeaveLobby(ref options, null, OnLeaveLobby);
                }
            }
        }

	    /// <summary>
	    /// AlreadyPending is ignored, to wait for the leave already in progress. Any other result
	    /// completes the disconnect: state Disconnected, presence and lobby id cleared, details
	    /// dropped, then TransitionToDesiredState.
	    /// </summary>
	    void OnLeaveLobby(ref LeaveLobbyCallbackInfo data)
	    {
		    if(data.ResultCode != Result.AlreadyPending)
		    {
                CurrentState = NetworkSessionState.Disconnected;
                UpdateJoinInfo("");
			    _currentLobbyDetails = null;

                TransitionToDesiredState();
            }
	    }

        /// <summary>
        /// Does nothing until the SDK interface exists. It starts a name batch when none is in
        /// flight and retries a queued lobby creation when the rate limiter allows. While connected
        /// it handles timeouts and republishes GUESTS when dirty.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (EpicHelper.Interface != null)
            {
                if (_queriedUserIds == null)
                    FetchNextDisplayName();

                if (_lobbyCreationRateLimiter.Tick(deltaTime))
                {
                    if (_attemptLobbyCreation)
                    {
                        _attemptLobbyCreation = false;
                        CreateLobbyInternal();
                    }
                }

                if (IsConnected)
                {
					// Check for timeouts
					HandleTimeout();

					if (_playerGuestsDirty)
                    {
                        UpdateMemberInfo(GUESTS_ATTRIBUTE_KEY, (int)PlayerManager.Singleton.GetLocalGuests());
                        _playerGuestsDirty = false;
                    }
				}
			}
		}

		/// <summary>
		/// A client disconnects with mnuNetworkDisconnected once the host entry has timed out; the
		/// host instead kicks timed-out remote members.
		/// </summary>
		void HandleTimeout()
		{
			if(!IsHost)
			{
				if (Host != null && Host.IsTimedOut)
				{
					ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
																			LocManager.Singleton.GetString("mnuNetworkDisconnected"),
																			Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
					Disconnect();
				}
			}
			else
			{
				// Host needs to make sure to remove timemouts etc,
				CleanupTimedOutMembers();
			}
		}

		/// <summary>
		/// Kicks at most one member per pass under _memberLock, then restarts the scan from the
		/// end; it stops when a full pass kicks nobody. Members already in _usersToKick are not
		/// picked again.
		/// </summary>
		void CleanupTimedOutMembers()
		{
			if(!IsHost)
				return;

			bool needsCheck = false;
			do
			{
				needsCheck = false;
				lock(_memberLock)
				{
					// Go backwards because we kick them
					for (int i = _members.Count - 1; i >= 0; --i)
					{
						NetworkUserInfo user = _members[i];
						if (TryCleanupTimedOutMember(user))
						{
							needsCheck = true;
							break;
						}
					}
				}
			} while (needsCheck);
		}

		bool TryCleanupTimedOutMember(NetworkUserInfo member)
		{
			if (!IsHost)
				return false;
			// Only remote, non-guest, timed-out members with no pending kick qualify; it returns
			// true after the kick is requested.
			if (!member.IsLocal && !member.IsGuest && member.IsTimedOut && !_usersToKick.Contains(member))
			{
				KickPlayer(member);
				return true;
			}
			return false;
		}

		// Login
	    public void LoginResult(bool success)
	    {
		    if(success)
		    {
			    LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
			    if(_joinLobbyAcceptedNotificationId == 0)
			    {
				    AddNotifyJoinLobbyAcceptedOptions ntOptions = new AddNotifyJoinLobbyAcceptedOptions();
				    _joinLobbyAcceptedNotificationId = lobbyInterface.AddNotifyJoinLobbyAccepted(ref ntOptions, null, OnJoinLobbyAccepted);
			    }

			    if(_lobbyInviteAcceptedNotificationId == 0)
			    {
				    AddNotifyLobbyInviteAcceptedOptions ntOptions = new AddNotifyLobbyInviteAcceptedOptions();
				    _lobbyInviteAcceptedNotificationId = lobbyInterface.AddNotifyLobbyInviteAccepted(ref ntOptions, null, OnLobbyInviteAccepted);
			    }

                if(_lobbyInviteReceivedNotificationId == 0)
                {
                    AddNotifyLobbyInviteReceivedOptions ntOptions = new AddNotifyLobbyInviteReceivedOptions();
   					_lobbyInviteReceivedNotificationId = lobbyInterface.AddNotifyLobbyInviteReceived(ref ntOptions, null, OnLobbyInviteReceived);
                }

			    if(_presenceChangeNotificationId == 0)
			    {
				    PresenceInterface presenceInterface = EpicHelper.Interface.GetPresenceInterface();
				    AddNotifyOnPresenceChangedOptions ntOptions = new AddNotifyOnPresenceChangedOptions();
				    _presenceChangeNotificationId = presenceInterface.AddNotifyOnPresenceChanged(ref ntOptions, null, OnPresenceChanged);
			    }
			    if (ConnectToLobby != "")
			    {
                    FindSpecificLobbyToJoinAndJoin(ConnectToLobby);
                    ConnectToLobby = "";
                }
                TransitionToDesiredState();
		    }
		    else
		    {
                DesiredState = NetworkSessionState.Disconnected;
                CurrentState = NetworkSessionState.Disconnected;
            }
	    }

        /// <summary>
        /// Reads up to 12 packets per call on any channel and stops early when the SDK reports
        /// NotFound. Packets on other sockets, or from peers with no main member entry, are
        /// dropped. Each accepted packet goes to _packetManager with CurrentSender set and resets
        /// that sender's timeout. InvalidAuth triggers a reauth; other results just move on to the
        /// next read.
        /// </summary>
        public override void ReceivePackets()
        {
            base.ReceivePackets();

            PlatformInterface platformInterface = EpicHelper.Interface;
            P2PInterface p2pInterface = platformInterface.GetP2PInterface();

            ReceivePacketOptions options = new ReceivePacketOptions();
            options.LocalUserId = EpicHelper.LocalUserId;
            options.MaxDataSizeBytes = 4096;
			options.RequestedChannel = null;

            var data = new byte[MAX_PACKET_SIZE];
            var segment = new ArraySegment<byte>(data);

            byte channel = 0;
            
            const int maxReceivePerPump = 12;
			uint memberCount = GetMemberCount();

            ProductUserId peerId;
            SocketId socketId;

            for (int i = 0; i < maxReceivePerPump; ++i)
            {
                uint bytesWritten = 0;
                Result result = p2pInterface.ReceivePacket(ref options, out peerId, out socketId, out channel, segment, out bytesWritten);

                if (result == Result.NotFound)
                {
                    // No packet was found, there are no more packets to read
                    return;
                }
                else if (result == Result.Success)
                {
                    if (socketId.SocketName == SOCKET_NAME)
                    {
                        // We found something
                        NetworkUserInfo userInfo = GetUserInfoByProductUserID(peerId, GuestID.Main);
                        if (bytesWritten >= 0 && userInfo != null)
                        {
                            CurrentSender = userInfo;
                            // The reader wraps the whole buffer, so _packetManager must stop at
                            // the byte count passed with it.
                            var reader = new ParisBinaryReader(new MemoryStream(data));
                            _packetManager.Receive(reader, (int)bytesWritten);
                            userInfo.ResetTimeout();
                        }
                    }
			    }
			    else if (result == Result.InvalidAuth)
			    {
				    // We need to reauth
				    EpicHelper.Reauth();
			    }

			    // Continue reading
		    }
        }

        /// <summary>
        /// Moves every queued id into _queriedUserIds under the lock and starts one product-user-id
        /// mapping query for the batch. A non-null _queriedUserIds keeps Tick from starting another
        /// batch until the callback resets it.
        /// </summary>
        void FetchNextDisplayName()
        {
            if (_userInfoRequests.Count > 0)
            {
                lock (_userInfoRequestsLock)
                {
                    _queriedUserIds = _userInfoRequests.ToArray();
                    _userInfoRequests.Clear();
                }

                if (_queriedUserIds.Length > 0)
                {
                    QueryProductUserIdMappingsOptions options = new QueryProductUserIdMappingsOptions();
                    options.LocalUserId = EpicHelper.LocalUserId;
                    options.ProductUserIds = _queriedUserIds;

                    var connectInterface = EpicHelper.Interface.GetConnectInterface();
                    connectInterface.QueryProductUserIdMappings(ref options, null, OnQueryProductUserIdMappings);
                }
                else
                    _queriedUserIds = null;

            }
        }

        /// <summary>
        /// For each queried id with an Epic account mapping, the account's user info is queried,
        /// with the product id passed as client data to OnQueryUserInfo. Without a mapping, the
        /// external accounts are scanned and the first Steam or Epic one supplies a forced display
        /// name. Ids resolved neither way stay uncached until a later GetDisplayName queues them
        /// again. The batch is released even on failure.
        /// </summary>
        void OnQueryProductUserIdMappings(ref QueryProductUserIdMappingsCallbackInfo data)
        {
            if (data.ResultCode == Result.Success)
            {
                ConnectInterface connectInterface = EpicHelper.Interface.GetConnectInterface();
                UserInfoInterface userInfoInterface = EpicHelper.Interface.GetUserInfoInterface();

                lock (_userInfoRequestsLock)
                {
                    foreach (var userId in _queriedUserIds)
                    {
                        GetProductUserIdMappingOptions options = new GetProductUserIdMappingOptions
                        {
                            AccountIdType = ExternalAccountType.Epic,
                            LocalUserId = EpicHelper.LocalUserId,
                            TargetProductUserId = userId
                        };

                        Utf8String epicId;

                        Result res = connectInterface.GetProductUserIdMapping(ref options, out epicId);
						if(res == Result.NotFound)
						{
							GetProductUserExternalAccountCountOptions externalCountOptions = new GetProductUserExternalAccountCountOptions();
							externalCountOptions.TargetUserId = userId;
							uint accountCount = connectInterface.GetProductUserExternalAccountCount(ref externalCountOptions);

							bool found = false;

							for(int i = 0; i < accountCount && !found; ++i)
							{
								CopyProductUserExternalAccountByIndexOptions copyOptions = new CopyProductUserExternalAccountByIndexOptions();
								copyOptions.ExternalAccountInfoIndex = (uint)i;
								copyOptions.TargetUserId = userId;
								ExternalAccountInfo? externalAccountInfo;
								connectInterface.CopyProductUserExternalAccountByIndex(ref copyOptions, out externalAccountInfo);
								if(externalAccountInfo.Value.AccountIdType == ExternalAccountType.Steam || externalAccountInfo.Value.AccountIdType == ExternalAccountType.Epic)
								{
									// Found it 
									UserInfoData epicData = new UserInfoData();
									epicData.DisplayName = externalAccountInfo.Value.DisplayName;
									AddInfoMappingRequest(userId, epicData, true);
									found = true;
								}
							}
						}

                        if (res == Result.Success)
						{
                            QueryUserInfoOptions queryOptions = new QueryUserInfoOptions();
                            queryOptions.LocalUserId = EpicHelper.EpicUserId;
                            queryOptions.TargetUserId = EpicAccountId.FromString(epicId);

                            userInfoInterface.QueryUserInfo(ref queryOptions, userId, OnQueryUserInfo);
                        }
                    }
                }
            }

            lock (_userInfoRequestsLock)
            {
                _queriedUserIds = null;
            }
        }

        /// <summary>
        /// Caches the fetched info, overwriting an existing entry only when the user is a friend,
        /// so friend names from the account service replace lobby-advertised ones.
        /// </summary>
        void OnQueryUserInfo(ref QueryUserInfoCallbackInfo data)
        {
            if (data.ResultCode == Result.Success && data.ClientData != null)
            {
                ProductUserId userId = (ProductUserId)data.ClientData;

                AddInfoMappingRequest(userId, EpicHelper.GetUserInfo(data.TargetUserId), IsProductUserIdAFriend(userId));
            }
        }

        bool IsProductUserIdAFriend(ProductUserId userid)
        {
            // Linear scan over Friends by product user id; entries that are not
            // NetworkUserInfoEpic are skipped.
            foreach (NetworkUserInfo f in Friends)
            {
                NetworkUserInfoEpic efriend = (f as NetworkUserInfoEpic);
                if (efriend != null)
                {
                    if (efriend.UserID == userid)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first member entry for the id whose guest bits overlap the mask, or null.
        /// The default GuestID.All matches any entry of that user, and GuestID.Main only its main
        /// entry.
        /// </summary>
        NetworkUserInfo GetUserInfoByProductUserID(ProductUserId id, GuestID guest = GuestID.All)
        {
            uint count = GetMemberCount();
            for (uint i = 0; i < count; ++i)
            {
                NetworkUserInfo info = GetMemberInfo(i);
                if (info is NetworkUserInfoEpic)
                {
                    if (id == ((NetworkUserInfoEpic)info).UserID && (info.Guest & guest) != 0)
                        return info;
                }
            }

            return null;
        }

        // Lobby Updates
        void SubscribeToLobbyUpdates()
        {
            // Registers lobby, member update and member status notifications.
            // UnsubscribeFromLobbyUpdates, run from Disconnect, removes them and resets the ids to
            // 0.
            var lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            AddNotifyLobbyUpdateReceivedOptions optionUpdate = new AddNotifyLobbyUpdateReceivedOptions();
            _lobbyUpdateNotificationId = lobbyInterface.AddNotifyLobbyUpdateReceived(ref optionUpdate, null, OnLobbyUpdateReceived);

            AddNotifyLobbyMemberUpdateReceivedOptions optionMemberUp = new AddNotifyLobbyMemberUpdateReceivedOptions();
            _memberUpdateNotificationId = lobbyInterface.AddNotifyLobbyMemberUpdateReceived(ref optionMemberUp, null, OnMemberUpdateReceived);

            AddNotifyLobbyMemberStatusReceivedOptions optionMemberStat = new AddNotifyLobbyMemberStatusReceivedOptions();
            _memberStatusNotificationId = lobbyInterface.AddNotifyLobbyMemberStatusReceived(ref optionMemberStat, null, OnMemberStatusReceived);
        }

        void UnsubscribeFromLobbyUpdates()
        {
            LobbyInterface lobbyInterface = EpicHelper.Interface.GetLobbyInterface();
            if (_lobbyUpdateNotificationId != 0)
            {
                lobbyInterface.RemoveNotifyLobbyUpdateReceived(_lobbyUpdateNotificationId);
                _lobbyUpdateNotificationId = 0;
            }

            if (_memberUpdateNotificationId != 0)
            {
                lobbyInterface.RemoveNotifyLobbyMemberUpdateReceived(_memberUpdateNotificationId);
                _memberUpdateNotificationId = 0;
            }

            if (_memberStatusNotificationId != 0)
            {
                lobbyInterface.RemoveNotifyLobbyMemberStatusReceived(_memberStatusNotificationId);
                _memberStatusNotificationId = 0;
            }
        }

        // Subscribe to connection request events from remote peers.
        void SubscribeToConnectionRequests()
        {
            // Registers request, closed, interrupted and established notifications for the game
            // socket, each only while its stored id is 0.
            P2PInterface p2pInterface = EpicHelper.Interface.GetP2PInterface();

            if (_connectionNotificationId == 0)
            {
                AddNotifyPeerConnectionRequestOptions connectOptions = new AddNotifyPeerConnectionRequestOptions();
                connectOptions.LocalUserId = EpicHelper.LocalUserId;
                connectOptions.SocketId = _socket;

                _connectionNotificationId = p2pInterface.AddNotifyPeerConnectionRequest(ref connectOptions, null, OnIncomingConnectionRequest);
                if (_connectionNotificationId == 0)
                {
                }
            }

            if (_disconnectNotificationId == 0)
            {
                AddNotifyPeerConnectionClosedOptions options = new AddNotifyPeerConnectionClosedOptions();
                options.LocalUserId = EpicHelper.LocalUserId;
                options.SocketId = _socket;

                _disconnectNotificationId = p2pInterface.AddNotifyPeerConnectionClosed(ref options, null, OnRemoteConnectionClosed);
                if (_disconnectNotificationId == 0)
                {
                }
            }

            if (_interruptConnectionNotificationId == 0)
            {
                AddNotifyPeerConnectionInterruptedOptions options = new AddNotifyPeerConnectionInterruptedOptions();
                options.LocalUserId = EpicHelper.LocalUserId;
                options.SocketId = _socket;

                _interruptConnectionNotificationId = p2pInterface.AddNotifyPeerConnectionInterrupted(ref options, null, OnRemoteConnectionInterrupted);
                if (_interruptConnectionNotificationId == 0)
                {
                }
            }

            if (_establishedConnectionNotificationId == 0)
            {
                AddNotifyPeerConnectionEstablishedOptions options = new AddNotifyPeerConnectionEstablishedOptions();
                options.LocalUserId = EpicHelper.LocalUserId;
                options.SocketId = _socket;

                _establishedConnectionNotificationId = p2pInterface.AddNotifyPeerConnectionEstablished(ref options, null, OnRemoteConnectionEstablished);
                if (_establishedConnectionNotificationId == 0)
                {
                }
            }
        }

        /// <summary>
        /// Closes the P2P link only for a connected, remote, Epic-backed user, and marks it
        /// disconnected whatever the SDK returns.
        /// </summary>
        protected override void CloseConnection(NetworkUserInfo user)
        {
            base.CloseConnection(user);

            if (user.P2PConnected && user is NetworkUserInfoEpic && !user.IsLocal)
            {
                NetworkUserInfoEpic ui = (NetworkUserInfoEpic)user;
                PlatformInterface platformInterface = EpicHelper.Interface;
                P2PInterface p2pInterface = platformInterface.GetP2PInterface();
                CloseConnectionOptions options = new Epic.OnlineServices.P2P.CloseConnectionOptions();

                options.LocalUserId = EpicHelper.LocalUserId;
                options.RemoteUserId = ui.UserID;
                options.SocketId = _socket;

                Result res = p2pInterface.CloseConnection(ref options);

                user.P2PConnected = false;
            }
        }

        // We have an incoming connection request. Let's accept it.
        void OnIncomingConnectionRequest(ref OnIncomingConnectionRequestInfo data)
        {
            // Requests on other sockets are left unanswered; requests for the game socket are
            // accepted from any peer.
            if (data.SocketId.Value.SocketName != SOCKET_NAME)
            {
                return;
            }

            P2PInterface p2pInterface = EpicHelper.Interface.GetP2PInterface();

            AcceptConnectionOptions options = new AcceptConnectionOptions();
            options.LocalUserId = EpicHelper.LocalUserId;
            options.RemoteUserId = data.RemoteUserId;
            options.SocketId = _socket;

            Result res = p2pInterface.AcceptConnection(ref options);
            if (res != Result.Success)
            {
            }
        }

        // A remote connection has been closed.
        void OnRemoteConnectionClosed(ref OnRemoteConnectionClosedInfo data)
        {
            // Closed and interrupted links only clear P2PConnected; the member entry stays until a
            // lobby status change or timeout removes it.
            NetworkUserInfo user = GetUserInfoByProductUserID(data.RemoteUserId);
            if (user != null)
            {
                user.P2PConnected = false;
            }
        }
        void OnRemoteConnectionInterrupted(ref OnPeerConnectionInterruptedInfo data)
        {
            NetworkUserInfo user = GetUserInfoByProductUserID(data.RemoteUserId);
            if (user != null)
            {
                user.P2PConnected = false;
            }
        }
        void OnRemoteConnectionEstablished(ref OnPeerConnectionEstablishedInfo data)
        {
            NetworkUserInfo user = GetUserInfoByProductUserID(data.RemoteUserId);
            // Records whether the link is relayed, and when this side is host marks the member as
            // needing a sync.
            if (user != null)
            {
                user.P2PConnected = true;
                user.UsingNetworkRelay = data.NetworkType == NetworkConnectionType.RelayedConnection;
                user.NeedsSync = IsHost;
            }
        }

        void UnsubscribeFromConnectionRequests()
        {
            P2PInterface p2pInterface = EpicHelper.Interface.GetP2PInterface();

            if (_connectionNotificationId != 0)
            {
                p2pInterface.RemoveNotifyPeerConnectionRequest(_connectionNotificationId);
                _connectionNotificationId = 0;
            }
            if (_disconnectNotificationId != 0)
            {
                p2pInterface.RemoveNotifyPeerConnectionClosed(_disconnectNotificationId);
                _disconnectNotificationId = 0;
            }
            if (_interruptConnectionNotificationId != 0)
            {
                p2pInterface.RemoveNotifyPeerConnectionInterrupted(_interruptConnectionNotificationId);
                _interruptConnectionNotificationId = 0;
            }
            if (_establishedConnectionNotificationId != 0)
            {
                p2pInterface.RemoveNotifyPeerConnectionEstablished(_establishedConnectionNotificationId);
                _establishedConnectionNotificationId = 0;
            }

        }

        public override NetworkUserInfo CreateNetworkUserInfo(bool local)
        {
            return new NetworkUserInfoEpic(local);
        }

        public override NetworkUserInfo AddLocalGuest(ParisInputType input, ulong handle)
        {
            // The base result is cast to NetworkUserInfoEpic and given the local product id and
            // the lowest free guest bit. Then a player is added, and SyncPlayerMembers reconciles
            // local entries with the published GUESTS mask.
            NetworkUserInfoEpic ni = (NetworkUserInfoEpic)base.AddLocalGuest(input, handle);
            ni.UserID = EpicHelper.LocalUserId;
            ni.Guest = GetFirstAvailableGuestForMember(ni);

            PlayerManager.Singleton.AddPlayer(input, handle, true);

            SyncPlayerMembers(EpicHelper.LocalUserId);

            return ni;
        }

        protected override bool AddMember(NetworkUserInfo user)
        {
            // An entry with the same product id and overlapping guest bits counts as already
            // present, and success is reported without adding.
            NetworkUserInfo member = GetUserInfoByProductUserID(((NetworkUserInfoEpic)user).UserID, user.Guest);
            if (member == null)
            {
                bool success = base.AddMember(user);

                // If we finish without failing, we don't need to sync the member, the sync is
                // just for notifying all connected clients of the player
                user.NeedsSync = false;

                // SLOTS is republished and the timeout reset for the newly added entry.
                UpdateLobbyPlayerCount();
                user.ResetTimeout();

                return success;
            }
            return true;
        }

        protected override void SendPackets()
        {
            base.SendPackets();
        }

        /// <summary>
        /// After the base call, sends the payload to an Epic-backed member on channel 0 of the game
        /// socket, with delayed delivery allowed. Reliable maps to reliable-ordered, otherwise
        /// unreliable-unordered; the send result is not checked.
        /// </summary>
        protected override void SendPacketTo(NetworkUserInfo member, Packet packet, bool reliable)
        {
            base.SendPacketTo(member, packet, reliable);

            if (member != null && member is NetworkUserInfoEpic)
            {
                PlatformInterface platformInterface = EpicHelper.Interface;
                P2PInterface p2pInterface = platformInterface.GetP2PInterface();

				PacketReliability reliability = reliable ? PacketReliability.ReliableOrdered : PacketReliability.UnreliableUnordered;

                SendPacketOptions options = new SendPacketOptions();
                options.AllowDelayedDelivery = true;
                options.Channel = 0;
                options.Data = new ArraySegment<byte>(packet.Payload);
                options.LocalUserId = EpicHelper.LocalUserId;
                options.Reliability = reliability;
                options.RemoteUserId = ((NetworkUserInfoEpic)member).UserID;
                options.SocketId = _socket;

                Result result = p2pInterface.SendPacket(ref options);
            }
        }

        /// <summary>
        /// For our lobby it adopts MAXMB, and if LOCKED differs from LobbyLocked it applies the new
        /// value through ChangeLobbyLocked. Attributes are read from _currentLobbyDetails.
        /// </summary>
        void OnLobbyUpdateReceived(ref LobbyUpdateReceivedCallbackInfo data)
        {
            if (data.LobbyId == (Utf8String)_currentLobbyId)
            {
                Attribute? maxMembersAttr = GetLobbyAttribute(_currentLobbyDetails, MAXMEMBERS_ATTRIBUTE_KEY);
                if (maxMembersAttr != null)
                    _maxPlayers = (uint)maxMembersAttr.Value.Data.Value.Value.AsInt64.Value;

                bool isLocked = false;
                Attribute? lockedAttr = GetLobbyAttribute(_currentLobbyDetails, LOCKED_ATTRIBUTE_KEY);
                if (lockedAttr != null)
                    isLocked = lockedAttr.Value.Data.Value.Value.AsBool.Value;
                if(isLocked != LobbyLocked)
                    ChangeLobbyLocked(isLocked);
            }
        }

        void OnMemberUpdateReceived(ref LobbyMemberUpdateReceivedCallbackInfo data)
        {
            // The member is synced first; lobby names are then parsed again to pick up NAME
            // attributes of new members.
            SyncPlayerMembers(data.TargetUserId);
            ParseLobbyNames(_currentLobbyDetails);
        }

        /// <summary>
        /// Reconciles one user's member entries with its GUESTS mask. Walking backwards, an entry
        /// whose bit is wanted is kept and that bit leaves needed, while other entries are removed.
        /// With mask 0b101 and entries 1 and 2, entry 1 stays, entry 2 is removed and 4 is still
        /// needed. Remaining bits become new entries, and the method returns false only if
        /// AddMember fails. Without a GUESTS attribute, entries are left as they are.
        /// </summary>
        bool SyncPlayerMembers(ProductUserId member)
        {
            Attribute? guestBits = GetLobbyMemberAttribute(_currentLobbyDetails, member, GUESTS_ATTRIBUTE_KEY);
            if (guestBits != null)
            {
                GuestID bits = (GuestID)guestBits.Value.Data.Value.Value.AsInt64.Value;
                GuestID needed = bits;
                uint memberCount = GetMemberCount();
                for (int i = (int)memberCount - 1; i >= 0; --i)   // Go backwards we remove stuff
                {
                    NetworkUserInfo info = GetMemberInfo((uint)i);
                    if (info != null && ((NetworkUserInfoEpic)info).UserID == member)
                    {
                        if ((info.Guest & needed) != 0)
                        {
                            needed &= ~info.Guest;
                        }
                        else
                            RemoveMember(info);
                    }
                }

                if (needed != GuestID.None)
                {
                    bool isLocal = (EpicHelper.LocalUserId == member);
                    // Create new entries
                    foreach (GuestID value in Enum.GetValues(typeof(GuestID)))
                    {
                        if ((needed & value) != 0)
                        {
                            NetworkUserInfoEpic newUI = new NetworkUserInfoEpic(isLocal);
                            newUI.UserID = member;
                            newUI.Guest = value;
							newUI.Platform = Platforms.None;

                            bool success = AddMember(newUI);
                            if (!success)
                                return false;
                        }
                    }
                }
            }

			// For remote users the CHANNEL and PLATFORM member attributes are copied onto every
			// entry with that product id; missing attributes leave the old values.
			if (member != EpicHelper.LocalUserId)
			{
				var channel = GetLobbyMemberAttribute(_currentLobbyDetails, member, CHANNEL_ATTRIBUTE_KEY);
				var platform = GetLobbyMemberAttribute(_currentLobbyDetails, member, PLATFORM_ATTRIBUTE_KEY);

				// Set the channel for member with the same user ID
				uint memberCount = GetMemberCount();
				for (int i = (int)memberCount - 1; i >= 0; --i)   // Go backwards we remove stuff
				{
					NetworkUserInfo info = GetMemberInfo((uint)i);
					if (info != null && ((NetworkUserInfoEpic)info).UserID == member)
					{
						if (channel != null)
						{
							info.Channel = (byte)channel.Value.Data.Value.Value.AsInt64.Value;
						}
						if (platform != null)
						{
							info.Platform = (Platforms)platform.Value.Data.Value.Value.AsInt64.Value;
						}
					}
				}
			}

            return true;
        }


        /// <summary>
        /// For the local user, Kicked or Disconnected shows a popup and disconnects, and Closed is
        /// ignored. Other statuses, for anyone, go to the second switch: Joined syncs the member,
        /// Promoted moves host, and Left, Disconnected or Kicked remove every entry of that user.
        /// </summary>
        void OnMemberStatusReceived(ref LobbyMemberStatusReceivedCallbackInfo data)
        {
            if (data.TargetUserId == EpicHelper.LocalUserId)
            {
                switch (data.CurrentStatus)
                {
                    case LobbyMemberStatus.Kicked:
                        // We got kicked
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
                                                                                LocManager.Singleton.GetString("mnuNetworkKickedFromGame"),
                                                                                Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                        Disconnect();
                        return;
                    case LobbyMemberStatus.Disconnected:
                        // We got disconnected
                        ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular,
                                                                                LocManager.Singleton.GetString("mnuNetworkDisconnected"),
                                                                                Popup.PopupType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
                        Disconnect();
                        return;
                    case LobbyMemberStatus.Closed:
                        return;
                }
            }

            switch (data.CurrentStatus)
            {
                case LobbyMemberStatus.Joined:
                    // Sync the new user
                    SyncPlayerMembers(data.TargetUserId);
                    break;
                case LobbyMemberStatus.Promoted:
                    // Host changed
                    bool wasHost = _isHost;
                    _isHost = (data.TargetUserId == EpicHelper.LocalUserId);

                    if (wasHost && !IsHost)
                        _usersToKick.Clear();

                    Host = GetUserInfoByProductUserID(data.TargetUserId, GuestID.Main);

                    if (IsHost)
                    {
                        UpdateLobbyExtraInfo(PLATFORM_ATTRIBUTE_KEY, (int)Platforms.iOS);
                        UpdateLobbyExtraInfo(MEMBERNAME_ATTRIBUTE_KEY, GetLocalName());
                    }

                    HostJustChanged = true;
                    break;
                case LobbyMemberStatus.Left:
                case LobbyMemberStatus.Disconnected:
                case LobbyMemberStatus.Kicked:
                    // The lookup repeats after each removal until no entry with that product id
                    // remains, guests included.
                    for (NetworkUserInfo lInfo = GetUserInfoByProductUserID(data.TargetUserId, GuestID.All); lInfo != null; lInfo = GetUserInfoByProductUserID(data.TargetUserId, GuestID.All))
                    {
                        RemoveMember(lInfo);
                    }
                    break;
                case LobbyMemberStatus.Closed:
                    break;
            }
        }

        public override void RemoveMember(NetworkUserInfo user)
        {
            // SLOTS is republished after every removal, and losing a local entry marks GUESTS for
            // republishing.
            base.RemoveMember(user);

            UpdateLobbyPlayerCount();

            if (user.IsLocal)
            {
                _playerGuestsDirty = true;
            }
        }

        /// <summary>
        /// ORs the guest bits of every entry with the member's product id. It returns the first
        /// GuestID value in enum order that is part of All, is not All itself and is unused, so a
        /// used mask of 0b011 skips the values 1 and 2. It returns None when every bit is taken.
        /// </summary>
        public GuestID GetFirstAvailableGuestForMember(NetworkUserInfoEpic member)
        {
            GuestID usedGuests = GuestID.None;
            for (uint i = 0; i < GetMemberCount(); ++i)
            {
                NetworkUserInfo iter = GetMemberInfo(i);
                if (((NetworkUserInfoEpic)iter).UserID == member.UserID)
                    usedGuests |= iter.Guest;
            }

            foreach (GuestID guest in Enum.GetValues(typeof(GuestID)))
            {
                if (guest != GuestID.All && (guest & GuestID.All) != 0)
                {
                    if ((usedGuests & guest) == 0)
                        return guest;
                }
            }
            return GuestID.None;
        }

        public override bool CanConnect(int i_playerId)
        {
            // Connecting only needs the SDK platform interface to exist.
            return EpicHelper.Interface != null;
        }

        void SetJoinInfoCompleted(ref SetPresenceCallbackInfo data)
        {
            if (data.ResultCode != Result.Success)
            {
            }
        }

        /// <summary>
        /// Diffs the SDK friend list against Friends. Epic friends found again stay untouched, new
        /// accounts are appended with their id string, and Epic friends no longer listed are
        /// removed; other entries are never touched. New ids are then mapped to product user ids.
        /// With no new ids the refresh ends here with the timestamp updated, and a failed query
        /// ends it without a new timestamp.
        /// </summary>
        void FriendsListReceived(ref QueryFriendsCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                List<NetworkUserInfoEpic> toRemove = new List<NetworkUserInfoEpic>();
                for (int f = Friends.Count - 1; f >= 0; --f)
                {
                    if (Friends[f] is NetworkUserInfoEpic)
                        toRemove.Add((NetworkUserInfoEpic)Friends[f]);
                }
                PlatformInterface platformInterface = EpicHelper.Interface;
                GetFriendsCountOptions countOptions = new GetFriendsCountOptions();
                countOptions.LocalUserId = EpicHelper.EpicUserId;
                int count = platformInterface.GetFriendsInterface().GetFriendsCount(ref countOptions);

                List<Utf8String> idList = new List<Utf8String>(count);

                for (int i = 0; i < count; ++i)
                {
                    FriendsInterface friendInterface = platformInterface.GetFriendsInterface();
                    GetFriendAtIndexOptions options = new GetFriendAtIndexOptions();
                    options.LocalUserId = EpicHelper.EpicUserId;
                    options.Index = i;

                    EpicAccountId accountId = friendInterface.GetFriendAtIndex(ref options);

                    bool found = false;
                    for (int j = toRemove.Count - 1; j >= 0 && !found; --j)
                    {
                        if (toRemove[j].EpicAccount == accountId)
                        {
                            found = true;
                            toRemove.RemoveAt(j);
                        }
                    }
                    if (found)
                        continue;

                    Utf8String nameOut;
                    accountId.ToString(out nameOut);

                    idList.Add(nameOut);

                    NetworkUserInfoEpic friend = new NetworkUserInfoEpic(false)
                    {
                        FriendID = nameOut,
                        EpicAccount = accountId
                    };

                    Friends.Add(friend);
                }

                foreach (NetworkUserInfoEpic ui in toRemove)
                    Friends.Remove(ui);

                if (idList.Count > 0)
                {
                    QueryExternalAccountMappingsOptions queryOptions = new QueryExternalAccountMappingsOptions();
                    queryOptions.AccountIdType = ExternalAccountType.Epic;
                    queryOptions.LocalUserId = EpicHelper.LocalUserId;
                    queryOptions.ExternalAccountIds = idList.ToArray();

                    EpicHelper.Interface.GetConnectInterface().QueryExternalAccountMappings(ref queryOptions , null, FriendUserIdsReceived);
                }
                else
                {
                    _lastFriendsListUpdate = DateTime.Now;
                    _refreshingFriendsList = false;
                }
            }
            else
                _refreshingFriendsList = false;
        }

        /// <summary>
        /// The pending entry is removed whatever the result, so a failed kick can be retried by
        /// timeout cleanup.
        /// </summary>
        void OnKickMember(ref KickMemberCallbackInfo data)
        {
            if (data.ResultCode != Result.Success)
            {
            }
            _usersToKick.Remove(data.ClientData as NetworkUserInfo);
        }

        /// <summary>
        /// On success every Epic friend's product user id is looked up from its account id string,
        /// not only new friends, and queued for a name lookup. The refresh is marked complete and
        /// timestamped whatever the result.
        /// </summary>
        void FriendUserIdsReceived(ref QueryExternalAccountMappingsCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                for (int i = 0; i < NetworkManagerBase.Singleton.Friends.Count; ++i)
                {
                    if (NetworkManagerBase.Singleton.Friends[i] is NetworkUserInfoEpic)
                    {
                        NetworkUserInfoEpic friend = (NetworkUserInfoEpic)NetworkManagerBase.Singleton.Friends[i];
                        GetExternalAccountMappingsOptions options = new GetExternalAccountMappingsOptions();
                        options.AccountIdType = ExternalAccountType.Epic;
                        options.LocalUserId = EpicHelper.LocalUserId;
                        options.TargetExternalUserId = friend.FriendID;

                        ConnectInterface connectInterface = EpicHelper.Interface.GetConnectInterface();
                        friend.UserID = connectInterface.GetExternalAccountMapping(ref options);
                        lock (_userInfoRequestsLock)
                        {
                            if (!_userInfoRequests.Contains(friend.UserID))
                                _userInfoRequests.Add(friend.UserID);
                        }
                    }
                }
            }

            _lastFriendsListUpdate = DateTime.Now;
            _refreshingFriendsList = false;
        }

        public int GetFriendsCount()
        {
            return Friends.Count;
        }

        public NetworkUserInfo GetFriend(int index)
        {
            // Returns null past the end of the list.
            if (index >= Friends.Count)
                return null;
            return Friends[index];
        }

        /// <summary>
        /// First Epic-backed friend with that product user id, or null.
        /// </summary>
        public NetworkUserInfo GetFriend(ProductUserId userId)
        {
            foreach(var friend in Friends)
            {
                if(friend is NetworkUserInfoEpic)
                {
                    if(((NetworkUserInfoEpic)friend).UserID == userId)
                        return friend;
                }
            }
            return null;
        }
    }
}
