// Stand-in for the Epic Online Services C# SDK's Stats namespace (Epic.OnlineServices.Stats): the
// completion info of a stat ingest, the only member of it that the game names.
namespace Epic.OnlineServices.Stats
{
    public struct IngestStatCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
    }
}
