// Stand-in for the Epic Online Services C# SDK's custom invites namespace (Epic.OnlineServices.CustomInvites).
// The game imports this namespace but calls nothing in it; this empty interface class only makes
// the namespace exist.
namespace Epic.OnlineServices.CustomInvites
{
    public sealed class CustomInvitesInterface
    {
        internal CustomInvitesInterface() { }
    }
}
