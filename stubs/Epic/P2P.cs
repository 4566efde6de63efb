// Stand-in for the Epic Online Services C# SDK's P2P interface (namespace Epic.OnlineServices.P2P):
// relay control, connection notifications, accept/close, send and receive. There is no network
// here: no peer connection is ever established, so a packet to a peer is dropped (the delayed
// delivery it asks for never comes), nothing is ever received, and the connection notifications
// are kept but never called.
using System;

namespace Epic.OnlineServices.P2P
{
    /// <summary>
    /// In the EOS SDK this enum also has NoRelays as its zero value, so there default(RelayControl)
    /// is NoRelays, while in this stub it is AllowRelays.
    /// </summary>
    public enum RelayControl
    {
        AllowRelays,
        ForceRelays
    }

    /// <summary>
    /// The EOS SDK also has ReliableUnordered between these two values, so ReliableOrdered is 1
    /// here but 2 in the SDK.
    /// </summary>
    public enum PacketReliability
    {
        UnreliableUnordered,
        ReliableOrdered
    }

    /// <summary>
    /// The EOS SDK also has NoConnection and DirectConnection before this value, so
    /// RelayedConnection is 0 here but 2 in the SDK.
    /// </summary>
    public enum NetworkConnectionType
    {
        RelayedConnection
    }

    public struct SocketId
    {
        public string SocketName { get; set; }
    }

    public struct SetRelayControlOptions
    {
        public RelayControl RelayControl { get; set; }
    }

    public struct AddNotifyPeerConnectionRequestOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct AddNotifyPeerConnectionClosedOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct AddNotifyPeerConnectionInterruptedOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct AddNotifyPeerConnectionEstablishedOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct AcceptConnectionOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId RemoteUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct CloseConnectionOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId RemoteUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct SendPacketOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public ProductUserId RemoteUserId { get; set; }
        public SocketId? SocketId { get; set; }
        public byte Channel { get; set; }
        public ArraySegment<byte> Data { get; set; }
        public bool AllowDelayedDelivery { get; set; }
        public PacketReliability Reliability { get; set; }
    }

    public struct ReceivePacketOptions
    {
        public ProductUserId LocalUserId { get; set; }
        public uint MaxDataSizeBytes { get; set; }
        public byte? RequestedChannel { get; set; }
    }

    public struct OnIncomingConnectionRequestInfo
    {
        public object ClientData { get; set; }
        public ProductUserId RemoteUserId { get; set; }
        public SocketId? SocketId { get; set; }
    }

    public struct OnRemoteConnectionClosedInfo
    {
        public object ClientData { get; set; }
        public ProductUserId RemoteUserId { get; set; }
    }

    public struct OnPeerConnectionInterruptedInfo
    {
        public object ClientData { get; set; }
        public ProductUserId RemoteUserId { get; set; }
    }

    public struct OnPeerConnectionEstablishedInfo
    {
        public object ClientData { get; set; }
        public ProductUserId RemoteUserId { get; set; }
        public NetworkConnectionType NetworkType { get; set; }
    }

    public delegate void OnIncomingConnectionRequestCallback(ref OnIncomingConnectionRequestInfo data);
    public delegate void OnRemoteConnectionClosedCallback(ref OnRemoteConnectionClosedInfo data);
    public delegate void OnPeerConnectionInterruptedCallback(ref OnPeerConnectionInterruptedInfo data);
    public delegate void OnPeerConnectionEstablishedCallback(ref OnPeerConnectionEstablishedInfo data);

    public sealed class P2PInterface
    {
        private readonly Platform.PlatformInterface _platform;
        private RelayControl _relayControl = RelayControl.AllowRelays;
        private readonly NotifyList<OnIncomingConnectionRequestCallback> _connectionRequest = new NotifyList<OnIncomingConnectionRequestCallback>();
        private readonly NotifyList<OnRemoteConnectionClosedCallback> _connectionClosed = new NotifyList<OnRemoteConnectionClosedCallback>();
        private readonly NotifyList<OnPeerConnectionInterruptedCallback> _connectionInterrupted = new NotifyList<OnPeerConnectionInterruptedCallback>();
        private readonly NotifyList<OnPeerConnectionEstablishedCallback> _connectionEstablished = new NotifyList<OnPeerConnectionEstablishedCallback>();

        internal P2PInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        public Result SetRelayControl(ref SetRelayControlOptions options)
        {
            _relayControl = options.RelayControl;
            return Result.Success;
        }

        public ulong AddNotifyPeerConnectionRequest(ref AddNotifyPeerConnectionRequestOptions options, object clientData, OnIncomingConnectionRequestCallback connectionRequestHandler)
            => options.LocalUserId == null ? 0ul : _connectionRequest.Add(connectionRequestHandler, clientData);

        public ulong AddNotifyPeerConnectionClosed(ref AddNotifyPeerConnectionClosedOptions options, object clientData, OnRemoteConnectionClosedCallback connectionClosedHandler)
            => options.LocalUserId == null ? 0ul : _connectionClosed.Add(connectionClosedHandler, clientData);

        public ulong AddNotifyPeerConnectionInterrupted(ref AddNotifyPeerConnectionInterruptedOptions options, object clientData, OnPeerConnectionInterruptedCallback connectionInterruptedHandler)
            => options.LocalUserId == null ? 0ul : _connectionInterrupted.Add(connectionInterruptedHandler, clientData);

        public ulong AddNotifyPeerConnectionEstablished(ref AddNotifyPeerConnectionEstablishedOptions options, object clientData, OnPeerConnectionEstablishedCallback connectionEstablishedHandler)
            => options.LocalUserId == null ? 0ul : _connectionEstablished.Add(connectionEstablishedHandler, clientData);

        public void RemoveNotifyPeerConnectionRequest(ulong notificationId) => _connectionRequest.Remove(notificationId);
        public void RemoveNotifyPeerConnectionClosed(ulong notificationId) => _connectionClosed.Remove(notificationId);
        public void RemoveNotifyPeerConnectionInterrupted(ulong notificationId) => _connectionInterrupted.Remove(notificationId);
        public void RemoveNotifyPeerConnectionEstablished(ulong notificationId) => _connectionEstablished.Remove(notificationId);

        /// <summary>No connection request ever arrives, so there is none to accept.</summary>
        public Result AcceptConnection(ref AcceptConnectionOptions options)
        {
            if (options.LocalUserId == null || options.RemoteUserId == null || options.SocketId == null)
                return Result.InvalidParameters;
            // In the EOS SDK, accepting without a pending request is allowed: it asks the peer to
            // connect and returns Success, whereas this stub returns NotFound once the arguments
            // pass the null checks.
            return Result.NotFound;
        }

        /// <summary>No connection is ever open, so there is none to close.</summary>
        public Result CloseConnection(ref CloseConnectionOptions options)
        {
            if (options.LocalUserId == null || options.RemoteUserId == null)
                return Result.InvalidParameters;
            return Result.NotFound;
        }

        /// <summary>
        /// The peer is never connected: the packet is dropped. With AllowDelayedDelivery the SDK
        /// accepts it for later (Success), otherwise it answers NoConnection.
        /// </summary>
        public Result SendPacket(ref SendPacketOptions options)
        {
            if (options.LocalUserId == null || options.RemoteUserId == null || options.SocketId == null || options.Data.Array == null)
                return Result.InvalidParameters;
            return options.AllowDelayedDelivery ? Result.Success : Result.NoConnection;
        }

        /// <summary>Nothing is ever received: NotFound, with empty outputs.</summary>
        public Result ReceivePacket(ref ReceivePacketOptions options, out ProductUserId outPeerId, out SocketId outSocketId, out byte outChannel, ArraySegment<byte> outData, out uint outBytesWritten)
        {
            outPeerId = null;
            outSocketId = new SocketId();
            outChannel = 0;
            outBytesWritten = 0;
            return options.LocalUserId == null ? Result.InvalidParameters : Result.NotFound;
        }
    }
}
