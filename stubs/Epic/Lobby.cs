// Stand-in for the Epic Online Services C# SDK's Lobby interface (namespace
// Epic.OnlineServices.Lobby): lobby creation, search, join, modification, kick and leave, lobby
// details and attributes, and the lobby notifications. Lobbies are held in memory in this process:
// a search finds the lobbies created here. Every callback and notification arrives on a later
// PlatformInterface.Tick.
using System;
using System.Collections.Generic;

namespace Epic.OnlineServices.Lobby
{
    public enum LobbyPermissionLevel
    {
        Publicadvertised,
        Joinviapresence,
        Inviteonly
    }

    public enum LobbyAttributeVisibility
    {
        /// <summary>
        /// Only Public exists here; the SDK also defines Private, for attributes seen by lobby
        /// members only.
        /// </summary>
        Public
    }

    public enum LobbyMemberStatus
    {
        Joined,
        Left,
        Disconnected,
        Kicked,
        Promoted,
        Closed
    }

    public enum AttributeType
    {
        Boolean,
        Int64,
        Double,
        String
    }

    /// <summary>One value of one type; setting one of the As* properties sets ValueType.</summary>
    public struct AttributeDataValue
    {
        private long _int64;
        private double _double;
        private bool _bool;
        private Utf8String _utf8;

        public AttributeType ValueType { get; private set; }

        public long? AsInt64
        {
            get => ValueType == AttributeType.Int64 ? _int64 : (long?)null;
            set { if (value != null) { ValueType = AttributeType.Int64; _int64 = value.Value; } }
        }

        public double? AsDouble
        {
            get => ValueType == AttributeType.Double ? _double : (double?)null;
            set { if (value != null) { ValueType = AttributeType.Double; _double = value.Value; } }
        }

        public bool? AsBool
        {
            get => ValueType == AttributeType.Boolean ? _bool : (bool?)null;
            set { if (value != null) { ValueType = AttributeType.Boolean; _bool = value.Value; } }
        }

        public Utf8String AsUtf8
        {
            get => ValueType == AttributeType.String ? _utf8 : null;
            set { if (value != null) { ValueType = AttributeType.String; _utf8 = value; } }
        }

        /// <summary>
        /// Only long and string convert implicitly here. The SDK's value also converts from double
        /// and bool, so such values must be set through AsDouble or AsBool.
        /// </summary>
        public static implicit operator AttributeDataValue(long value) => new AttributeDataValue() { AsInt64 = value };
        public static implicit operator AttributeDataValue(string value) => new AttributeDataValue() { AsUtf8 = value };
    }

    public struct AttributeData
    {
        public Utf8String Key { get; set; }
        public AttributeDataValue Value { get; set; }
    }

    public struct Attribute
    {
        public AttributeData? Data { get; set; }
        public LobbyAttributeVisibility Visibility { get; set; }
    }

    /// <summary>
    /// Fewer fields than the SDK's info, which also reports the permission level and whether
    /// invites are allowed. Callers here cannot read those back through a details handle.
    /// </summary>
    public struct LobbyDetailsInfo
    {
        public Utf8String LobbyId { get; set; }
        public ProductUserId LobbyOwnerUserId { get; set; }
        public uint AvailableSlots { get; set; }
        public uint MaxMembers { get; set; }
        public Utf8String BucketId { get; set; }
    }

    // Options

