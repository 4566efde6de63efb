// Stand-in for the Epic Online Services C# SDK's platform (namespace Epic.OnlineServices.Platform):
// PlatformInterface with Initialize/Create/Tick/Release/Shutdown and the getters of the service
// interfaces. As with the SDK, no callback runs inside the call that starts an operation: each is
// queued and delivered by a later PlatformInterface.Tick.
using System;
using System.Collections.Generic;
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Friends;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.P2P;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.UserInfo;

namespace Epic.OnlineServices.Platform
{
    public struct InitializeOptions
    {
        public Utf8String ProductName { get; set; }
        public Utf8String ProductVersion { get; set; }
    }

    public struct ClientCredentials
    {
        public Utf8String ClientId { get; set; }
        public Utf8String ClientSecret { get; set; }
    }

    public struct Options
    {
        public Utf8String ProductId { get; set; }
        public Utf8String SandboxId { get; set; }
        public Utf8String DeploymentId { get; set; }
        public ClientCredentials ClientCredentials { get; set; }
    }

    public sealed class PlatformInterface
    {
        private static bool _initialized = false;
        private static bool _shutDown = false;

        private readonly object _queueLock = new object();
        private List<Action> _queue = new List<Action>();
        private bool _released = false;

        private readonly AchievementsInterface _achievements;
        private readonly AuthInterface _auth;
        private readonly ConnectInterface _connect;
        private readonly EcomInterface _ecom;
        private readonly FriendsInterface _friends;
        private readonly LobbyInterface _lobby;
        private readonly P2PInterface _p2p;
        private readonly PresenceInterface _presence;
        private readonly UserInfoInterface _userInfo;

        private PlatformInterface()
        {
            _achievements = new AchievementsInterface(this);
            _auth = new AuthInterface(this);
            _connect = new ConnectInterface(this);
            _ecom = new EcomInterface(this);
            _friends = new FriendsInterface(this);
            _lobby = new LobbyInterface(this);
            _p2p = new P2PInterface(this);
            _presence = new PresenceInterface(this);
            _userInfo = new UserInfoInterface(this);
        }

        /// <summary>
        /// Succeeds once per process. Any later call, also after Shutdown, answers
        /// AlreadyConfigured.
        /// </summary>
        public static Result Initialize(ref InitializeOptions options)
        {
            if (_initialized || _shutDown)
                return Result.AlreadyConfigured;
            _initialized = true;
            LoggingInterface.Write(LogLevel.Info, "LogEOS", $"Initialized {options.ProductName} {options.ProductVersion}");
            return Result.Success;
        }

        /// <summary>Null unless Initialize has succeeded and Shutdown has not run.</summary>
        public static PlatformInterface Create(ref Options options)
        {
            // Options are not checked here, and only ProductId is read, for the log line; the
            // SDK's Create gives null when required options such as the product, sandbox or
            // deployment id are missing.
            if (!_initialized)
                return null;
            LoggingInterface.Write(LogLevel.Info, "LogEOS", $"Platform created for product {options.ProductId}");
            return new PlatformInterface();
        }

        public static Result Shutdown()
        {
            if (!_initialized)
                return Result.NotConfigured;
            _initialized = false;
            _shutDown = true;
            return Result.Success;
        }

        /// <summary>
        /// Runs the callbacks queued before this call. Those queued by them run on the next Tick.
        /// </summary>
        public void Tick()
        {
            List<Action> due;
            lock (_queueLock)
            {
                if (_released || _queue.Count == 0)
                    return;
                due = _queue;
                _queue = new List<Action>();
            }
            foreach (Action callback in due)
                callback();
        }

        /// <summary>Drops the queued callbacks; Tick does nothing afterwards.</summary>
        public void Release()
        {
            lock (_queueLock)
            {
                _released = true;
                _queue.Clear();
            }
            LobbyInterface.Unregister(_lobby);
        }

        internal void Post(Action callback)
        {
            lock (_queueLock)
            {
                if (!_released)
                    _queue.Add(callback);
            }
        }

        public AchievementsInterface GetAchievementsInterface() => _achievements;
        public AuthInterface GetAuthInterface() => _auth;
        public ConnectInterface GetConnectInterface() => _connect;
        public EcomInterface GetEcomInterface() => _ecom;
        public FriendsInterface GetFriendsInterface() => _friends;
        public LobbyInterface GetLobbyInterface() => _lobby;
        public P2PInterface GetP2PInterface() => _p2p;
        public PresenceInterface GetPresenceInterface() => _presence;
        public UserInfoInterface GetUserInfoInterface() => _userInfo;
    }
}
