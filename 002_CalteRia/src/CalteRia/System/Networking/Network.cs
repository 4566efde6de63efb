/*
 * NetworkChannelID turns a channel name into a byte channel number by scanning the network
 * manager's channel list for a matching name. It caches the found index and channel, and setting a
 * different ID clears that cache. NetworkChannelInfo is the name and channel pair that the scan
 * compares against. VariableDataHelper copies a typed VariableData value into a lobby attribute
 * value.
 */
using System.Xml.Serialization;

namespace CalteRia.System.Networking
{
    [ParisSerializable]
    public class NetworkChannelID : CollectionID
    {
        public NetworkChannelID()
        {

        }

        public NetworkChannelID(string id)
        {
            ID = id;
        }

        private int _index = -1;
        private byte _channel = byte.MaxValue;

        public override string ID
        {
            get
            {
                return base.ID;
            }

            set
            {
                // The cache is reset only when the value really changes, so assigning the same ID
                // keeps the cached lookup.
                if (base.ID != value)
                {
                    _index = -1;
                    _channel = byte.MaxValue;

                    base.ID = value;
                }
            }
        }

        /// <summary>
        /// Returns byte.MaxValue when the ID is empty, the channel list is null or no entry has
        /// that name. In those cases _index stays -1, so the scan runs again on the next call.
        /// After a match, later calls return the cached byte without scanning, and the first entry
        /// with the name wins.
        /// </summary>
        public byte GetChannel()
        {
            if (!IsEmpty)
            {
                if (_index == -1)
                {
                    if (NetworkManagerBase.Singleton.NetworkChannels != null)
                    {
                        for (int i = 0; i < NetworkManagerBase.Singleton.NetworkChannels.Count; ++i)
                        {
                            NetworkChannelInfo nci = NetworkManagerBase.Singleton.NetworkChannels[i];
                            if (nci.Name == ID)
                            {
                                _index = i;
                                _channel = nci.Channel;
                                break;
                            }
                        }
                    }
                }
            }

            return _channel;
        }
    }

    public class NetworkChannelInfo
    {
        public string Name { get; set; } = "";
        public byte Channel { get; set; } = 0;

        public override string ToString()
        {
            return string.Format("[{0}] {1}", Channel, Name);
        }
    }

    public static class VariableDataHelper
    {
        public static Epic.OnlineServices.Lobby.AttributeDataValue AsAttributeDataValue(this VariableData data)
        {
            Epic.OnlineServices.Lobby.AttributeDataValue ret = new Epic.OnlineServices.Lobby.AttributeDataValue();

            // Only these four types set a field; any other type gives back the default-constructed
            // value.
            switch (data.Type)
            {
                case VariableData.VariableType.Bool:
                    ret.AsBool = data.AsBool;
                    break;
                case VariableData.VariableType.Double:
                    ret.AsDouble = data.AsDouble;
                    break;
                case VariableData.VariableType.Int64:
                    ret.AsInt64 = data.AsInt64;
                    break;
                case VariableData.VariableType.String:
                    ret.AsUtf8 = (Epic.OnlineServices.Utf8String)data.AsString;
                    break;
            }
            return ret;
        }
    }


}
