/*
 * Wraps the EOS SDK in static state: Init creates the platform interface, Tick must then be called
 * every frame so SDK work and its callbacks run, and Uninit releases it. Login and Reauth start an
 * asynchronous chain that gets a device ID, logs into Connect, creates a Connect user when the
 * service reports an unknown user, and records the outcome in shared flags. The IsLoggedIn,
 * IsLoggingIn and FailedLastLogging properties read those flags. Success is reported to
 * NetworkManagerBase, which also drives re-login after auth expiry. Extension helpers turn SDK IDs
 * into strings and read presence records and lobby attributes.
 */
using System;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Lobby;
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.P2P;
using Epic.OnlineServices.Reports;
using Epic.OnlineServices.UserInfo;
using CalteRia.System.Networking;
using CalteRia.System.Achievements;
using CalteRia.Data;
using CalteRia.Context;
using Epic.OnlineServices.Achievements;
using System.Reflection;
using Platform = Epic.OnlineServices.Platform;

namespace CalteRia
{
    public static class EpicHelper {
        static bool _markedForReinit = false;
        /// <summary>
        /// Set only after PlatformInterface.Initialize succeeds, so Init can be called again after
        /// a failed start, and Uninit knows whether there is anything to shut down.
        /// </summary>
        static bool _initialized = false;

        public static Platform.PlatformInterface Interface { get; private set; } = null;
        public static LogLevel LogLevel { get; set; } = LogLevel.VeryVerbose;


        /// <summary>
        /// Epic account ID, filled by the Auth login or link callbacks; when null, a Connect login
        /// still completes but skips the user info, achievements and friends steps in
        /// OnLoginCallback.
        /// </summary>
        static EpicAccountId _epicUserId = null;
        /// <summary>
        /// Connect product user ID from a successful Connect login; cleared by both logout paths.
        /// </summary>
        static ProductUserId _localUserId = null;

        /// <summary>
        /// True between an Auth logout request and its callback; LogOut returns early while it is
        /// set, and IsLoggedIn reads false.
        /// </summary>
        static bool _loggingOut = false;
        static bool _loggedIn = false;
        /// <summary>
        /// Set when an attempt starts and cleared only by the callback or branch that ends it, so
        /// Login and Reauth refuse to start a second chain while one is in flight.
        /// </summary>
        static bool _loggingIn = false;
        /// <summary>
        /// Raw Result of the last finished attempt, stored as int; the starting -1 is not
        /// Result.Success, so FailedLastLogging is true before any login has run.
        /// </summary>
        static int _lastLoginResult = -1;
        static bool _cancelledByUser = false; // Set if a user cancels login via UX so we stop re-attempting login

        /// <summary>
        /// Seconds until the next Interface.Tick; Tick counts it down and resets it to 0.1, so the
        /// SDK is pumped about ten times a second at most, and at most once per frame.
        /// </summary>
        static float _epicUpdateTimer = 0;
        /// <summary>
        /// When positive, Tick counts it down and, once it reaches zero, retries login with the
        /// last recorded credential type.
        /// </summary>
        static float _retryLoginDelay = 0;

        public static bool StartedLinkAccount { get; set; } = false;
        public static bool SettingsEpicLinked { get; set; } = false;
        public static string EOSAuthToken { get; set; } = "";
        public static bool LoginCancelledByUser { get; set; } = false;

        /// <summary>
        /// Credential type of the most recent InternalLogin call; OnAuthLoginCallback reads it to
        /// choose a fallback, and Tick's retry reuses it.
        /// </summary>
        private static LoginCredentialType _lastLoginCredType = LoginCredentialType.AccountPortal;

        /// <summary>
        /// Continuance token kept from an Auth login that found no registered user; a non-null
        /// value makes CanLinkAccount true and lets DoLinkAccount start linking.
        /// </summary>
        private static ContinuanceToken _linkAccountContinuance = null;

