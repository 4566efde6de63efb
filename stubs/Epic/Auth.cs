// Stand-in for the Epic Online Services C# SDK's Auth interface (namespace Epic.OnlineServices.Auth):
// Epic account link, logout, persistent-auth removal, access tokens and login status. Accounts
// live in this process only; a successful link logs a new Epic account in, with its own id and
// access token. Callbacks arrive on a later PlatformInterface.Tick.
using System;

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        ExchangeCode,
        PersistentAuth,
        AccountPortal,
        ExternalAuth
    }

    public enum LinkAccountFlags
    {
        NoFlags = 0
    }

    public struct LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public EpicAccountId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public struct LogoutOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct LogoutCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct LinkAccountOptions
    {
        public LinkAccountFlags LinkAccountFlags { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct LinkAccountCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct DeletePersistentAuthOptions
    {
        public Utf8String RefreshToken { get; set; }
    }

    public struct DeletePersistentAuthCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct CopyUserAuthTokenOptions
    {
    }

    public struct Token
    {
        public Utf8String AccessToken { get; set; }
    }

    public delegate void OnLogoutCallback(ref LogoutCallbackInfo data);
    public delegate void OnLinkAccountCallback(ref LinkAccountCallbackInfo data);
    public delegate void OnDeletePersistentAuthCallback(ref DeletePersistentAuthCallbackInfo data);

    public sealed class AuthInterface
    {
        private readonly Platform.PlatformInterface _platform;

        internal AuthInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>
        /// Needs the continuance token of an earlier login. On success a new Epic account, logged in
        /// and holding an access token, is the callback's LocalUserId.
        /// </summary>
        public void LinkAccount(ref LinkAccountOptions options, object clientData, OnLinkAccountCallback completionDelegate)
        {
            var info = new LinkAccountCallbackInfo() { ClientData = clientData };
            if (options.ContinuanceToken == null)
            {
                info.ResultCode = Result.InvalidParameters;
                info.LocalUserId = options.LocalUserId;
            }
            else
            {
                var account = new EpicAccountId(Handle.NewId());
                lock (Accounts.Lock)
                {
                    Accounts.EpicNames[account] = account.ToString();
                    Accounts.EpicLoggedIn.Add(account);
                    Accounts.AccessTokens[Handle.NewId()] = account;
                }
                info.ResultCode = Result.Success;
                info.LocalUserId = account;
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>Logs the account out and invalidates its access tokens.</summary>
        public void Logout(ref LogoutOptions options, object clientData, OnLogoutCallback completionDelegate)
        {
            var info = new LogoutCallbackInfo() { ClientData = clientData };
            lock (Accounts.Lock)
            {
                if (options.LocalUserId != null && Accounts.EpicLoggedIn.Remove(options.LocalUserId))
                {
                    foreach (var pair in new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, EpicAccountId>>(Accounts.AccessTokens))
                        if (pair.Value == options.LocalUserId)
                            Accounts.AccessTokens.Remove(pair.Key);
                    info.ResultCode = Result.Success;
                }
                else
                    info.ResultCode = Result.InvalidUser;
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>No credential is ever stored on this device, so there is nothing to delete.</summary>
        public void DeletePersistentAuth(ref DeletePersistentAuthOptions options, object clientData, OnDeletePersistentAuthCallback completionDelegate)
        {
            var info = new DeletePersistentAuthCallbackInfo() { ClientData = clientData, ResultCode = Result.Success };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>The access token of a logged-in account; InvalidUser and null otherwise.</summary>
        public Result CopyUserAuthToken(ref CopyUserAuthTokenOptions options, EpicAccountId localUserId, out Token? outUserAuthToken)
        {
            outUserAuthToken = null;
            if (localUserId == null)
                return Result.InvalidUser;
            lock (Accounts.Lock)
            {
                foreach (var pair in Accounts.AccessTokens)
                {
                    if (pair.Value == localUserId)
                    {
                        outUserAuthToken = new Token() { AccessToken = pair.Key };
                        return Result.Success;
                    }
                }
            }
            return Result.InvalidUser;
        }

        public LoginStatus GetLoginStatus(EpicAccountId localUserId)
        {
            lock (Accounts.Lock)
                return localUserId != null && Accounts.EpicLoggedIn.Contains(localUserId) ? LoginStatus.LoggedIn : LoginStatus.NotLoggedIn;
        }
    }
}
