// Stand-in for the Epic Online Services C# SDK's Presence interface (namespace
// Epic.OnlineServices.Presence): presence modification, set and copy, and the presence-changed
// notification. There is no presence service here: setting presence completes (with Success on a
// later PlatformInterface.Tick), copying anyone's presence finds nothing, and no presence change
// is ever notified.
namespace Epic.OnlineServices.Presence
{
    public enum Status
    {
        Offline,
        Online
    }

    public struct DataRecord
    {
        public Utf8String Key { get; set; }
        public Utf8String Value { get; set; }
    }

    public struct Info
    {
        public Status Status { get; set; }
        public DataRecord[] Records { get; set; }
    }

    public struct CopyPresenceOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public EpicAccountId TargetUserId { get; set; }
    }

    public struct CreatePresenceModificationOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct PresenceModificationSetDataOptions
    {
        public DataRecord[] Records { get; set; }
    }

    public struct SetPresenceOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public PresenceModification PresenceModificationHandle { get; set; }
    }

    public struct SetPresenceCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct AddNotifyOnPresenceChangedOptions
    {
    }

    public struct PresenceChangedCallbackInfo
    {
        public object ClientData { get; set; }
        public EpicAccountId PresenceUserId { get; set; }
    }

    public delegate void SetPresenceCompleteCallback(ref SetPresenceCallbackInfo data);
    public delegate void OnPresenceChangedCallback(ref PresenceChangedCallbackInfo data);

    /// <summary>Presence data staged for SetPresence.</summary>
    public sealed class PresenceModification
    {
        internal DataRecord[] Records = new DataRecord[0];

        public Result SetData(ref PresenceModificationSetDataOptions options)
        {
            if (options.Records == null)
                return Result.InvalidParameters;
            // The whole record set is replaced here, so rows from an earlier SetData are dropped;
            // the SDK's SetData adds or overwrites rows by key and keeps the others.
            Records = (DataRecord[])options.Records.Clone();
            return Result.Success;
        }
    }

    public sealed class PresenceInterface
    {
        private readonly Platform.PlatformInterface _platform;
        private readonly NotifyList<OnPresenceChangedCallback> _presenceChanged = new NotifyList<OnPresenceChangedCallback>();

        internal PresenceInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>Needs the local Epic account (InvalidUser and null without one).</summary>
        public Result CreatePresenceModification(ref CreatePresenceModificationOptions options, out PresenceModification outPresenceModificationHandle)
        {
            outPresenceModificationHandle = null;
            if (options.LocalUserId == null)
                return Result.InvalidUser;
            outPresenceModificationHandle = new PresenceModification();
            return Result.Success;
        }

        public void SetPresence(ref SetPresenceOptions options, object clientData, SetPresenceCompleteCallback completionDelegate)
        {
            var info = new SetPresenceCallbackInfo()
            {
                ClientData = clientData,
                ResultCode = options.PresenceModificationHandle == null ? Result.InvalidParameters : options.LocalUserId == null ? Result.InvalidUser : Result.Success
            };
            // Only the result code is posted; the staged records are never read, so unlike the SDK
            // nothing is published.
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        /// <summary>No presence is known here: NotFound and null.</summary>
        public Result CopyPresence(ref CopyPresenceOptions options, out Info? outPresence)
        {
            outPresence = null;
            return Result.NotFound;
        }

        public ulong AddNotifyOnPresenceChanged(ref AddNotifyOnPresenceChangedOptions options, object clientData, OnPresenceChangedCallback notificationHandler)
        {
            return _presenceChanged.Add(notificationHandler, clientData);
        }
    }
}