        public static void Init()
        {
            // Skipped in editor mode and after a successful start; a failed Initialize leaves
            // _initialized false, so a later call tries again.
            if (!_initialized && !ContextManager.Singleton.EditorMode)
            {
                var initializeOptions = new Platform.InitializeOptions()
                {
                    ProductName = "SOLRALIO",
                    ProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                };

                var initializeResult = Platform.PlatformInterface.Initialize(ref initializeOptions);

                // IF the result is not successful, it means EOS is already open.
                // Maybe another game has already initialized it, whatever
                if (initializeResult != Result.Success)
                {
                    return;
                }


                _initialized = true;

                // The log level and callback are set between Initialize and Create, so messages
                // emitted while creating the platform also reach EpicLogMessage.
                LoggingInterface.SetLogLevel(LogCategory.AllCategories, LogLevel);
                var addNotifyLoggingResult = LoggingInterface.SetCallback(EpicLogMessage);

                var options = new Platform.Options()
                {
                    // In production, we recommend using secure storage to pass path references for these credentials rather than embedding them directly.
                    ProductId = EngineSettings.Singleton.EpicProductID,
                    SandboxId = EngineSettings.Singleton.EpicSandboxID,
                    DeploymentId = EngineSettings.Singleton.EpicDevIDRetail,
                    ClientCredentials = new Platform.ClientCredentials()
                    {
                        ClientId = EngineSettings.Singleton.EpicClientID,
                        ClientSecret = EngineSettings.Singleton.EpicClientSecret
                    },
                };

                Interface = Platform.PlatformInterface.Create(ref options);

                var p2pInterface = Interface.GetP2PInterface();
                // ForceRelays sends P2P traffic through relay servers instead of direct
                // connections between peers.
                SetRelayControlOptions setRelayOptions = new SetRelayControlOptions() { RelayControl = RelayControl.ForceRelays };
                p2pInterface.SetRelayControl(ref setRelayOptions);

                var connect = Interface.GetConnectInterface();
                var authExpirationOptions = new AddNotifyAuthExpirationOptions();
                // On expiry, OnAuthExpired drops the logged-in flag and hands re-login to
                // NetworkManagerBase; the login status handler registered next is empty.
                connect.AddNotifyAuthExpiration(ref authExpirationOptions, null, OnAuthExpired);
                var loginStatusChangedOptions = new Epic.OnlineServices.Connect.AddNotifyLoginStatusChangedOptions();
                connect.AddNotifyLoginStatusChanged(ref loginStatusChangedOptions, null, OnLoginStatusChanged);
            }
        }

        public static void Reauth()
        {
            // Returns at once while an attempt is running; otherwise it claims _loggingIn itself,
            // because InternalLogin does not touch that flag.
            if (_loggingIn == true)
                return;
            else
                _loggingIn = true;

            if (EOSAuthToken.Length > 0)
                InternalLogin(LoginCredentialType.ExchangeCode);

            InternalLogin(LoginCredentialType.ExternalAuth);
        }

        public static bool CanLinkAccount => _linkAccountContinuance != null;

        public static bool CanLoginToEpic
        {
            get
            {
                // True only while no Epic account is known and the settings do not mark one as
                // linked.
                if (_epicUserId == null && SettingsEpicLinked == false)
                    return true;
                return false;
            }
        }

        static bool _tryLinkedAccount = false;

        public static void Login(bool forceRetry = false)
        {
            // forceRetry clears the flag that a failed Connect login sets in OnLoginCallback;
            // without it, every later call is ignored after such a failure.
            if (forceRetry)
                _cancelledByUser = false;

            // Login can only be attempted if not currently logged in and not waiting another attempt
            if (_loggedIn == false && _loggingIn == false)
            {
                // Login aborted if the user has cancelled authentication (for example via UX)
                if (_cancelledByUser == false)
                {
                    _loggingIn = true;

                    if (Interface != null)
                    {
                        InternalLogin(LoginCredentialType.ExternalAuth);
                    }
                }
            }
        }

        public static ProductUserId LocalUserId
        {
            get
            {
                return _localUserId;
            }
        }

        public static EpicAccountId EpicUserId
        {
            get
            {
                return _epicUserId;
            }
        }

        public static bool IsFullyAuth
        {
            get
            {
                // True once an Epic account ID is known, whatever the Connect login state.
                return _epicUserId != null;
            }
        }

        public static bool IsLoggedIn
        {
            get
            {
                // Reads false as soon as a logout is requested, even though _loggedIn is cleared
                // only when the logout callback runs.
                return _loggedIn && _loggingOut == false;
            }
        }

        public static bool IsLoggingIn
        {
            get
            {
                return _loggingIn;
            }
        }

        public static bool FailedLastLogging
        {
            get
            {
                return _loggingIn == false && _lastLoginResult != (int)Result.Success;
            }
        }

        public static string LastLogInResultString
        {
            get
            {
                // Enum.GetName returns null when the stored value matches no named Result member.
                return Enum.GetName(typeof(Result), (Result)_lastLoginResult);
            }
        }

        public static void DoLinkAccount()
        {
            // This function can be called at any point to attempt to link accounts
            // Alternatively the option can be presented to the user to prompt for link as part
            // of user flow to make the experience clearer
            if (_linkAccountContinuance != null)
            {
                StartedLinkAccount = true;
                LinkEpicAccount(_linkAccountContinuance);
            }
        }

