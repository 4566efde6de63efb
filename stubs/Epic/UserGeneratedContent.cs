// Stand-in for the Epic Online Services C# SDK's user-generated content namespace (Epic.OnlineServices.UserGeneratedContent).
// The game imports this namespace but calls nothing in it; this empty interface class only makes
// the namespace exist.
namespace Epic.OnlineServices.UserGeneratedContent
{
    public sealed class UserGeneratedContentInterface
    {
        internal UserGeneratedContentInterface() { }
    }
}
