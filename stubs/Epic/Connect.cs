// Stand-in for the Epic Online Services C# SDK's Connect interface (namespace
// Epic.OnlineServices.Connect): device id, product-user login and creation, login notifications
// and the product-user / external-account mappings. Product users live in this process only: a
// device-id login completes with the device's product user id, a login with an Epic access token
// with the product user linked to that Epic account. Callbacks arrive on a later
// PlatformInterface.Tick.
using System.Collections.Generic;

namespace Epic.OnlineServices.Connect
{
    public struct AddNotifyAuthExpirationOptions
    {
    }

    public struct AuthExpirationCallbackInfo
    {
        public object ClientData { get; set; }
    }

    public struct AddNotifyLoginStatusChangedOptions
    {
    }

    /// <summary>
    /// The SDK's info also carries LocalUserId, PreviousStatus and CurrentStatus. A handler here
    /// gets only ClientData, so it cannot tell which user changed or how.
    /// </summary>
    public struct LoginStatusChangedCallbackInfo
    {
        public object ClientData { get; set; }
    }

    public struct CreateUserOptions
    {
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct CreateUserCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct CreateDeviceIdOptions
    {
        public Utf8String DeviceModel { get; set; }
    }

    public struct CreateDeviceIdCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct Credentials
    {
        public Utf8String Token { get; set; }
        public ExternalCredentialType Type { get; set; }
    }

    public struct UserLoginInfo
    {
        public Utf8String DisplayName { get; set; }
    }

    public struct LoginOptions
    {
        public Credentials? Credentials { get; set; }
        public UserLoginInfo? UserLoginInfo { get; set; }
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct QueryProductUserIdMappingsOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId[] ProductUserIds { get; set; }
    }

    public struct QueryProductUserIdMappingsCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct GetProductUserIdMappingOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ExternalAccountType AccountIdType { get; set; }
        public ProductUserId TargetProductUserId { get; set; }
    }

    public struct GetProductUserExternalAccountCountOptions
    {
        public ProductUserId TargetUserId { get; set; }
    }