        static void OnAuthExpired(ref AuthExpirationCallbackInfo data)
        {
            // The flag is dropped first so IsLoggedIn reads false while NetworkManagerBase logs in
            // again.
            _loggedIn = false;
            NetworkManagerBase.Singleton.LogIn(true);
        }

        static void OnLoginStatusChanged(ref Epic.OnlineServices.Connect.LoginStatusChangedCallbackInfo data)
        {
        }

        private static void LinkEpicAccount(ContinuanceToken token)
        {

            // Passes only the continuance token, with a default local account ID and no flags; the
            // result arrives in OnLinkUser.
            AuthInterface authInterface = Interface.GetAuthInterface();
            Epic.OnlineServices.Auth.LinkAccountOptions linkAccountOptions = new Epic.OnlineServices.Auth.LinkAccountOptions()
            {
                ContinuanceToken = token,
                LocalUserId = default(EpicAccountId),
                LinkAccountFlags = LinkAccountFlags.NoFlags
            };

            authInterface.LinkAccount(ref linkAccountOptions, null, OnLinkUser);
        }

        static void OnLinkUser(ref Epic.OnlineServices.Auth.LinkAccountCallbackInfo data)
        {
            // On success the token is consumed, the linked account ID kept, and a Connect login
            // started with its Auth token; on failure the attempt ends with the error stored.
            if (data.ResultCode == Result.Success)
            {
                SettingsEpicLinked = true;
                _linkAccountContinuance = null;
                _epicUserId = data.LocalUserId;
                EpicLogin();
            }
            else
            {
                SettingsEpicLinked = false;
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
            }

            StartedLinkAccount = false;
        }

        static void CreateEpicUser(ContinuanceToken token)
        {
            // Creates a Connect user from the continuance token of a Connect login that reported
            // InvalidUser; a null token leaves the option unset.
            ConnectInterface connectInterface = Interface.GetConnectInterface();
            CreateUserOptions createUserOptions = new CreateUserOptions();
            if (token != null)
                createUserOptions.ContinuanceToken = token;

            connectInterface.CreateUser(ref createUserOptions, null, OnCreateUser);
        }

        static void OnCreateUser(ref CreateUserCallbackInfo data)
        {
            // A created user still needs a Connect login, so success starts one through EpicLogin,
            // and _loggingIn stays set until OnLoginCallback ends it.
            if (data.ResultCode == Result.Success)
            {
                EpicLogin();
            }
            else
            {
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
            }
        }

        static void EpicLogin()
        {
            Epic.OnlineServices.Connect.LoginOptions login = new Epic.OnlineServices.Connect.LoginOptions();
            Token? authToken = null;

            // With mobile auth, we can't rely on the EOS Game Overlay to populate the epic account id for us, as we can on PC.
            // We can fetch the account ID from the auth token.
            CopyUserAuthTokenOptions copyUserAuthTokenOptions = new CopyUserAuthTokenOptions() { };
            // Copies the cached Auth token for _epicUserId and sends its access token as the
            // Connect credential; the result returns to OnLoginCallback, as on the device ID path.
            Result result = Interface.GetAuthInterface().CopyUserAuthToken(ref copyUserAuthTokenOptions, _epicUserId, out authToken);
            
            login.Credentials = new Epic.OnlineServices.Connect.Credentials() { Token = authToken.Value.AccessToken, Type = ExternalCredentialType.DeviceidAccessToken };
            login.UserLoginInfo = null;
            Interface.GetConnectInterface().Login(ref login, null, OnLoginCallback);
        }

        static void MobileInternalLoginWithDeviceid()
        {
            ConnectInterface connect = Interface.GetConnectInterface();

            if (connect != null)
            {
                // Registers a device ID with a fixed model string, then logs into Connect from the
                // callback with a device ID credential that carries no token; the CreateDeviceId
                // result is not checked, so the login follows in every case.
                var createDeviceIdOptions = new CreateDeviceIdOptions()
                {
                    DeviceModel = "SomeDevice"
                };

                connect.CreateDeviceId(ref createDeviceIdOptions, null, (ref CreateDeviceIdCallbackInfo info) =>
                {
                    MobileLogIntoEOS(new Epic.OnlineServices.Connect.Credentials()
                    {
                        Type = ExternalCredentialType.DeviceidAccessToken,
                    });
                });
            }
        }

