/*
 * Defines message payloads that can cross the network. Each subclass reports a type byte and
 * writes and reads its own fields with BinaryWriter and BinaryReader. On the receiving side,
 * CreateExtraInfo turns a type byte into an empty instance, and that instance's ReadPacket then
 * fills it. A payload's ReadPacket must therefore consume exactly what its WritePacket produced,
 * in the same order. The message system's network path casts its payload to
 * NetworkMessageExtraInfo, so any payload sent over the network must derive from it.
 */
using System.IO;

using CalteRia;
using CalteRia.Messaging;
using CalteRia.System.Networking;

using Microsoft.Xna.Framework;

namespace CalteRia.Messaging
{
    public abstract class NetworkMessageSystemBase
    {
        /// <summary>
        /// Protected and not assigned in this class, so Singleton returns null until a derived
        /// class sets it.
        /// </summary>
        protected static NetworkMessageSystemBase _singleton;        
        public static NetworkMessageSystemBase Singleton { get { return _singleton; } }

        public void Init()
        {
        }

        public void Uninit()
        {
        }

        /// <summary>
        /// Maps a type byte to a new, empty payload for ReadPacket to fill. None and any
        /// unrecognised byte both return null, meaning there is no payload to read. The method is
        /// virtual, so a derived system can handle additional type bytes.
        /// </summary>
        public virtual NetworkMessageExtraInfo CreateExtraInfo(byte extraInfoType)
        {
            switch (extraInfoType)
            {
                case (byte)NetworkMessageExtraInfoType.None: return null;
                case (byte)NetworkMessageExtraInfoType.Integer: return new IntNetworkMessageExtraInfo();
                case (byte)NetworkMessageExtraInfoType.Float: return new FloatNetworkMessageExtraInfo();
                case (byte)NetworkMessageExtraInfoType.Vector2: return new Vector2NetworkMessageExtraInfo();
                case (byte)NetworkMessageExtraInfoType.Vector3: return new Vector3NetworkMessageExtraInfo();
                case (byte)NetworkMessageExtraInfoType.GameObject: return new GameObjectNetworkMessageExtraInfo();
                case (byte)NetworkMessageExtraInfoType.AttackResult: return new AttackResultExtraInfo();
            }

            return null;
        }
    }

    public abstract class NetworkMessageExtraInfo : MessageExtraInfo
    {
        public abstract void WritePacket(BinaryWriter packetWriter);
        public abstract void ReadPacket(BinaryReader packetReader);
        /// <summary>
        /// Identifies the concrete class. It must match the case in CreateExtraInfo that builds the
        /// same class, or the receiver constructs a different type and misreads the stream.
        /// </summary>
        public abstract byte ExtraInfoType { get; }
    }

