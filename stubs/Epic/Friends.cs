// Stand-in for the Epic Online Services C# SDK's Friends interface (namespace
// Epic.OnlineServices.Friends): friends-list query, count and lookup. There is no friends service
// here: the query completes (on a later PlatformInterface.Tick) with an empty list.
namespace Epic.OnlineServices.Friends
{
    public struct QueryFriendsOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct QueryFriendsCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct GetFriendsCountOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct GetFriendAtIndexOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public int Index { get; set; }
    }

    public delegate void OnQueryFriendsCallback(ref QueryFriendsCallbackInfo data);

    public sealed class FriendsInterface
    {
        private readonly Platform.PlatformInterface _platform;

        internal FriendsInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        public void QueryFriends(ref QueryFriendsOptions options, object clientData, OnQueryFriendsCallback completionDelegate)
        {
            var info = new QueryFriendsCallbackInfo()
            {
                ClientData = clientData,
                ResultCode = options.LocalUserId == null ? Result.InvalidUser : Result.Success
            };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        public int GetFriendsCount(ref GetFriendsCountOptions options)
        {
            return 0;
        }

        /// <summary>The list is empty, so every index is past its end: null.</summary>
        public EpicAccountId GetFriendAtIndex(ref GetFriendAtIndexOptions options)
        {
            return null;
        }
    }
}