        private static void MobileLogIntoEOS(Epic.OnlineServices.Connect.Credentials credentials)
        {
            ConnectInterface connect = Interface.GetConnectInterface();
            // A fixed display name is sent through UserLoginInfo together with the credentials;
            // OnLoginCallback receives the result.
            var loginOptions = new Epic.OnlineServices.Connect.LoginOptions()
            {
                Credentials = credentials,
                UserLoginInfo = new UserLoginInfo()
                {
                    DisplayName = "HelloDpyName"
                }
            };

            connect.Login(ref loginOptions, null, OnLoginCallback);
        }

        static void InternalLogin(LoginCredentialType loginType, bool retryAttempt = false)
        {
            // Whatever loginType is, the attempt goes through the device ID path; the type is only
            // recorded for OnAuthLoginCallback and Tick's retry, and retryAttempt is not read.
            _lastLoginCredType = loginType;

            MobileInternalLoginWithDeviceid();
        }

        static void OnLoginCallback(ref Epic.OnlineServices.Connect.LoginCallbackInfo data)
        {
            // Three outcomes: success records the product user ID and ends the attempt;
            // InvalidUser keeps _loggingIn set and creates a user, whose callback logs in again;
            // any other error ends the attempt and sets _cancelledByUser, so Login will not retry
            // until called with forceRetry.
            if (data.ResultCode == Result.Success)
            {
                _localUserId = data.LocalUserId;
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
                _loggedIn = true;

                // Register with network manager
                // Past this point we should have ProductUserId and EpicAccountId for local user

                if (_epicUserId != null)
                {
                    UserInfoData userInfo = GetUserInfo(_epicUserId);
                    NetworkManagerBase.Singleton.AddInfoMappingRequest(_localUserId, userInfo, false);

                    LoginStatus status = Interface.GetAuthInterface().GetLoginStatus(_epicUserId);

                    AchievementManagerBase.Singleton.FetchAchievements();

                    NetworkManagerBase.Singleton.FetchFriends();
                }

                // Reported for every successful Connect login, with or without an Epic account.
                NetworkManagerBase.Singleton.LoginResult(true);
            }
            else if (data.ResultCode == Result.InvalidUser)
            {
                CreateEpicUser(data.ContinuanceToken);
            }
            else
            {
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
                _cancelledByUser = true;
                _loggedIn = false;
            }
        }

        public static void LogOut(bool relog = false)
        {
            // Log out of EOS if logged in
            if (_loggingOut)
                return;

            // With an Epic account, logout is asynchronous: _loggingOut blocks repeated calls,
            // OnLogoutCallback resets state and logs in again, and the early return skips the
            // relog branch below.
            if (IsLoggedIn && IsLoggingIn == false)
            {
                if (EpicUserId != null)
                {
                    _loggingOut = true;
                    AuthInterface authInterface = Interface.GetAuthInterface();
                    Epic.OnlineServices.Auth.LogoutOptions logoutOptions = new Epic.OnlineServices.Auth.LogoutOptions() { LocalUserId = EpicUserId };
                    authInterface.Logout(ref logoutOptions, relog, OnLogoutCallback);
                    return;
                }
                else if (LocalUserId != null)
                {
                    // A Connect-only session is cleared locally, with no service call.
                    _localUserId = null;
                    _loggingIn = false;
                    _loggedIn = false;
                }
            }

            // Login(true) clears any cancellation left by an earlier failed attempt before logging
            // in again.
            if (relog == true)
                Login(true);
        }

        private static void OnAuthLoginCallback(ref Epic.OnlineServices.Auth.LoginCallbackInfo data)
        {
            // A continuance token from an earlier attempt is discarded first, so only the
            // InvalidUser branch below can leave one stored.
            _linkAccountContinuance = null;
            if (data.ResultCode == Result.Success)
            {
                _epicUserId = data.LocalUserId;
                EpicLogin();
                _loggingIn = false;
            }
            else if (data.ResultCode == Result.InvalidUser && _lastLoginCredType == LoginCredentialType.ExternalAuth)
            {
                // Identity provider returned success, but user has not yet been registered in EAS
                SettingsEpicLinked = false;

                InternalLogin(_lastLoginCredType);

                // The token is stored after InternalLogin starts its new attempt; SDK callbacks
                // run only from Interface.Tick, so the token is already in place when that attempt
                // reports back, and CanLinkAccount can offer linking.
                _linkAccountContinuance = data.ContinuanceToken;
            }
            else if (data.ResultCode == Result.InvalidAuth &&
                _lastLoginCredType == LoginCredentialType.PersistentAuth)
            {
                // Login using a reusable credential failed, use another method to retrieve a valid token
                InternalLogin(LoginCredentialType.ExternalAuth);
            }
            else
            {
                // Any other failure ends the attempt, keeps its error for FailedLastLogging, and
                // disconnects through NetworkManagerBase.
                _loggingIn = false;
                _lastLoginResult = (int)data.ResultCode;
                NetworkManagerBase.Singleton.Disconnect(false);
            }
        }