    public struct CreateLobbyOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public uint MaxLobbyMembers { get; set; }
        public LobbyPermissionLevel PermissionLevel { get; set; }
        public bool PresenceEnabled { get; set; }
        public bool AllowInvites { get; set; }
        public Utf8String BucketId { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    public struct JoinLobbyOptions
    {
        public LobbyDetails LobbyDetailsHandle { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public bool PresenceEnabled { get; set; }
    }

    public struct LeaveLobbyOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    public struct KickMemberOptions
    {
        public Utf8String LobbyId { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId TargetUserId { get; set; }
    }

    public struct UpdateLobbyModificationOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    public struct UpdateLobbyOptions
    {
        public LobbyModification LobbyModificationHandle { get; set; }
    }

    public struct CreateLobbySearchOptions
    {
        public uint MaxResults { get; set; }
    }

    public struct CopyLobbyDetailsHandleOptions
    {
        public Utf8String LobbyId { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }

    public struct CopyLobbyDetailsHandleByInviteIdOptions
    {
        public Utf8String InviteId { get; set; }
    }

    public struct CopyLobbyDetailsHandleByUiEventIdOptions
    {
        public ulong UiEventId { get; set; }
    }

    public struct AddNotifyJoinLobbyAcceptedOptions { }
    public struct AddNotifyLobbyInviteAcceptedOptions { }
    public struct AddNotifyLobbyInviteReceivedOptions { }
    public struct AddNotifyLobbyUpdateReceivedOptions { }
    public struct AddNotifyLobbyMemberUpdateReceivedOptions { }
    public struct AddNotifyLobbyMemberStatusReceivedOptions { }

    public struct LobbyModificationAddAttributeOptions
    {
        public AttributeData? Attribute { get; set; }
        public LobbyAttributeVisibility Visibility { get; set; }
    }

    public struct LobbyModificationAddMemberAttributeOptions
    {
        public AttributeData? Attribute { get; set; }
        public LobbyAttributeVisibility Visibility { get; set; }
    }

    public struct LobbyModificationSetInvitesAllowedOptions
    {
        public bool InvitesAllowed { get; set; }
    }

    public struct LobbyModificationSetPermissionLevelOptions
    {
        public LobbyPermissionLevel PermissionLevel { get; set; }
    }

    public struct LobbyModificationSetMaxMembersOptions
    {
        public uint MaxMembers { get; set; }
    }

    public struct LobbyModificationSetBucketIdOptions
    {
        public Utf8String BucketId { get; set; }
    }

    public struct LobbySearchSetLobbyIdOptions
    {
        public Utf8String LobbyId { get; set; }
    }

    public struct LobbySearchSetParameterOptions
    {
        public AttributeData? Parameter { get; set; }
        public ComparisonOp ComparisonOp { get; set; }
    }

    public struct LobbySearchFindOptions
    {
        public ProductUserId LocalUserId { get; set; }
    }

    public struct LobbySearchGetSearchResultCountOptions { }

    public struct LobbySearchCopySearchResultByIndexOptions
    {
        public uint LobbyIndex { get; set; }
    }

    public struct LobbyDetailsCopyInfoOptions { }

    public struct LobbyDetailsCopyAttributeByKeyOptions
    {
        public Utf8String AttrKey { get; set; }
    }

    public struct LobbyDetailsCopyAttributeByIndexOptions { }

    public struct LobbyDetailsGetLobbyOwnerOptions { }
    public struct LobbyDetailsGetMemberCountOptions { }

    public struct LobbyDetailsGetMemberByIndexOptions
    {
        public uint MemberIndex { get; set; }
    }

    public struct LobbyDetailsCopyMemberAttributeByKeyOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public Utf8String AttrKey { get; set; }
    }

    // Callback infos

    public struct CreateLobbyCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    public struct JoinLobbyCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    public struct LeaveLobbyCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct KickMemberCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct UpdateLobbyCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct LobbySearchFindCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct JoinLobbyAcceptedCallbackInfo
    {
        public object ClientData { get; set; }
        public ulong UiEventId { get; set; }
    }

    public struct LobbyInviteAcceptedCallbackInfo
    {
        public object ClientData { get; set; }
        public Utf8String InviteId { get; set; }
    }

    public struct LobbyInviteReceivedCallbackInfo
    {
        public object ClientData { get; set; }
        public Utf8String InviteId { get; set; }
        public ProductUserId TargetUserId { get; set; }
    }

    public struct LobbyUpdateReceivedCallbackInfo
    {
        public object ClientData { get; set; }
        public Utf8String LobbyId { get; set; }
    }

    /// <summary>
    /// Unlike the SDK's, this info carries no LobbyId. A handler learns only whose member
    /// attributes changed, not in which lobby.
    /// </summary>
    public struct LobbyMemberUpdateReceivedCallbackInfo
    {
        public object ClientData { get; set; }
        public ProductUserId TargetUserId { get; set; }
    }

    /// <summary>
    /// Unlike the SDK's, this info carries no LobbyId. Because every interface in the process
    /// receives it, a handler cannot tell from the data alone which lobby the member joined, left,
    /// was kicked from or was promoted in.
    /// </summary>
    public struct LobbyMemberStatusReceivedCallbackInfo
    {
        public object ClientData { get; set; }
        public ProductUserId TargetUserId { get; set; }
        public LobbyMemberStatus CurrentStatus { get; set; }
    }

    public delegate void OnCreateLobbyCallback(ref CreateLobbyCallbackInfo data);
    public delegate void OnJoinLobbyCallback(ref JoinLobbyCallbackInfo data);
    public delegate void OnLeaveLobbyCallback(ref LeaveLobbyCallbackInfo data);
    public delegate void OnKickMemberCallback(ref KickMemberCallbackInfo data);
    public delegate void OnUpdateLobbyCallback(ref UpdateLobbyCallbackInfo data);
    public delegate void LobbySearchOnFindCallback(ref LobbySearchFindCallbackInfo data);
    public delegate void OnJoinLobbyAcceptedCallback(ref JoinLobbyAcceptedCallbackInfo data);
    public delegate void OnLobbyInviteAcceptedCallback(ref LobbyInviteAcceptedCallbackInfo data);
    public delegate void OnLobbyInviteReceivedCallback(ref LobbyInviteReceivedCallbackInfo data);
    public delegate void OnLobbyUpdateReceivedCallback(ref LobbyUpdateReceivedCallbackInfo data);
    public delegate void OnLobbyMemberUpdateReceivedCallback(ref LobbyMemberUpdateReceivedCallbackInfo data);
    public delegate void OnLobbyMemberStatusReceivedCallback(ref LobbyMemberStatusReceivedCallbackInfo data);

    /// <summary>A lobby as held in this process.</summary>
    internal sealed class LobbyState
    {
        internal static readonly object Lock = new object();
        internal static readonly Dictionary<string, LobbyState> All = new Dictionary<string, LobbyState>();

        internal string Id;
        internal ProductUserId Owner;
        internal uint MaxMembers;
        internal LobbyPermissionLevel PermissionLevel;
        internal bool AllowInvites;
        internal string BucketId = "";
        internal readonly Dictionary<string, Attribute> Attributes = new Dictionary<string, Attribute>();
        internal readonly List<ProductUserId> Members = new List<ProductUserId>();
        internal readonly Dictionary<ProductUserId, Dictionary<string, Attribute>> MemberAttributes = new Dictionary<ProductUserId, Dictionary<string, Attribute>>();

        internal void AddMember(ProductUserId user)
        {
            Members.Add(user);
            MemberAttributes[user] = new Dictionary<string, Attribute>();
        }

        internal void RemoveMember(ProductUserId user)
        {
            Members.Remove(user);
            MemberAttributes.Remove(user);
        }

        internal LobbyDetailsInfo Info()
        {
            return new LobbyDetailsInfo()
            {
                LobbyId = Id,
                LobbyOwnerUserId = Owner,
                MaxMembers = MaxMembers,
                AvailableSlots = MaxMembers > (uint)Members.Count ? MaxMembers - (uint)Members.Count : 0u,
                BucketId = BucketId
            };
        }
    }

    public sealed class LobbyInterface
    {
        /// <summary>Key of a search parameter that filters on the lobby's bucket id.</summary>
        public const string SearchBucketId = "bucket";

        private static readonly List<LobbyInterface> _live = new List<LobbyInterface>();

        private readonly Platform.PlatformInterface _platform;
        private readonly NotifyList<OnJoinLobbyAcceptedCallback> _joinLobbyAccepted = new NotifyList<OnJoinLobbyAcceptedCallback>();
        private readonly NotifyList<OnLobbyInviteAcceptedCallback> _inviteAccepted = new NotifyList<OnLobbyInviteAcceptedCallback>();
        private readonly NotifyList<OnLobbyInviteReceivedCallback> _inviteReceived = new NotifyList<OnLobbyInviteReceivedCallback>();
        private readonly NotifyList<OnLobbyUpdateReceivedCallback> _lobbyUpdate = new NotifyList<OnLobbyUpdateReceivedCallback>();
        private readonly NotifyList<OnLobbyMemberUpdateReceivedCallback> _memberUpdate = new NotifyList<OnLobbyMemberUpdateReceivedCallback>();
        private readonly NotifyList<OnLobbyMemberStatusReceivedCallback> _memberStatus = new NotifyList<OnLobbyMemberStatusReceivedCallback>();

        internal LobbyInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
            lock (_live)
                _live.Add(this);
        }

        internal static void Unregister(LobbyInterface lobbyInterface)
        {
            lock (_live)
                _live.Remove(lobbyInterface);
        }

        /// <summary>
        /// Creates the lobby with the local user as owner and only member. A given LobbyId that is
        /// already in use answers LobbyLobbyAlreadyExists; without one an id is made up.
        /// </summary>
        public void CreateLobby(ref CreateLobbyOptions options, object clientData, OnCreateLobbyCallback completionDelegate)
        {
            var info = new CreateLobbyCallbackInfo() { ClientData = clientData };
            // Only a zero member limit is refused here; the SDK also refuses a limit above its own
            // member cap.
            if (options.LocalUserId == null || !options.LocalUserId.IsValid() || options.MaxLobbyMembers == 0)
                info.ResultCode = Result.InvalidParameters;
            else
            {
                string id = string.IsNullOrEmpty(options.LobbyId) ? Handle.NewId() : (string)options.LobbyId;
                lock (LobbyState.Lock)
                {
                    if (LobbyState.All.ContainsKey(id))
                        info.ResultCode = Result.LobbyLobbyAlreadyExists;
                    else
                    {
                        // PresenceEnabled is not used. In the SDK it ties the lobby to the user's
                        // presence.
                        var lobby = new LobbyState()
                        {
                            Id = id,
                            Owner = options.LocalUserId,
                            MaxMembers = options.MaxLobbyMembers,
                            PermissionLevel = options.PermissionLevel,
                            AllowInvites = options.AllowInvites,
                            BucketId = options.BucketId ?? ""
                        };
                        lobby.AddMember(options.LocalUserId);
                        LobbyState.All.Add(id, lobby);
                        info.ResultCode = Result.Success;
                        info.LobbyId = id;
                    }
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>
        /// Joins the lobby that the details handle names. NotFound once it is gone,
        /// LobbyTooManyPlayers when full, NoPermission when invite-only. Joining a lobby one is in
        /// already succeeds without change.
        /// </summary>
        public void JoinLobby(ref JoinLobbyOptions options, object clientData, OnJoinLobbyCallback completionDelegate)
        {
            var info = new JoinLobbyCallbackInfo() { ClientData = clientData };
            ProductUserId user = options.LocalUserId;
            bool joined = false;
            string lobbyId = null;
            if (options.LobbyDetailsHandle == null || user == null || !user.IsValid())
                info.ResultCode = Result.InvalidParameters;
            else
            {
                lock (LobbyState.Lock)
                {
                    lobbyId = options.LobbyDetailsHandle.LobbyId;
                    if (!LobbyState.All.TryGetValue(lobbyId, out LobbyState lobby))
                        info.ResultCode = Result.NotFound;
                    else if (lobby.Members.Contains(user))
                        info.ResultCode = Result.Success;
                    else if (lobby.Members.Count >= lobby.MaxMembers)
                        info.ResultCode = Result.LobbyTooManyPlayers;
                    else if (lobby.PermissionLevel == LobbyPermissionLevel.Inviteonly)
                        info.ResultCode = Result.NoPermission;
                    else
                    {
                        lobby.AddMember(user);
                        joined = true;
                        info.ResultCode = Result.Success;
                    }
                    if (info.ResultCode == Result.Success)
                        info.LobbyId = lobbyId;
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
            if (joined)
                BroadcastMemberStatus(user, LobbyMemberStatus.Joined);
        }

        /// <summary>
        /// Leaves the lobby. When the owner leaves, the longest-present member is promoted; the
        /// lobby is removed once it has no members.
        /// </summary>
        public void LeaveLobby(ref LeaveLobbyOptions options, object clientData, OnLeaveLobbyCallback completionDelegate)
        {
            var info = new LeaveLobbyCallbackInfo() { ClientData = clientData };
            ProductUserId user = options.LocalUserId;
            ProductUserId promoted = null;
            bool left = false;
            lock (LobbyState.Lock)
            {
                if (options.LobbyId == null || user == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(user))
                    info.ResultCode = Result.NotFound;
                else
                {
                    lobby.RemoveMember(user);
                    left = true;
                    if (lobby.Members.Count == 0)
                        LobbyState.All.Remove(lobby.Id);
                    else if (lobby.Owner == user)
                    {
                        // Ownership always passes to the member at index 0, who is the earliest
                        // joiner still present. The SDK can instead be told at creation to disable
                        // host migration, and that choice does not exist in these options.
                        lobby.Owner = lobby.Members[0];
                        promoted = lobby.Owner;
                    }
                    info.ResultCode = Result.Success;
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
            if (left)
                BroadcastMemberStatus(user, LobbyMemberStatus.Left);
            if (promoted != null)
                BroadcastMemberStatus(promoted, LobbyMemberStatus.Promoted);
        }

        /// <summary>Owner only (LobbyNotOwner otherwise); NotFound if the target is not a member.</summary>
        public void KickMember(ref KickMemberOptions options, object clientData, OnKickMemberCallback completionDelegate)
        {
            var info = new KickMemberCallbackInfo() { ClientData = clientData };
            ProductUserId target = options.TargetUserId;
            bool kicked = false;
            lock (LobbyState.Lock)
            {
                if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby))
                    info.ResultCode = Result.NotFound;
                else if (lobby.Owner != options.LocalUserId)
                    info.ResultCode = Result.LobbyNotOwner;
                else if (target == null || target == options.LocalUserId || !lobby.Members.Contains(target))
                    info.ResultCode = Result.NotFound;
                else
                {
                    lobby.RemoveMember(target);
                    kicked = true;
                    info.ResultCode = Result.Success;
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
            if (kicked)
                BroadcastMemberStatus(target, LobbyMemberStatus.Kicked);
        }

        /// <summary>
        /// A handle that stages changes to the lobby for UpdateLobby. NotFound unless the local user
        /// is a member of it.
        /// </summary>
        public Result UpdateLobbyModification(ref UpdateLobbyModificationOptions options, out LobbyModification outLobbyModificationHandle)
        {
            outLobbyModificationHandle = null;
            if (string.IsNullOrEmpty(options.LobbyId) || options.LocalUserId == null)
                return Result.InvalidParameters;
            lock (LobbyState.Lock)
            {
                if (!LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.LocalUserId))
                    return Result.NotFound;
            }
            outLobbyModificationHandle = new LobbyModification(options.LobbyId, options.LocalUserId);
            return Result.Success;
        }

        /// <summary>
        /// Applies the staged changes at once. Lobby-level changes need the owner (LobbyNotOwner);
        /// member attributes are the local user's own. A member limit under the member count answers
        /// InvalidParameters. Members are notified of lobby and member changes.
        /// </summary>
        public void UpdateLobby(ref UpdateLobbyOptions options, object clientData, OnUpdateLobbyCallback completionDelegate)
        {
            var info = new UpdateLobbyCallbackInfo() { ClientData = clientData };
            LobbyModification mod = options.LobbyModificationHandle;
            string lobbyId = null;
            bool lobbyChanged = false, memberChanged = false;
            if (mod == null)
                info.ResultCode = Result.InvalidParameters;
            else
            {
                lock (LobbyState.Lock)
                {
                    if (!LobbyState.All.TryGetValue(mod.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(mod.LocalUserId))
                        info.ResultCode = Result.NotFound;
                    else if (mod.ChangesLobby && lobby.Owner != mod.LocalUserId)
                        info.ResultCode = Result.LobbyNotOwner;
                    else if (mod.MaxMembers != null && mod.MaxMembers.Value < (uint)lobby.Members.Count)
                        info.ResultCode = Result.InvalidParameters;
                    else
                    {
                        lobbyId = lobby.Id;
                        if (mod.PermissionLevel != null) lobby.PermissionLevel = mod.PermissionLevel.Value;
                        if (mod.InvitesAllowed != null) lobby.AllowInvites = mod.InvitesAllowed.Value;
                        if (mod.MaxMembers != null) lobby.MaxMembers = mod.MaxMembers.Value;
                        if (mod.BucketId != null) lobby.BucketId = mod.BucketId;
                        foreach (var pair in mod.Attributes)
                            lobby.Attributes[pair.Key] = pair.Value;
                        foreach (var pair in mod.MemberAttributes)
                            lobby.MemberAttributes[mod.LocalUserId][pair.Key] = pair.Value;
                        lobbyChanged = mod.ChangesLobby;
                        memberChanged = mod.MemberAttributes.Count > 0;
                        info.ResultCode = Result.Success;
                    }
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
            if (lobbyChanged)
                BroadcastLobbyUpdate(lobbyId);
            if (memberChanged)
                BroadcastMemberUpdate(mod.LocalUserId);
        }

        public Result CreateLobbySearch(ref CreateLobbySearchOptions options, out LobbySearch outLobbySearchHandle)
        {
            outLobbySearchHandle = null;
            if (options.MaxResults == 0)
                return Result.InvalidParameters;
            outLobbySearchHandle = new LobbySearch(_platform, options.MaxResults);
            return Result.Success;
        }

        /// <summary>Details of a lobby the local user is a member of; NotFound otherwise.</summary>
        public Result CopyLobbyDetailsHandle(ref CopyLobbyDetailsHandleOptions options, out LobbyDetails outLobbyDetailsHandle)
        {
            outLobbyDetailsHandle = null;
            if (options.LobbyId == null || options.LocalUserId == null)
                return Result.InvalidParameters;
            lock (LobbyState.Lock)
            {
                if (!LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.LocalUserId))
                    return Result.NotFound;
                outLobbyDetailsHandle = new LobbyDetails(lobby);
            }
            return Result.Success;
        }

        /// <summary>No invite ever reaches this process, so no invite id is known.</summary>
        public Result CopyLobbyDetailsHandleByInviteId(ref CopyLobbyDetailsHandleByInviteIdOptions options, out LobbyDetails outLobbyDetailsHandle)
        {
            outLobbyDetailsHandle = null;
            return string.IsNullOrEmpty(options.InviteId) ? Result.InvalidParameters : Result.NotFound;
        }

        /// <summary>There is no overlay to raise join events, so no event id is known.</summary>
        public Result CopyLobbyDetailsHandleByUiEventId(ref CopyLobbyDetailsHandleByUiEventIdOptions options, out LobbyDetails outLobbyDetailsHandle)
        {
            outLobbyDetailsHandle = null;
            return Result.NotFound;
        }

        // Join requests and invites come from other users through the services, which this
        // process has none of: these handlers are kept but never called.
        public ulong AddNotifyJoinLobbyAccepted(ref AddNotifyJoinLobbyAcceptedOptions options, object clientData, OnJoinLobbyAcceptedCallback notificationFn)
            => _joinLobbyAccepted.Add(notificationFn, clientData);

        public ulong AddNotifyLobbyInviteAccepted(ref AddNotifyLobbyInviteAcceptedOptions options, object clientData, OnLobbyInviteAcceptedCallback notificationFn)
            => _inviteAccepted.Add(notificationFn, clientData);

        public ulong AddNotifyLobbyInviteReceived(ref AddNotifyLobbyInviteReceivedOptions options, object clientData, OnLobbyInviteReceivedCallback notificationFn)
            => _inviteReceived.Add(notificationFn, clientData);

        public ulong AddNotifyLobbyUpdateReceived(ref AddNotifyLobbyUpdateReceivedOptions options, object clientData, OnLobbyUpdateReceivedCallback notificationFn)
            => _lobbyUpdate.Add(notificationFn, clientData);

        public ulong AddNotifyLobbyMemberUpdateReceived(ref AddNotifyLobbyMemberUpdateReceivedOptions options, object clientData, OnLobbyMemberUpdateReceivedCallback notificationFn)
            => _memberUpdate.Add(notificationFn, clientData);

        public ulong AddNotifyLobbyMemberStatusReceived(ref AddNotifyLobbyMemberStatusReceivedOptions options, object clientData, OnLobbyMemberStatusReceivedCallback notificationFn)
            => _memberStatus.Add(notificationFn, clientData);

        /// <summary>
        /// Only these three removers exist here. The SDK also has removers for the join-accepted,
        /// invite-accepted and invite-received notifications, so those handlers stay registered for
        /// the life of the interface.
        /// </summary>
        public void RemoveNotifyLobbyUpdateReceived(ulong inId) => _lobbyUpdate.Remove(inId);
        public void RemoveNotifyLobbyMemberUpdateReceived(ulong inId) => _memberUpdate.Remove(inId);
        public void RemoveNotifyLobbyMemberStatusReceived(ulong inId) => _memberStatus.Remove(inId);

        private static List<LobbyInterface> Live()
        {
            lock (_live)
                return new List<LobbyInterface>(_live);
        }

        private static void BroadcastLobbyUpdate(string lobbyId)
        {
            // Each live interface in the process is notified, whatever lobby its user is in,
            // including the interface that made the change. The SDK notifies only about lobbies
            // the local user is a member of.
            foreach (LobbyInterface li in Live())
                foreach (var handler in li._lobbyUpdate.Snapshot())
                {
                    var data = new LobbyUpdateReceivedCallbackInfo() { ClientData = handler.ClientData, LobbyId = lobbyId };
                    li._platform.Post(() => { if (li._lobbyUpdate.Contains(handler.Id)) handler.Handler(ref data); });
                }
        }

        private static void BroadcastMemberUpdate(ProductUserId member)
        {
            foreach (LobbyInterface li in Live())
                foreach (var handler in li._memberUpdate.Snapshot())
                {
                    var data = new LobbyMemberUpdateReceivedCallbackInfo() { ClientData = handler.ClientData, TargetUserId = member };
                    li._platform.Post(() => { if (li._memberUpdate.Contains(handler.Id)) handler.Handler(ref data); });
                }
        }

        private static void BroadcastMemberStatus(ProductUserId member, LobbyMemberStatus status)
        {
            foreach (LobbyInterface li in Live())
                foreach (var handler in li._memberStatus.Snapshot())
                {
                    var data = new LobbyMemberStatusReceivedCallbackInfo() { ClientData = handler.ClientData, TargetUserId = member, CurrentStatus = status };
                    li._platform.Post(() => { if (li._memberStatus.Contains(handler.Id)) handler.Handler(ref data); });
                }
        }
    }

    /// <summary>Changes to one lobby, staged until LobbyInterface.UpdateLobby applies them.</summary>
    public sealed class LobbyModification
    {
        internal readonly string LobbyId;
        internal readonly ProductUserId LocalUserId;
        internal LobbyPermissionLevel? PermissionLevel;
        internal bool? InvitesAllowed;
        internal uint? MaxMembers;
        internal string BucketId;
        internal readonly Dictionary<string, Attribute> Attributes = new Dictionary<string, Attribute>();
        internal readonly Dictionary<string, Attribute> MemberAttributes = new Dictionary<string, Attribute>();

        internal LobbyModification(string lobbyId, ProductUserId localUserId)
        {
            LobbyId = lobbyId;
            LocalUserId = localUserId;
        }

        internal bool ChangesLobby => PermissionLevel != null || InvitesAllowed != null || MaxMembers != null || BucketId != null || Attributes.Count > 0;

        public Result AddAttribute(ref LobbyModificationAddAttributeOptions options)
        {
            if (options.Attribute == null || string.IsNullOrEmpty(options.Attribute.Value.Key))
                return Result.InvalidParameters;
            Attributes[options.Attribute.Value.Key] = new Attribute() { Data = options.Attribute, Visibility = options.Visibility };
            return Result.Success;
        }

        public Result AddMemberAttribute(ref LobbyModificationAddMemberAttributeOptions options)
        {
            if (options.Attribute == null || string.IsNullOrEmpty(options.Attribute.Value.Key))
                return Result.InvalidParameters;
            MemberAttributes[options.Attribute.Value.Key] = new Attribute() { Data = options.Attribute, Visibility = options.Visibility };
            return Result.Success;
        }

        public Result SetInvitesAllowed(ref LobbyModificationSetInvitesAllowedOptions options)
        {
            InvitesAllowed = options.InvitesAllowed;
            return Result.Success;
        }

        public Result SetPermissionLevel(ref LobbyModificationSetPermissionLevelOptions options)
        {
            PermissionLevel = options.PermissionLevel;
            return Result.Success;
        }

        public Result SetMaxMembers(ref LobbyModificationSetMaxMembersOptions options)
        {
            if (options.MaxMembers == 0)
                return Result.InvalidParameters;
            MaxMembers = options.MaxMembers;
            return Result.Success;
        }

        public Result SetBucketId(ref LobbyModificationSetBucketIdOptions options)
        {
            if (options.BucketId == null)
                return Result.InvalidParameters;
            BucketId = options.BucketId;
            return Result.Success;
        }
    }

    /// <summary>
    /// Reads one lobby. The handle follows the lobby held in this process, and keeps its last
    /// state once the lobby is gone.
    /// </summary>
    public sealed class LobbyDetails
    {
        /// <summary>
        /// Shared with the live lobby state, so reads show later joins, leaves and updates. The
        /// SDK's details handle is a copy taken when it is made and must be copied again to see
        /// changes. It is also freed with Release, which this class lacks.
        /// </summary>
        private readonly LobbyState _lobby;

        public LobbyDetails()
        {
            _lobby = new LobbyState() { Id = "" };
        }

        internal LobbyDetails(LobbyState lobby)
        {
            _lobby = lobby;
        }

        internal string LobbyId => _lobby.Id;

        public Result CopyInfo(ref LobbyDetailsCopyInfoOptions options, out LobbyDetailsInfo? outLobbyDetailsInfo)
        {
            lock (LobbyState.Lock)
            {
                if (string.IsNullOrEmpty(_lobby.Id))
                {
                    outLobbyDetailsInfo = null;
                    return Result.NotFound;
                }
                outLobbyDetailsInfo = _lobby.Info();
            }
            return Result.Success;
        }

        public Result CopyAttributeByKey(ref LobbyDetailsCopyAttributeByKeyOptions options, out Attribute? outAttribute)
        {
            outAttribute = null;
            if (options.AttrKey == null)
                return Result.InvalidParameters;
            lock (LobbyState.Lock)
            {
                if (!_lobby.Attributes.TryGetValue(options.AttrKey, out Attribute attribute))
                    return Result.NotFound;
                outAttribute = attribute;
            }
            return Result.Success;
        }

        public ProductUserId GetLobbyOwner(ref LobbyDetailsGetLobbyOwnerOptions options)
        {
            lock (LobbyState.Lock)
                return _lobby.Owner;
        }

        public uint GetMemberCount(ref LobbyDetailsGetMemberCountOptions options)
        {
            lock (LobbyState.Lock)
                return (uint)_lobby.Members.Count;
        }

        /// <summary>Members in the order they joined; null past the end.</summary>
        public ProductUserId GetMemberByIndex(ref LobbyDetailsGetMemberByIndexOptions options)
        {
            lock (LobbyState.Lock)
                return options.MemberIndex < (uint)_lobby.Members.Count ? _lobby.Members[(int)options.MemberIndex] : null;
        }

        public Result CopyMemberAttributeByKey(ref LobbyDetailsCopyMemberAttributeByKeyOptions options, out Attribute? outAttribute)
        {
            outAttribute = null;
            if (options.TargetUserId == null || options.AttrKey == null)
                return Result.InvalidParameters;
            lock (LobbyState.Lock)
            {
                if (!_lobby.MemberAttributes.TryGetValue(options.TargetUserId, out var attributes) || !attributes.TryGetValue(options.AttrKey, out Attribute attribute))
                    return Result.NotFound;
                outAttribute = attribute;
            }
            return Result.Success;
        }
    }

    /// <summary>
    /// A search over the lobbies held in this process: either for one lobby id, or for the
    /// public-advertised lobbies whose attributes (or bucket id, under
    /// LobbyInterface.SearchBucketId) match every parameter.
    /// </summary>
    public sealed class LobbySearch
    {
        /// <summary>
        /// Unlike the SDK's search handle, which is freed with Release, this one has no Release.
        /// </summary>
        private readonly Platform.PlatformInterface _platform;
        private readonly uint _maxResults;
        private string _lobbyId = null;
        private readonly List<(AttributeData Parameter, ComparisonOp Op)> _parameters = new List<(AttributeData, ComparisonOp)>();
        private List<LobbyState> _results = new List<LobbyState>();

        internal LobbySearch(Platform.PlatformInterface platform, uint maxResults)
        {
            _platform = platform;
            _maxResults = maxResults;
        }

        public Result SetLobbyId(ref LobbySearchSetLobbyIdOptions options)
        {
            if (string.IsNullOrEmpty(options.LobbyId))
                return Result.InvalidParameters;
            _lobbyId = options.LobbyId;
            return Result.Success;
        }

        public Result SetParameter(ref LobbySearchSetParameterOptions options)
        {
            if (options.Parameter == null || string.IsNullOrEmpty(options.Parameter.Value.Key))
                return Result.InvalidParameters;
            _parameters.Add((options.Parameter.Value, options.ComparisonOp));
            return Result.Success;
        }

        /// <summary>
        /// The results are taken when the callback is delivered. A search for a lobby id that
        /// doesn't exist answers NotFound; a parameter search finding nothing succeeds with no
        /// results.
        /// </summary>
        public void Find(ref LobbySearchFindOptions options, object clientData, LobbySearchOnFindCallback completionDelegate)
        {
            bool valid = options.LocalUserId != null && options.LocalUserId.IsValid();
            _platform.Post(() =>
            {
                var info = new LobbySearchFindCallbackInfo() { ClientData = clientData };
                if (!valid)
                    info.ResultCode = Result.InvalidParameters;
                else
                {
                    _results = Search();
                    info.ResultCode = _lobbyId != null && _results.Count == 0 ? Result.NotFound : Result.Success;
                }
                completionDelegate?.Invoke(ref info);
            });
        }

        public uint GetSearchResultCount(ref LobbySearchGetSearchResultCountOptions options)
        {
            return (uint)_results.Count;
        }

        public Result CopySearchResultByIndex(ref LobbySearchCopySearchResultByIndexOptions options, out LobbyDetails outLobbyDetailsHandle)
        {
            outLobbyDetailsHandle = null;
            if (options.LobbyIndex >= (uint)_results.Count)
                return Result.NotFound;
            outLobbyDetailsHandle = new LobbyDetails(_results[(int)options.LobbyIndex]);
            return Result.Success;
        }

        private List<LobbyState> Search()
        {
            var found = new List<LobbyState>();
            lock (LobbyState.Lock)
            {
                if (_lobbyId != null)
                {
                    if (LobbyState.All.TryGetValue(_lobbyId, out LobbyState lobby))
                        found.Add(lobby);
                    return found;
                }

                foreach (LobbyState lobby in LobbyState.All.Values)
                {
                    if (found.Count >= _maxResults)
                        break;
                    if (lobby.PermissionLevel != LobbyPermissionLevel.Publicadvertised)
                        continue;
                    bool match = true;
                    foreach (var (parameter, op) in _parameters)
                    {
                        AttributeDataValue value;
                        if ((string)parameter.Key == LobbyInterface.SearchBucketId)
                            value = lobby.BucketId;
                        else if (lobby.Attributes.TryGetValue(parameter.Key, out Attribute attribute) && attribute.Data != null)
                            value = attribute.Data.Value.Value;
                        else
                        {
                            match = false;
                            break;
                        }
                        if (!Matches(value, parameter.Value, op))
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                        found.Add(lobby);
                }
            }
            return found;
        }

        /// <summary>
        /// Numbers compare by value, booleans and strings by equality; Contains tests a substring,
        /// the *of operators test membership of a ';'-separated list in the parameter, and Distance
        /// accepts every value.
        /// </summary>
        private static bool Matches(AttributeDataValue lobbyValue, AttributeDataValue parameter, ComparisonOp op)
        {
            // Here Distance filters nothing and leaves the order unchanged. In the SDK a Distance
            // parameter sorts the results by closeness to the given number.
            if (op == ComparisonOp.Distance)
                return true;
            if (lobbyValue.ValueType != parameter.ValueType)
                return op == ComparisonOp.Notequal || op == ComparisonOp.Notanyof || op == ComparisonOp.Notoneof;

            int order;
            switch (lobbyValue.ValueType)
            {
                case AttributeType.Int64: order = lobbyValue.AsInt64.Value.CompareTo(parameter.AsInt64.Value); break;
                case AttributeType.Double: order = lobbyValue.AsDouble.Value.CompareTo(parameter.AsDouble.Value); break;
                case AttributeType.Boolean: order = lobbyValue.AsBool.Value == parameter.AsBool.Value ? 0 : 1; break;
                default: order = string.CompareOrdinal(lobbyValue.AsUtf8, parameter.AsUtf8); break;
            }

            switch (op)
            {
                case ComparisonOp.Equal: return order == 0;
                case ComparisonOp.Notequal: return order != 0;
                case ComparisonOp.Greaterthan: return order > 0;
                case ComparisonOp.Greaterthanorequal: return order >= 0;
                case ComparisonOp.Lessthan: return order < 0;
                case ComparisonOp.Lessthanorequal: return order <= 0;
                case ComparisonOp.Contains:
                    return lobbyValue.ValueType == AttributeType.String && ((string)lobbyValue.AsUtf8).Contains((string)parameter.AsUtf8);
                case ComparisonOp.Anyof:
                case ComparisonOp.Oneof:
                case ComparisonOp.Notanyof:
                case ComparisonOp.Notoneof:
                    bool inList = order == 0;
                    if (lobbyValue.ValueType == AttributeType.String)
                        inList = Array.IndexOf(((string)parameter.AsUtf8).Split(';'), (string)lobbyValue.AsUtf8) >= 0;
                    return (op == ComparisonOp.Anyof || op == ComparisonOp.Oneof) ? inList : !inList;
                default:
                    return false;
            }
        }
    }
}
