using System.IO;
using CalteRia.Messaging;

namespace CalteRia
{
    /// <summary>
    /// This is the most basic objects that all classes should be inheriting from.
    /// All object are required to be paris serializable.
    /// 
    /// As this class is required to provided an empty constructor for deserialization, it
    /// will provide a Init function to be called after de-serilaization as a replacement
    /// for the constructor that does the initialization task.
    /// </summary>
	[ParisSerializable]
    public class ParisObject
    {
        /// <summary>
        /// Stream position of the size slot reserved by BeginWrite; EndWrite seeks back here to
        /// fill it in.
        /// </summary>
        private int _dataStartPos = 0;          // Position to return to when writing the size value.
        protected int _dataSize = 0;            // size of data in compact mode. Used in serialization.
        public byte[] SerializedData = null;   // Compressed version of object's data.

        /// <summary>
        /// Scope in force when this object was read; EndRead reapplies it when rebuilding
        /// SerializedData.
        /// </summary>
        public GameObjectAttributes.PropertyScope SavedDataScope = GameObjectAttributes.PropertyScope.All;

        /// <summary>
        /// Static and shared by every ParisObject. EndRead swaps it for the duration of one rebuild
        /// and then restores it.
        /// </summary>
        private static GameObjectAttributes.PropertyScope _serializingScope = GameObjectAttributes.PropertyScope.All;

        public static GameObjectAttributes.PropertyScope SerializingScope
        {
            get { return _serializingScope; }
            set { _serializingScope = value; }
        }

        private bool _hasFocus = true;

        public bool HasFocus
        {
            get { return _hasFocus; }
        }

        private bool isPoolObject = false;

        public bool PoolObject
        {
            get { return isPoolObject; }
            set { isPoolObject = value; }
        }

        public bool Initialized { get; private set; } = false;

        /// <summary>
        /// At startup, an assembler will call the init on each object, so you can register any special message
        /// types the object might need.
        /// </summary>
        public virtual void Init()
        { 
            _hasFocus = true;
            Initialized = true;

            // Pool objects link their messages in Reset instead, so they link on every reuse
            // rather than once at Init.
            if (!PoolObject)
                AddMessageLinks();
        }

        public virtual void Reset()
        {
            _hasFocus = true;

            if (PoolObject)
                AddMessageLinks();
        }

        /// <summary>
        /// Implement this function in any object to link message types to the handling object 
        /// </summary>
		protected virtual void AddMessageLinks()
        {
        }

        /// <summary>
        /// Uninitializes the ParisObject, this will un-link all messages
        /// and set the Initialized flag to false.
        /// </summary>
        public virtual void Uninit()
        {
            // Unlinks every message type and drops the cached data, so the next EndRead rebuilds
            // SerializedData.
            UnlinkAllMessages();
            SerializedData = null;

            Initialized = false;
        }

        /// <summary>
        /// SendMessage - sends the given message to the given recipient. This is the most
        /// common version.
        /// </summary>
        protected void SendMessage(ParisObject recipient, int messageType, MessageExtraInfo param = null)
        {
            SendMessage(recipient, messageType, param, false, false);
        }

        /// <summary>
        /// SendMessage - sends the given message to the given recipient. This version
        /// allows you to specify that the recipient is not in the simulation 
        /// (e.g. GUI, audio, etc.) - and so it can be sent immediately.
        /// </summary>
        protected void SendMessage(ParisObject recipient, int messageType,
            MessageExtraInfo param, bool sendOverNetwork, bool reliable = true)
        {
            MessageSystem.Singleton.SendMessageTo(this, recipient, messageType, param, sendOverNetwork, reliable);
        }

        /// <summary>
        /// SendMessageAll - sends the given message to anyone who subscribed to it. This is the 
        /// most common version.
        /// </summary>
        protected void SendMessageAll(int messageType, MessageExtraInfo param = null)
        {
            MessageSystem.Singleton.SendMessage(this, messageType, param, false, false);
        }

        /// <summary>
        /// SendMessage - sends the given message to any subscriber.
        /// This version allows you to specify that the recipient is not in the 
        /// simulation (e.g. GUI, audio, etc.) - and so it can be sent immediately.
        /// </summary>
        protected void SendMessageAll(int messageType,
            MessageExtraInfo param, bool sendOverNetwork, bool reliable = true)
        {
            MessageSystem.Singleton.SendMessage(this, messageType, param, sendOverNetwork, reliable);
        }

