// Stand-in for the Epic Online Services C# SDK's title storage namespace (Epic.OnlineServices.TitleStorage).
// The game imports this namespace but calls nothing in it; this empty interface class only makes
// the namespace exist.
namespace Epic.OnlineServices.TitleStorage
{
    public sealed class TitleStorageInterface
    {
        internal TitleStorageInterface() { }
    }
}