    public class IntNetworkMessageExtraInfo : NetworkMessageExtraInfo
    {
        public int Value { get; set; }

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.Integer; }
        }
  
        /// <summary>
        /// The parameterless constructor is what CreateExtraInfo uses to build an empty instance
        /// before ReadPacket runs.
        /// </summary>
        public IntNetworkMessageExtraInfo()
        {

        }

        public IntNetworkMessageExtraInfo(int val)
        {
            Value = val;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // BinaryWriter writes an int as 4 little-endian bytes, which ReadInt32 reads back.
            packetWriter.Write(Value);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            Value = packetReader.ReadInt32();
        }
    }

    public class FloatNetworkMessageExtraInfo : NetworkMessageExtraInfo
    {
        public float Value { get; set; }

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.Float; }
        }

        public FloatNetworkMessageExtraInfo()
        {

        }

        public FloatNetworkMessageExtraInfo(float val)
        {
            Value = val;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // Written as a 4-byte IEEE single-precision value and read back with ReadSingle.
            packetWriter.Write(Value);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            Value = packetReader.ReadSingle();
        }
    }

    public class Vector2NetworkMessageExtraInfo : NetworkMessageExtraInfo
    {
        public Microsoft.Xna.Framework.Vector2 Value { get; set; }

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.Vector2; }
        }

        public Vector2NetworkMessageExtraInfo()
        {

        }

        public Vector2NetworkMessageExtraInfo(Vector2 val)
        {
            Value = val;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // The vector encoding is handled by NetworkHelper, and ReadVector2 must consume the
            // same layout that Write produces.
            NetworkHelper.Write(packetWriter, Value);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            Value = NetworkHelper.ReadVector2(packetReader);
        }
    }

    public class Vector3NetworkMessageExtraInfo : NetworkMessageExtraInfo
    {
        public Microsoft.Xna.Framework.Vector3 Value { get; set; }

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.Vector3; }
        }

        public Vector3NetworkMessageExtraInfo()
        {

        }

        public Vector3NetworkMessageExtraInfo(Vector3 val)
        {
            Value = val;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            NetworkHelper.Write(packetWriter, Value);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            Value = NetworkHelper.ReadVector3(packetReader);
        }
    }

    public class GameObjectNetworkMessageExtraInfo : NetworkMessageExtraInfo
    {
        const bool DEBUGMESSAGE = false;

        public GameObject2d GameObject { get; set; }
        /// <summary>
        /// Set only by the value constructor, which stores "NULL" for a null object. Instances
        /// filled by ReadPacket leave this property null.
        /// </summary>
        public string ObjectName { get; private set; } // for debugging

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.GameObject; }
        }

        public GameObjectNetworkMessageExtraInfo()
        {

        }

        public GameObjectNetworkMessageExtraInfo(GameObject2d gameObject)
        {
            GameObject = gameObject;
            ObjectName = gameObject == null ? "NULL" : gameObject.Name;
        }

        public override void WritePacket(BinaryWriter packetWriter)
        {
            // Sends a reference to the object through NetworkHelper rather than its data; the
            // receiver turns the reference back into an object with ReadGORef.
            NetworkHelper.WriteGORef(packetWriter, GameObject);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            GameObject = NetworkHelper.ReadGORef(packetReader);
        }
    }

    public class AttackResultExtraInfo : NetworkMessageExtraInfo
    {
        public Damage.AttackResult Result;//the result of the collision
        public int HPLoss;
        public bool KillingBlow; //did this attack cause the object to die?
        public Microsoft.Xna.Framework.Vector3 Position;
        public bool HorizontalFlipped; //Used for effect

        public override byte ExtraInfoType
        {
            get { return (byte)NetworkMessageExtraInfoType.AttackResult; }
        }

        public AttackResultExtraInfo()
        {
        }

        public AttackResultExtraInfo(Damage.AttackResult attackResult, int hp, bool killingBlow, Microsoft.Xna.Framework.Vector3 position, bool horizontalFlipped)
        {
            Result = attackResult;
            HPLoss = hp;
            KillingBlow = killingBlow;
            Position = position;
            HorizontalFlipped = horizontalFlipped;
        }

        /// <summary>
        /// Wire order: the attack result, HP loss as a 4-byte int, the killing-blow flag as one
        /// byte, the position, then the flipped flag as one byte. ReadPacket reads the fields in
        /// the same order, so adding a field means changing both methods at the same position.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter)
        {
            Result.WritePacket(packetWriter);
            packetWriter.Write(this.HPLoss);
            packetWriter.Write(this.KillingBlow);
            NetworkHelper.Write(packetWriter, Position);
            packetWriter.Write(this.HorizontalFlipped);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            // The attack result is rebuilt from the stream by its own factory method rather than
            // read field by field here.
            Result = Damage.AttackResult.Create(packetReader);
            this.HPLoss = packetReader.ReadInt32();
            this.KillingBlow = packetReader.ReadBoolean();
            Position = NetworkHelper.ReadVector3(packetReader);
            this.HorizontalFlipped = packetReader.ReadBoolean();
        }
    }
}