        /// <summary>
        /// Determines whether a message should be processed.  
        /// This is done *before* the message is popped off the queue or actioned.
        /// It allows a client to, for example, only listen if absolutely everyone has reported
        /// in as far as they can tell.
        /// </summary>
        /// <returns>
        /// True if this message should be processed, otherwise false.
        /// </returns>
        public virtual bool ShouldProcessMessage(ParisObject sender, int messageType,
            MessageExtraInfo param)
        {
            return true;      // default to always processing messages.
        }

        /// <summary>
        /// ProcessMessage - this is the default processing function. Note that the order in which messages
        /// are received will change, since DispatchMessages uses the priority queue
        /// </summary>
		public virtual void ProcessMessage(ParisObject sender, int messageType,
            MessageExtraInfo param)
        {
        }

        /// <summary>
        /// LinkMessage - links a message type so that it will be delivered 
        /// </summary>
        protected void LinkMessage(int messageType)
        {
            MessageSystem.Singleton.Link(messageType, this);
        }

        /// <summary>
        /// UnlinkMessage - unlinks a message so it isn't delivered. Note that there's
        /// no equivalent to send message here, since its assumed that messages
        /// have a data type already associated with them.
        /// </summary>
        protected void UnlinkMessage(int messageType)
        {
            MessageSystem.Singleton.Unlink(messageType, this);
        }

        /// <summary>
        /// UnlinkAllMessages - unlinks this object from all messages.
        /// </summary>
        protected void UnlinkAllMessages()
        {
            MessageSystem.Singleton.UnlinkAll(this);
        }

        /// <summary>
        /// Regains focus for the user.
        /// </summary>
        public virtual void RegainFocus()
        {
            _hasFocus = true;
        }

        public virtual void PostRegainFocus()
        {
        }

        /// <summary>
        /// Loses focus for the user.
        /// </summary>
        public virtual void LoseFocus()
        {
            _hasFocus = false;
        }

        /////
        // Serialization
        /////

        public void BeginRead(BinaryReader reader)
        {
            // Starts from the current global scope; read code running after this may overwrite it
            // with the stored scope.
            SavedDataScope = SerializingScope;      // default, but override when read
            // Reads the value EndWrite stored, which counts the 4-byte size field itself as well
            // as the payload.
            _dataSize = reader.ReadInt32();
        }

        public void EndRead(BinaryReader reader)
        {
            // Built only once per object; a non-null array is kept as is until Uninit clears it.
            if (SerializedData == null)
            {
                // The MemoryStream wraps this fixed array and cannot grow, so writing more than
                // _dataSize bytes throws NotSupportedException.
                SerializedData = new byte[_dataSize];
                // A stored size of zero leaves an empty array and writes nothing.
                if (_dataSize > 0)
                {
                    GameObjectAttributes.PropertyScope oldScope = ParisObject.SerializingScope;
                    // The read-writer consults the global scope, so it must see the scope saved at
                    // read time, not the caller's.
                    ParisObject.SerializingScope = SavedDataScope;
                    using (var writer = new BinaryWriter(new MemoryStream(SerializedData)))
                    {
                        BinaryReadWriter readWriter = BinaryContentManager.Singleton.FindReadWriterForClassType(this.GetType());
                        readWriter.Write(writer, this, false);
                        readWriter.EndWrite(writer, this);
                    }
                    ParisObject.SerializingScope = oldScope;
                }
            }
        }


        /// <summary>
        /// BeginWrite - remembers the current position and reserves room for the data size,
        /// which EndWrite fills in.
        /// </summary>
		public void BeginWrite(BinaryWriter writer)
        {
            _dataStartPos = (int) writer.BaseStream.Position;
            // Placeholder only; EndWrite overwrites these four bytes with the real size.
            writer.Write(_dataSize);
        }

        public void EndWrite(BinaryWriter writer)
        {
            var newPos = (int)writer.BaseStream.Position;
            // Includes the size field. If the slot starts at 100 and 20 bytes of data follow,
            // newPos is 124 and size is 24.
            int size = newPos - _dataStartPos;

            writer.BaseStream.Position = _dataStartPos;
            writer.Write(size);

            // Returns to the end of this object's data so later writes append after it. This needs
            // a seekable stream.
            writer.BaseStream.Position = _dataStartPos + size;
        }

    }
}
