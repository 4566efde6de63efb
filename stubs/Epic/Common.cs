// Stand-in for the Epic Online Services C# SDK's common types (namespace Epic.OnlineServices):
// Result, Utf8String, the ProductUserId / EpicAccountId handles, ContinuanceToken and the shared
// enums. The real SDK talks to Epic's servers; this stand-in keeps everything in this process
// (see PlatformInterface for how callbacks are delivered).
using System;
using System.Collections.Generic;

namespace Epic.OnlineServices
{
    /// <summary>Result codes returned by calls and carried by callback infos.</summary>
    public enum Result
    {
        Success = 0,
        NoConnection,
        InvalidParameters,
        InvalidUser,
        InvalidAuth,
        NotFound,
        AlreadyPending,
        AlreadyConfigured,
        NotConfigured,
        Canceled,
        NoPermission,
        DuplicateNotAllowed,
        LobbyNotOwner,
        LobbyTooManyPlayers,
        LobbyLobbyAlreadyExists,
    }

    /// <summary>
    /// A text value as the SDK passes it. Converts to and from string implicitly; two values
    /// compare equal when their text is equal (ordinal).
    /// </summary>
    public sealed class Utf8String : IEquatable<Utf8String>
    {
        private readonly string _value;

        internal Utf8String(string value)
        {
            _value = value ?? "";
        }

        public int Length => _value.Length;

        public static implicit operator Utf8String(string value) => value == null ? null : new Utf8String(value);
        public static implicit operator string(Utf8String value) => value?._value;

        public static bool operator ==(Utf8String left, Utf8String right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;
            return string.Equals(left._value, right._value, StringComparison.Ordinal);
        }

        public static bool operator !=(Utf8String left, Utf8String right) => !(left == right);

        public bool Equals(Utf8String other) => this == other;
        public override bool Equals(object obj) => obj is Utf8String u && this == u;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value;
    }

    /// <summary>
    /// Base of the id handles. Two handles are equal when they carry the same id text, so a handle
    /// can be compared with ==, used as a dictionary key, and compared across handle kinds (never
    /// equal then).
    /// </summary>
    public abstract class Handle : IEquatable<Handle>
    {
        internal readonly string Id;

        internal Handle(string id)
        {
            Id = id ?? "";
        }

        internal static string NewId() => Guid.NewGuid().ToString("N");

        public static bool operator ==(Handle left, Handle right)
        {
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;
            return left.GetType() == right.GetType() && left.Id == right.Id;
        }

        public static bool operator !=(Handle left, Handle right) => !(left == right);

        public bool Equals(Handle other) => this == other;
        public override bool Equals(object obj) => obj is Handle h && this == h;
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => Id;
    }

    /// <summary>Id of a user of the game's services (given by a Connect login).</summary>
    public sealed class ProductUserId : Handle
    {
        internal ProductUserId(string id) : base(id) { }

        public bool IsValid() => Id.Length > 0;

        public Result ToString(out Utf8String outBuffer)
        {
            outBuffer = Id;
            return IsValid() ? Result.Success : Result.InvalidUser;
        }
    }

    /// <summary>Id of an Epic account (given by an Auth login or account link).</summary>
    public sealed class EpicAccountId : Handle
    {
        internal EpicAccountId(string id) : base(id) { }

        public static EpicAccountId FromString(Utf8String accountIdString)
        {
            return new EpicAccountId(accountIdString);
        }

        public Result ToString(out Utf8String outBuffer)
        {
            outBuffer = Id;
            return Id.Length > 0 ? Result.Success : Result.InvalidUser;
        }
    }

    /// <summary>Handed out by a login that needs a further step (user creation or account link).</summary>
    public sealed class ContinuanceToken
    {
        internal ContinuanceToken() { }
    }

    public enum LoginStatus
    {
        NotLoggedIn,
        LoggedIn
    }

    public enum ExternalCredentialType
    {
        DeviceidAccessToken
    }

    public enum ExternalAccountType
    {
        Epic,
        Steam
    }

    /// <summary>Comparison of a lobby search parameter with a lobby's attribute.</summary>
    public enum ComparisonOp
    {
        Equal,
        Notequal,
        Greaterthan,
        Greaterthanorequal,
        Lessthan,
        Lessthanorequal,
        Distance,
        Anyof,
        Notanyof,
        Oneof,
        Notoneof,
        Contains
    }

    /// <summary>
    /// The accounts known to this process: the device id, the Epic accounts logged in through Auth
    /// with their access tokens, and the product users created by Connect logins with their links.
    /// </summary>
    internal static class Accounts
    {
        internal static readonly object Lock = new object();

        internal static ProductUserId DeviceUser;
        internal static readonly Dictionary<EpicAccountId, string> EpicNames = new Dictionary<EpicAccountId, string>();
        internal static readonly HashSet<EpicAccountId> EpicLoggedIn = new HashSet<EpicAccountId>();
        internal static readonly Dictionary<string, EpicAccountId> AccessTokens = new Dictionary<string, EpicAccountId>();
        internal static readonly Dictionary<ProductUserId, EpicAccountId> ProductToEpic = new Dictionary<ProductUserId, EpicAccountId>();
        internal static readonly Dictionary<ProductUserId, string> ProductNames = new Dictionary<ProductUserId, string>();
        internal static readonly HashSet<ProductUserId> ProductLoggedIn = new HashSet<ProductUserId>();

        internal static ProductUserId ProductUserFor(EpicAccountId account)
        {
            foreach (var pair in ProductToEpic)
                if (pair.Value == account)
                    return pair.Key;
            return null;
        }
    }

    /// <summary>
    /// Registered notification handlers of one kind. Ids start at 1, so 0 always means "not
    /// registered".
    /// </summary>
    internal sealed class NotifyList<TDelegate> where TDelegate : Delegate
    {
        private static ulong _nextId = 0;
        private readonly Dictionary<ulong, (TDelegate Handler, object ClientData)> _handlers = new Dictionary<ulong, (TDelegate, object)>();

        internal ulong Add(TDelegate handler, object clientData)
        {
            if (handler == null)
                return 0;
            lock (_handlers)
            {
                ulong id = System.Threading.Interlocked.Increment(ref _nextId);
                _handlers.Add(id, (handler, clientData));
                return id;
            }
        }

        internal void Remove(ulong id)
        {
            lock (_handlers)
                _handlers.Remove(id);
        }

        internal bool Contains(ulong id)
        {
            lock (_handlers)
                return _handlers.ContainsKey(id);
        }

        /// <summary>The handlers registered now; each is only called if still registered then.</summary>
        internal List<(ulong Id, TDelegate Handler, object ClientData)> Snapshot()
        {
            var list = new List<(ulong, TDelegate, object)>();
            lock (_handlers)
                foreach (var pair in _handlers)
                    list.Add((pair.Key, pair.Value.Handler, pair.Value.ClientData));
            return list;
        }
    }
}
