// Stand-in for the Epic Online Services C# SDK's player reports namespace (Epic.OnlineServices.Reports).
// The game imports this namespace but calls nothing in it; this empty interface class only makes
// the namespace exist.
namespace Epic.OnlineServices.Reports
{
    public sealed class ReportsInterface
    {
        internal ReportsInterface() { }
    }
}
