// Stand-in for the AVFoundation namespace of the iOS host. Song.cs imports it but uses none of its
// members, so only the namespace is declared here.
namespace AVFoundation
{
    static class AVFoundationNamespace
    {
    }
}
