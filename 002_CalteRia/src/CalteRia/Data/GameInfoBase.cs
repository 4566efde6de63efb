/*
 * Abstract base for a game's mode-specific information. It combines process-wide static debug
 * flags, fake delays and asset-pack paths with abstract network serialization pairs for joining,
 * syncing and refreshing game info, plus a scene reset hook. Virtual hooks for messages, joining,
 * DLC flags and message names have default bodies that derived games may override. Singleton
 * returns the protected static field, so only derived classes can set it.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Game.Data;
using CalteRia.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalteRia.Data
{
    public abstract class GameInfoBase
    {
        protected static GameInfoBase _singleton = null;

        public static bool DebugMinimalAsserts = false;
        public static bool DebugReplication = false;
        public static bool DebugFSM = false;
        public static bool DebugPackets = false;
        public static bool DebugObjectLifeCycle = false;
        public static bool DebugMusic = false;
        public static bool DebugAnims = false;

        public static float FakeSyncDelay { get; set; } = 0.0f;
        public static float FakeRoomExitDelay { get; set; } = 0.0f;

        public static List<String> DebugAssetPackPaths { get; set; } = new List<String>();

        //
        // Every custom game should have one unique identifier for game information case.
        // 
        public abstract String GameModeName { get; }

        //
        // Data loaded in memory throughout all levels. References to actors and data
        // kept in memory should be null at the scene reset to make sure unreferenced
        // data are removed from memory.
        //
        public abstract void SceneReset();

        /// <summary>
        /// Each Write method has a matching Read returning Boolean, and a reader must consume
        /// fields in the same order its writer emitted them on the stream.
        /// </summary>
        public abstract void WriteJoinGame(BinaryWriter packetWriter);
        public abstract Boolean ReadJoinGame(BinaryReader packetReader);

        public abstract void WriteNetworkGameSync(BinaryWriter packetWriter);
        public abstract Boolean ReadNetworkGameSync(BinaryReader packetReader);

        public abstract void WriteRefreshGameInfo(BinaryWriter packetWriter);
        public abstract Boolean ReadRefreshGameInfo(BinaryReader packetReader);

		/// <summary>
		/// An instance property, so each GameInfoBase instance holds its own difficulty, starting
		/// at Normal.
		/// </summary>
		public Difficulty DifficultySetting { get; set; } = Difficulty.Normal;

		public static GameInfoBase Singleton
        {
            get { return _singleton; }
        }

        public virtual Boolean IsLevelStartCutsceneDisabled => false;

		public virtual void ProcessMessage(ParisObject sender, Int32 messageType, MessageExtraInfo param)
		{

		}

        public virtual void JoinNetworkGame()
        {
        }

        /// <summary>
        /// The base reports the None requirement as an integer.
        /// </summary>
        public virtual Int32 GetDLCRequirementFlags()
        {
            return (Int32)GameRequirements.None;
        }

        /// <summary>
        /// Values from 0 up to but excluding MessageType.Count map to the enum name plus the
        /// number; anything else, such as -1, yields "UNKNOWN MESSAGE (-1)".
        /// </summary>
        public virtual String GetMessageTypeString(int messageType)
        {
            if (messageType >= 0 && messageType < (Int32)MessageType.Count)
            {
                return "MessageType." + ((MessageType)messageType).ToString() + " (" + messageType.ToString() + ")";
            }
            else
            {
                return "UNKNOWN MESSAGE (" + messageType.ToString() + ")";
            }
        }
    }
}
