// Stand-in for the Epic Online Services C# SDK's UserInfo interface (namespace
// Epic.OnlineServices.UserInfo): user-info query and copy for Epic accounts. Only the Epic
// accounts of this process are known; their display name is their account id. The query
// completes on a later PlatformInterface.Tick.
namespace Epic.OnlineServices.UserInfo
{
    public struct UserInfoData
    {
        public Utf8String DisplayName { get; set; }
        public Utf8String Nickname { get; set; }
    }

    public struct CopyUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public struct QueryUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public struct QueryUserInfoCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public delegate void OnQueryUserInfoCallback(ref QueryUserInfoCallbackInfo data);

    public sealed class UserInfoInterface
    {
        private readonly Platform.PlatformInterface _platform;

        internal UserInfoInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        public void QueryUserInfo(ref QueryUserInfoOptions options, object clientData, OnQueryUserInfoCallback completionDelegate)
        {
            var info = new QueryUserInfoCallbackInfo() { ClientData = clientData, TargetUserId = options.TargetUserId };
            lock (Accounts.Lock)
                info.ResultCode = options.TargetUserId != null && Accounts.EpicNames.ContainsKey(options.TargetUserId) ? Result.Success : Result.NotFound;
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>The target's info if it is an Epic account of this process; NotFound and null otherwise.</summary>
        public Result CopyUserInfo(ref CopyUserInfoOptions options, out UserInfoData? outUserInfo)
        {
            outUserInfo = null;
            if (options.TargetUserId == null)
                return Result.InvalidParameters;
            lock (Accounts.Lock)
            {
                if (!Accounts.EpicNames.TryGetValue(options.TargetUserId, out string name))
                    return Result.NotFound;
                outUserInfo = new UserInfoData() { DisplayName = name };
            }
            return Result.Success;
        }
    }
}