        private static void OnLogoutCallback(ref Epic.OnlineServices.Auth.LogoutCallbackInfo data)
        {
            // On success the persistent refresh token is deleted; on failure only the Epic account
            // ID is cleared. Either way the state is reset, and Login() runs without forceRetry,
            // so a login blocked by an earlier failure stays blocked.
            if (data.ResultCode == Result.Success)
            {
                AuthInterface authInterface = Interface.GetAuthInterface();
                DeletePersistentAuthOptions deletePersistentAuthOptions = new DeletePersistentAuthOptions() { RefreshToken = null };
                authInterface.DeletePersistentAuth(ref deletePersistentAuthOptions, null, OnDeletePersistentAuthCallback);
            }
            else
            {
                _epicUserId = null;
            }

            _localUserId = null;
            _loggedIn = false;
            _loggingOut = false;
            EOSAuthToken = "";
            Login();
        }

        private static void OnDeletePersistentAuthCallback(ref DeletePersistentAuthCallbackInfo data)
        {
        }

        public static void Tick(float deltaTime)
        {
            if (Interface != null)
            {
                _epicUpdateTimer -= deltaTime;
                // A frame with a large deltaTime still causes one Interface.Tick, because the
                // timer is reset rather than reduced by 0.1.
                if (_epicUpdateTimer <= 0)
                {
                    _epicUpdateTimer = 0.1f;
                    Interface.Tick();
                }

                if (_retryLoginDelay > 0)
                {
                    _retryLoginDelay -= deltaTime;
                    if (_retryLoginDelay <= 0)
                    {
                        InternalLogin(_lastLoginCredType, retryAttempt: true);
                    }
                }
            }
        }

        public static void Uninit()
        {
            if (_initialized)
            {
                if (Interface != null)
                {
                    // The platform is released before the SDK is shut down, and _initialized is
                    // cleared so a later Init can start again.
                    Interface.Release();
                    Interface = null;
                    Platform.PlatformInterface.Shutdown();
                }

                _initialized = false;
            }
        }

        public static string GetDisplayName(this EpicAccountId id)
        {
            // Returns the account ID's string form, not a user-facing name.
            id.ToString(out Utf8String accountIDUtf8);
            return accountIDUtf8.ToString();
        }

        public static DataRecord? FindPresenceDataRecord(this DataRecord[] datarecord, string key)
        {
            // Linear scan that compares keys as Utf8String; returns the first match, or null when
            // nothing matches or the array is empty.
            foreach (DataRecord datarec in datarecord)
            {
                if (datarec.Key == (Utf8String)key)
                    return datarec;
            }

            return null;
        }

        public static string GetProductUserID(this ProductUserId id)
        {
            id.ToString(out Utf8String productUser);
            return productUser.ToString();
        }

        public static UserInfoData GetUserInfo(EpicAccountId id)
        {
            // Copies the locally cached user info for id, as seen from the signed-in Epic account.
            UserInfoData? userInfoData = null;

            var copyUserInfoOptions = new CopyUserInfoOptions()
            {
                LocalUserId = EpicUserId,
                TargetUserId = id
            };

            Interface.GetUserInfoInterface().CopyUserInfo(ref copyUserInfoOptions, out userInfoData);
            return ((UserInfoData)(userInfoData));
        }

        public static AttributeData? GetLobbyParam(this LobbyDetails lobby, string paramName)
        {
            var copyLobbyOptions = new LobbyDetailsCopyAttributeByKeyOptions()
            {
                AttrKey = paramName
            };

            // Returns the attribute's data only when the copy succeeds and yields a value; any
            // other result, such as a missing key, gives null.
            Result result = lobby.CopyAttributeByKey(ref copyLobbyOptions, out Epic.OnlineServices.Lobby.Attribute? rtAttribute);
            if (result == Result.Success && rtAttribute != null)
                return rtAttribute.Value.Data;

            return null;
        }

        static void EpicLogMessage(ref LogMessage message)
        {
            string log = $"EOS[{message.Level.ToString()}][{message.Category.ToString()}] {message.Message}";

            switch (message.Level)
            {
                case LogLevel.Fatal:
                case LogLevel.Error:
                break;

                case LogLevel.Warning:
                case LogLevel.Info:
                break;
            }
        }
    }
}