    public struct CopyProductUserExternalAccountByIndexOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public uint ExternalAccountInfoIndex { get; set; }
    }

    public struct ExternalAccountInfo
    {
        public Utf8String DisplayName { get; set; }
        public ExternalAccountType AccountIdType { get; set; }
    }

    public struct QueryExternalAccountMappingsOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ExternalAccountType AccountIdType { get; set; }
        public Utf8String[] ExternalAccountIds { get; set; }
    }

    public struct QueryExternalAccountMappingsCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct GetExternalAccountMappingsOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ExternalAccountType AccountIdType { get; set; }
        public Utf8String TargetExternalUserId { get; set; }
    }

    public delegate void OnAuthExpirationCallback(ref AuthExpirationCallbackInfo data);
    public delegate void OnLoginStatusChangedCallback(ref LoginStatusChangedCallbackInfo data);
    public delegate void OnCreateUserCallback(ref CreateUserCallbackInfo data);
    public delegate void OnCreateDeviceIdCallback(ref CreateDeviceIdCallbackInfo data);
    public delegate void OnLoginCallback(ref LoginCallbackInfo data);
    public delegate void OnQueryProductUserIdMappingsCallback(ref QueryProductUserIdMappingsCallbackInfo data);
    public delegate void OnQueryExternalAccountMappingsCallback(ref QueryExternalAccountMappingsCallbackInfo data);

    public sealed class ConnectInterface
    {
        private readonly Platform.PlatformInterface _platform;
        private readonly NotifyList<OnAuthExpirationCallback> _authExpiration = new NotifyList<OnAuthExpirationCallback>();
        private readonly NotifyList<OnLoginStatusChangedCallback> _loginStatusChanged = new NotifyList<OnLoginStatusChangedCallback>();

        internal ConnectInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>Logins made here never expire, so the handler is kept but never called.</summary>
        public ulong AddNotifyAuthExpiration(ref AddNotifyAuthExpirationOptions options, object clientData, OnAuthExpirationCallback notification)
        {
            return _authExpiration.Add(notification, clientData);
        }

        /// <summary>Called after each login that changes a product user's status to logged in.</summary>
        public ulong AddNotifyLoginStatusChanged(ref AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification)
        {
            return _loginStatusChanged.Add(notification, clientData);
        }

        /// <summary>
        /// Creates the device's product user; the device has one, so a second call answers
        /// DuplicateNotAllowed.
        /// </summary>
        public void CreateDeviceId(ref CreateDeviceIdOptions options, object clientData, OnCreateDeviceIdCallback completionDelegate)
        {
            var info = new CreateDeviceIdCallbackInfo() { ClientData = clientData };
            lock (Accounts.Lock)
            {
                if (Accounts.DeviceUser != null)
                    info.ResultCode = Result.DuplicateNotAllowed;
                else
                {
                    Accounts.DeviceUser = new ProductUserId(Handle.NewId());
                    info.ResultCode = Result.Success;
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>
        /// With a token, the token must be the access token of a logged-in Epic account: the
        /// product user linked to it (created on first use) logs in, else InvalidAuth. Without a
        /// token the device's product user logs in, NotFound if no device id was created. The
        /// display name of UserLoginInfo, when given, is kept for the product user.
        /// </summary>
        public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
        {
            var info = new LoginCallbackInfo() { ClientData = clientData };
            bool loggedIn = false;
            if (options.Credentials == null)
                info.ResultCode = Result.InvalidParameters;
            else
            {
                string token = options.Credentials.Value.Token;
                lock (Accounts.Lock)
                {
                    ProductUserId user = null;
                    // The credential Type is ignored here. An empty token means a device-id login,
                    // and any other token is looked up as an Epic access token. The SDK instead
                    // chooses the login path by Type.
                    if (!string.IsNullOrEmpty(token))
                    {
                        if (Accounts.AccessTokens.TryGetValue(token, out EpicAccountId account))
                        {
                            user = Accounts.ProductUserFor(account);
                            // This differs from the SDK. There, a login for an external account
                            // with no product user fails with InvalidUser and returns a
                            // continuance token for CreateUser. This stub creates and links the
                            // product user at once, and it never sets ContinuanceToken.
                            if (user == null)
                            {
                                user = new ProductUserId(Handle.NewId());
                                Accounts.ProductToEpic[user] = account;
                            }
                        }
                        else
                            info.ResultCode = Result.InvalidAuth;
                    }
                    else if (Accounts.DeviceUser != null)
                        user = Accounts.DeviceUser;
                    else
                        info.ResultCode = Result.NotFound;

                    if (user != null)
                    {
                        if (options.UserLoginInfo != null && !string.IsNullOrEmpty(options.UserLoginInfo.Value.DisplayName))
                            Accounts.ProductNames[user] = options.UserLoginInfo.Value.DisplayName;
                        loggedIn = Accounts.ProductLoggedIn.Add(user);
                        info.ResultCode = Result.Success;
                        info.LocalUserId = user;
                    }
                }
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
            if (loggedIn)
                NotifyLoginStatusChanged();
        }

        /// <summary>Needs the continuance token of an earlier login; creates a new product user.</summary>
        public void CreateUser(ref CreateUserOptions options, object clientData, OnCreateUserCallback completionDelegate)
        {
            var info = new CreateUserCallbackInfo() { ClientData = clientData };
            if (options.ContinuanceToken == null)
                info.ResultCode = Result.InvalidParameters;
            else
            {
                // The new product user is logged in but is neither linked to any account nor
                // handed back. This differs from the SDK, whose CreateUser callback carries the
                // created user as LocalUserId.
                lock (Accounts.Lock)
                    Accounts.ProductLoggedIn.Add(new ProductUserId(Handle.NewId()));
                info.ResultCode = Result.Success;
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>The mappings are known locally, so the query completes at once with Success.</summary>
        public void QueryProductUserIdMappings(ref QueryProductUserIdMappingsOptions options, object clientData, OnQueryProductUserIdMappingsCallback completionDelegate)
        {
            var info = new QueryProductUserIdMappingsCallbackInfo()
            {
                ClientData = clientData,
                ResultCode = options.ProductUserIds == null ? Result.InvalidParameters : Result.Success
            };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>The Epic account id linked to the product user, NotFound if none.</summary>
        public Result GetProductUserIdMapping(ref GetProductUserIdMappingOptions options, out Utf8String outBuffer)
        {
            outBuffer = null;
            if (options.AccountIdType != ExternalAccountType.Epic || options.TargetProductUserId == null)
                return Result.NotFound;
            lock (Accounts.Lock)
            {
                if (!Accounts.ProductToEpic.TryGetValue(options.TargetProductUserId, out EpicAccountId account))
                    return Result.NotFound;
                outBuffer = account.ToString();
            }
            return Result.Success;
        }

        /// <summary>A product user here has one external account if linked to an Epic account, else none.</summary>
        public uint GetProductUserExternalAccountCount(ref GetProductUserExternalAccountCountOptions options)
        {
            lock (Accounts.Lock)
                return options.TargetUserId != null && Accounts.ProductToEpic.ContainsKey(options.TargetUserId) ? 1u : 0u;
        }

        public Result CopyProductUserExternalAccountByIndex(ref CopyProductUserExternalAccountByIndexOptions options, out ExternalAccountInfo? outExternalAccountInfo)
        {
            outExternalAccountInfo = null;
            if (options.TargetUserId == null || options.ExternalAccountInfoIndex != 0)
                return Result.NotFound;
            lock (Accounts.Lock)
            {
                if (!Accounts.ProductToEpic.TryGetValue(options.TargetUserId, out EpicAccountId account))
                    return Result.NotFound;
                Accounts.EpicNames.TryGetValue(account, out string name);
                outExternalAccountInfo = new ExternalAccountInfo() { AccountIdType = ExternalAccountType.Epic, DisplayName = name ?? "" };
            }
            return Result.Success;
        }

        public void QueryExternalAccountMappings(ref QueryExternalAccountMappingsOptions options, object clientData, OnQueryExternalAccountMappingsCallback completionDelegate)
        {
            var info = new QueryExternalAccountMappingsCallbackInfo()
            {
                ClientData = clientData,
                ResultCode = options.ExternalAccountIds == null ? Result.InvalidParameters : Result.Success
            };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>The product user linked to the given Epic account id, null if none.</summary>
        public ProductUserId GetExternalAccountMapping(ref GetExternalAccountMappingsOptions options)
        {
            if (options.AccountIdType != ExternalAccountType.Epic || options.TargetExternalUserId == null)
                return null;
            lock (Accounts.Lock)
                return Accounts.ProductUserFor(EpicAccountId.FromString(options.TargetExternalUserId));
        }

        private void NotifyLoginStatusChanged()
        {
            foreach (var handler in _loginStatusChanged.Snapshot())
            {
                var info = new LoginStatusChangedCallbackInfo() { ClientData = handler.ClientData };
                _platform.Post(() =>
                {
                    if (_loginStatusChanged.Contains(handler.Id))
                        handler.Handler(ref info);
                });
            }
        }
    }
}
