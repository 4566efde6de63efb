/*
 * Carries a byte payload, its size, and an optional sending user.
 */
namespace CalteRia.System.Networking;

public class Packet
{
    public int Size = 0;
    public byte[] Payload;
    public NetworkUserInfo User { get; set; } = null;
}
