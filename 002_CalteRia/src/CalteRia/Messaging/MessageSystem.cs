using System;
using System.Collections.Generic;
using System.Linq;

using CalteRia.System.Networking;

namespace CalteRia.Messaging
{
    public class MessageSystem
    {
        /// <summary>
        /// A network send that was put off because packet slot 8 was busy.
        /// SendQueuedNetworkMessages replays it later.
        /// </summary>
        private struct DelayedNetworkMessage
        {
            public DelayedNetworkMessage(ParisObject sender, ParisObject recipient, int messageType, MessageExtraInfo param, bool reliable)
            {
                this.Sender = sender;
                this.Recipient = recipient;
                this.MessageType = messageType;
                this.Param = param;
                this.Reliable = reliable;
            }

            public ParisObject Sender { get; private set; }
            public ParisObject Recipient { get; private set; }
            public int MessageType { get; private set; }
            public MessageExtraInfo Param { get; private set; }
            public bool Reliable { get; private set; }
        }

        #region Singleton
        private static MessageSystem _singleton;
        /// <summary>
        /// The getter builds an instance only so the constructor can assign _singleton.
        /// Constructing any later MessageSystem replaces the singleton.
        /// </summary>
        public static MessageSystem Singleton { get { if (_singleton == null) new MessageSystem(); return _singleton; } }
        #endregion

        /// <summary>
        /// Indexed by message type, and each inner list holds that type's subscribers. Link grows
        /// the outer list on demand, so a type that was never linked may have no entry.
        /// </summary>
        private List<List<ParisObject>> _links = new List<List<ParisObject>>();
        private Queue<DelayedNetworkMessage> _delayedMessages = new Queue<DelayedNetworkMessage>();

        public MessageSystem()
        {
            _singleton = this;
        }

        /// <summary>
        /// Drains the queue once. Replays pass dumpPacketIfInUse, so a message is dropped rather
        /// than queued again if slot 8 is still busy, which means this loop always ends.
        /// </summary>
        public void SendQueuedNetworkMessages()
        {
            while (_delayedMessages.Count > 0)
            {
                DelayedNetworkMessage delayedMessage = _delayedMessages.Dequeue();
                SendOverNetwork(delayedMessage.Sender, delayedMessage.Recipient, delayedMessage.MessageType, delayedMessage.Param, delayedMessage.Reliable, true);
            }
        }

        /// <summary>
        /// Sends a message to all objects linked to a particular message type.
        /// </summary>
        /// <param name="sender">The ParisObject sending the object. Null if none.</param>
        /// <param name="messageType">The message type. See MessageTypes.cs for constants.</param>
        /// <param name="param">The parameter info for this message.</param>
        public void SendMessage(ParisObject sender, int messageType, MessageExtraInfo param = null, bool sendOverNetwork = false, bool reliable = true)
        {
            // Notify all objects
            if (messageType < _links.Count)
            {
                // Go in reverse order so the most recent objects get the message first
                for (int i = _links[messageType].Count - 1; i >= 0; --i)
                {
                    // Walking backwards also lets a handler unlink itself without the remaining
                    // subscribers being skipped.
                    ParisObject obj = _links[messageType][i];

                    // Objects without focus are skipped but stay linked, so they receive messages
                    // again once focused.
                    if (!obj.HasFocus)
                        continue;

                    // Don't send messages to objects being removed
                    if (obj is GameObject2d && ((GameObject2d)obj).Disposed)
                        continue;

                    // Each object gets its own chance to filter before handling.
                    if (obj.ShouldProcessMessage(sender, messageType, param))
                        obj.ProcessMessage(sender, messageType, param);
                }
            }

            // Handle new GameContexts
            if (Context.ContextManager.Singleton != null)
                Context.ContextManager.Singleton.ProcessMessage(sender, messageType, param);
            // GameInfoBase may be absent, but AchievementManagerBase.Singleton is dereferenced
            // directly and must exist before any message is sent.
            Data.GameInfoBase.Singleton?.ProcessMessage(sender, messageType, param);
            System.Achievements.AchievementManagerBase.Singleton.ProcessMessage(sender, messageType, param);

            // Local delivery always happens first. A null recipient on the network side means a
            // broadcast.
            if (sendOverNetwork && NetworkManagerBase.Singleton.IsConnected)
                SendOverNetwork(sender, null, messageType, param, reliable);
        }

        /// <summary>
        /// Direct delivery skips the focus, Disposed and ShouldProcessMessage checks that
        /// SendMessage applies. A null or uninitialized recipient gets nothing, and nothing goes
        /// over the network either.
        /// </summary>
        public void SendMessageTo(ParisObject sender, ParisObject recipient, int messageType, MessageExtraInfo param = null, bool sendOverNetwork = false, bool reliable = true)
        {
            if (recipient != null)
            {
                if (recipient.Initialized)
                {
                    recipient.ProcessMessage(sender, messageType, param);

                    if (sendOverNetwork && NetworkManagerBase.Singleton.IsConnected)
                        SendOverNetwork(sender, recipient, messageType, param, reliable);
                }
            }
        }

        /// <summary>
        /// param must be null or a NetworkMessageExtraInfo, because the cast below throws for any
        /// other MessageExtraInfo subclass.
        /// </summary>
        private void SendOverNetwork(ParisObject sender, ParisObject recipient, int messageType, MessageExtraInfo param, bool reliable, bool dumpPacketIfInUse = false)
        {
            if (NetworkManagerBase.Singleton.PacketMan.PacketReadWriters[8].InUse)
            {
                if (dumpPacketIfInUse) 
                    return;

                _delayedMessages.Enqueue(new DelayedNetworkMessage(sender, recipient, messageType, param, reliable));
            }
            else
            {
                // A sender that is not a GameObject2d is sent as null, whereas such a recipient
                // cancels the send.
                GameObject2d gameObjSender = sender as GameObject2d;
                GameObject2d gameObjRecipient = recipient as GameObject2d;

                if (recipient != null && gameObjRecipient == null)
                {
                    // can't send non-gameobject2d recipients to the network.
                    return;
                }

                NetworkManagerBase.Singleton.PacketMan.Write(8, new PacketMessageInfo(gameObjSender, gameObjRecipient, messageType, (NetworkMessageExtraInfo)param), reliable, null);
            }
        }

        /// <summary>
        /// Messages will be sent to the associated ParisObject parameter
        /// </summary>
        /// <param name="messageType">The message type. See MessageTypes.cs for constants.</param>
        /// <param name="obj">The object being attached to receive the message.</param>
        public void Link(int messageType, ParisObject obj)
        {
            while (messageType >= _links.Count)
            {
                _links.Add(new List<ParisObject>());
            }
            // Duplicates are allowed, so linking the same object twice delivers each message to it
            // twice.
            _links[messageType].Add(obj);
        }

        /// <summary>
        /// The object will no longer received messages of the associated type.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="obj"></param>
        public void Unlink(int messageType, ParisObject obj)
        {
            if (messageType < _links.Count)
            {
                // Remove drops one occurrence per call, so repeat until it fails to clear
                // duplicates left by repeated Link calls.
                while (_links[messageType].Remove(obj)) { }
            }
        }

        /// <summary>
        /// No longer send any messages to this object
        /// </summary>
        /// <param name="obj"></param>
        public void UnlinkAll(ParisObject obj)
        {
            for (int i = 0; i < _links.Count; ++i) Unlink(i, obj);
        }

        public bool HasMessageLink(ParisObject obj)
        {
            for (int i = 0; i < _links.Count; ++i)
            {
                if (_links[i].Contains(obj))
                    return true;
            }
            return false;
        }
    }
}
