using CalteRia.GameObject;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia.Scene;
using CalteRia.Context;

namespace CalteRia
{
    /// <summary>
    /// Binary helpers for network sync. Every Read method must consume exactly what its Write
    /// counterpart produced, in the same order.
    /// </summary>
    public static class NetworkHelper
    {
        public static bool DebugNetworkSync = false;

        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Vector3 v)
        {
            // 12 bytes: X, Y, Z as floats.
            bw.Write(v.X);
            bw.Write(v.Y);
            bw.Write(v.Z);
        }

        public static Microsoft.Xna.Framework.Vector3 ReadVector3(this BinaryReader br)
        {
            Microsoft.Xna.Framework.Vector3 v = new Microsoft.Xna.Framework.Vector3();
            v.X = br.ReadSingle();
            v.Y = br.ReadSingle();
            v.Z = br.ReadSingle();
            return v;
        }

        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Vector2 v)
        {
            bw.Write(v.X);
            bw.Write(v.Y);
        }

        public static Microsoft.Xna.Framework.Vector2 ReadVector2(this BinaryReader br)
        {
            Microsoft.Xna.Framework.Vector2 v = new Microsoft.Xna.Framework.Vector2();
            v.X = br.ReadSingle();
            v.Y = br.ReadSingle();
            return v;
        }

        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Rectangle r)
        {
            // 16 bytes: X, Y, Width, Height as ints.
            bw.Write(r.X);
            bw.Write(r.Y);
            bw.Write(r.Width);
            bw.Write(r.Height);
        }

        public static Microsoft.Xna.Framework.Rectangle ReadRectangle(this BinaryReader br)
        {
            int x = br.ReadInt32();
            int y = br.ReadInt32();
            int width = br.ReadInt32();
            int height = br.ReadInt32();

            return new Microsoft.Xna.Framework.Rectangle(x, y, width, height);
        }

        // objects (should) allow networked sync to be defined by the Game Object events
        // object links

        // the object links can be reliably written to a stream and recovered (on the xbox)
        public static void WriteObjectLink(this BinaryWriter writer, GameObject2d obj)
        {
            // 16 bytes. A null object is written as Guid.Empty.
            writer.Write(obj != null ? obj.Id : Guid.Empty);
        }

        public static GameObject2d ReadObjectLink(this BinaryReader reader)
        {
            Guid gid = reader.ReadGuid();
            GameObjectHandle goh = new GameObjectHandle(gid);
            return goh.Object;
        }

        public static void WriteObjectLinks<T>(this BinaryWriter writer, List<T> objs) where T : GameObject2d
        {
            // Count first, then one 16-byte id per object.
            writer.Write(objs.Count);
            foreach (T obj in objs)
                writer.WriteObjectLink(obj);
        }

        public static List<T> ReadObjectLinks<T>(this BinaryReader reader) where T : GameObject2d
        {
            int numGuids = reader.ReadInt32();

            List<T> objs = new List<T>();

            for (int i = 0; i < numGuids; i++)
            {
                // Links that do not resolve to a T are dropped, so the list can be shorter than
                // the written count.
                T obj = reader.ReadObjectLink() as T;
                if (obj != null)
                    objs.Add(obj);
            }

            return objs;
        }

        public static void Write(this BinaryWriter writer, Guid guid)
        {
            writer.Write(guid.ToByteArray());
        }

        public static Guid ReadGuid(this BinaryReader reader)
        {
            // A stream holding fewer than 16 bytes makes the Guid constructor throw.
            return new Guid(reader.ReadBytes(16));
        }

        /// <summary>
        /// Records what ReadGORef decoded, for logging sync errors.
        /// </summary>
        public class GORefInfo
        {
            public bool HasGameObject;
            public bool IsPlayer;
            public bool SenderPlayerError;

            public int? PlayerID;
            public Guid? ID;

            public override string ToString()
            {
                if (HasGameObject)
                {
                    if (SenderPlayerError)
                        return string.Format("IsPlayer={0} SenderPlayerError", IsPlayer);
                    else
                        return string.Format("IsPlayer={0} ID={1}", IsPlayer, IsPlayer ? PlayerID.Value.ToString() : ID.Value.ToString());

                }
                else
                    return string.Format("HasGameObject=FALSE");
            }
        }

        // NOTE: GameObjectReference only works with a server 
        // support it would work if used on the same machines
        public static void WriteGORef(this BinaryWriter bw, GameObject2d go)
        {
            // two cases: 
            //    GameObjectHandle
            //
            //    Player
            //       - players need to be proxied through a client machine (i.e. the "owner")
            //       - or ... we could make player handles store references to their respective machines

            bool hasGo = go != null;
            // Layout: bool hasGo. If true, then a scene byte, bool isPlayer, and then either bool
            // error plus an int unique id, or a 16-byte Guid.
            bw.Write(hasGo);

            if (hasGo)
            {
                // check if player
                bool isPlayer = go is IPlayer;

                // Scene id goes out as one byte, with 0 when the object has no scene.
                bw.Write((byte)(go.Scene != null ? go.Scene.SceneID : 0));
                bw.Write(isPlayer);

                if(isPlayer)
                {
                    IPlayer player = go as IPlayer;
                    bool senderPlayerError = true;
                    if (player != null && player.PInfo != null && player.PInfo.NetInfo != null)
                        senderPlayerError = false;

                    bw.Write(senderPlayerError);
                    // The id is written only when there is no error. The reader skips reading it
                    // in that same case.
                    if (!senderPlayerError)
                        bw.Write(player.PInfo.NetInfo.GetUniqueID());
                }
                else
                {
                    // for reliablity there needs to be a Create and Write network (or direct object) 
                    bw.WriteObjectLink(go);
                }
            }
        }

        // add params to help log sync errors (so we can write out logs if requested)
        public static GameObject2d ReadGORef(this BinaryReader br, GORefInfo info = null)
        {
            // Must mirror WriteGORef field by field. Returns null when the sender flagged an
            // error, or when the scene or player is not found.
            bool hasGo = br.ReadBoolean();

            if (info != null)
                info.HasGameObject = hasGo;

            if (hasGo)
            {
                byte sceneID = br.ReadByte();

                bool isPlayer = br.ReadBoolean();
                if (info != null)
                    info.IsPlayer = isPlayer;

                if (isPlayer)
                {
                    bool senderPlayerError = br.ReadBoolean();

                    if (info != null)
                        info.SenderPlayerError = senderPlayerError;

                    // this case: indicates that the sender had an error
                    if (senderPlayerError)
                        return null;

                    // Reads 4 bytes, matching the int written by GetUniqueID.
                    int playerID = br.ReadInt32();

                    if(info != null)
                        info.PlayerID = playerID;

                    Scene2d sc = ContextManager.Singleton.GetSceneByID(sceneID);
                    if( sc != null )
                    {
                        IPlayer player = sc.GetPlayerByNetInfoUniqueID(playerID);
                        if (player != null)
                            return player as GameObject2d;
                    }
                }
                else
                {
                    // The scene byte is not used here. The handle resolves by Guid alone.
                    Guid objectid = br.ReadGuid();

                    if (info != null)
                        info.ID = objectid;

                    GameObjectHandle goh = new GameObjectHandle(objectid);
                    return goh.Object;
                }
            }

            return null;
        }

        // objects (should) allow networked sync to be defined by the Game Object events
        // object links

        // the object links can be reliably written to a stream and recovered (on the xbox)
        public static void WriteGameObject(BinaryWriter writer, GameObject2d obj, bool forGameSync)
        {
            // With forGameSync, the record starts with an int size that covers itself and
            // everything after it. The stream must be seekable so the size can be patched at the
            // end.
            bool isPlayer = obj is IPlayer;
            // Example: a non-pooled, non-player record with a 10-byte packet is 4+1+1+1+16+1+10 =
            // 34.
            long currPos = writer.BaseStream.Position;

            int sizeToHandleNonCompleteReads = 0;
            if (forGameSync)
            {
                writer.Write(sizeToHandleNonCompleteReads);
            }

            writer.Write((byte)(obj.Scene != null ? obj.Scene.SceneID : 0));
            writer.Write(isPlayer);

            if (isPlayer)
            {
                IPlayer player = obj as IPlayer;
                // -1 is written when the player has no net info.
                writer.Write(player?.PInfo?.NetInfo?.GetUniqueID() ?? -1);

                if (forGameSync)
                {
                    bool hasPlayerInfo = player != null && player.PInfo != null;
                    writer.Write(hasPlayerInfo);

                    if (hasPlayerInfo)
                    {
                        player.PInfo.WritePacket(writer);
                    }
                }
            }
            else
            {
                // for local machines we want to signal if the game object is part of pool
                // if this is a remote machine, then the game object that shows up should pop up as part of it's pool
                if (forGameSync)
                {
                    // Pooled objects also send their filename so the receiver can spawn them from
                    // its pool.
                    writer.Write(obj.PoolObject);

                    if (obj.PoolObject)
                        writer.Write(obj.Filename);
                }

                // for reliablity there needs to be a Create and Write network (or direct object)
                writer.Write(obj.Id);
            }

            if (forGameSync)
                writer.Write(obj.Active);

            obj.WritePacket(writer, forGameSync);

            if (forGameSync)
            {
                long finalPosition = writer.BaseStream.Position;
                sizeToHandleNonCompleteReads = (int)(finalPosition - currPos);
                // Goes back to overwrite the placeholder size, then returns to the end of the
                // record.
                writer.BaseStream.Position = currPos;
                writer.Write(sizeToHandleNonCompleteReads);
                writer.BaseStream.Position = finalPosition;
            }
        }

        /// <summary>
        /// Returns false when the object cannot be found, created or read. With forGameSync, the
        /// stream is always left at the record's end.
        /// </summary>
        public static bool ReadGameObject(BinaryReader reader, bool forGameSync)
        {
            long currPos = reader.BaseStream.Position;
            int sizeToHandleNonCompleteReads = 0;

            if (forGameSync)
            {
                // A size under 4 or past the stream end means the rest of the packet cannot be
                // trusted, so everything left is skipped.
                sizeToHandleNonCompleteReads = reader.ReadInt32();

                // the size has to cover at least itself and must not run past the end of the packet
                if (sizeToHandleNonCompleteReads < sizeof(int) || currPos + sizeToHandleNonCompleteReads > reader.BaseStream.Length)
                {
                    reader.BaseStream.Position = reader.BaseStream.Length;
                    return false;
                }
            }

            // Playerskip could be disabled, but we need to make sure we cover 
            // the code where a remote player instance is created on the remote machine
            bool bPlayerSkip = false;
            byte sceneID = reader.ReadByte();
            bool isPlayer = reader.ReadBoolean();
            GameObject2d netGo = null;

            Scene2d sc = ContextManager.Singleton.GetSceneByID(sceneID);
            // An unknown scene reads nothing more and fails. Without forGameSync there is no size,
            // so the stream stays mid-record.
            if(sc != null)
            {
                if (isPlayer)
                {
                    int playerID = reader.ReadInt32();
                    netGo = sc.GetPlayerByNetInfoUniqueID(playerID) as GameObject2d;

                    // player probably wasn't created yet (or was deleted since), we need to create them and
                    // then read the rest of the data in
                    if (forGameSync)
                    {
                        bool objHasData = reader.ReadBoolean();
                        if (objHasData)
                        {
                            global::CalteRia.System.PlayerInfo playerInfo = global::CalteRia.System.PlayerManager.Singleton.GetPlayerByNetInfo(playerID);

                            Paris.System.Utilities.Assert.Throw(playerInfo != null, "This should never happen; skipping.");
                            if (playerInfo != null)
                            {

                                // for this test, lets assume that the scene is currently being
                                // read -- this may not be true in all cases (if this works, we could just pass
                                // scene info in as well in later versions)
                                playerInfo.ReadPacket(reader);
                                // Spawns the missing player after its info packet is read, then
                                // looks it up again.
                                if (netGo == null)
                                {
                                    sc.SpawnPlayer(playerInfo, false, Microsoft.Xna.Framework.Vector3.Zero, true);

                                    // this will exist now
                                    netGo = sc.GetPlayerByNetInfoUniqueID(playerID) as GameObject2d;
                                }

                                // The local player's own state is not overwritten from the packet.
                                // Its bytes are skipped using the record size.
                                if (playerInfo.IsLocalPlayer)
                                    bPlayerSkip = true;
                            }
                            else
                            {
                                // we also came across an instance where two of our machines had the same ID
                                // this means we were best off skipping (but we also will need a corresponding check in the packet reader)
                                // HOWEVER, this can mean that we have an incorrect church state going forward, but can be cleaned up as
                                // server sends more information..ok
                                bPlayerSkip = true;
                            }
                        }
                    }
                }
                else
                {
                    // for local machines, we need to read the pool flag AND object creation information
                    bool toBePooled = false;
                    string objFilename = null;

                    if(forGameSync)
                    {
                        toBePooled = reader.ReadBoolean();
                        if (toBePooled)
                            objFilename = reader.ReadString();
                    }

                    Guid newGameObjectID = reader.ReadGuid();

                    if(toBePooled)
                    {
                        // remove the standard path
                        if (objFilename.StartsWith(@"2d\Actor2d\"))
                            objFilename = objFilename.Substring(@"2d\Actor2d\".Length);

                        // only content-relative names are spawned from the pool
                        if (IsContentRelativePath(objFilename))
                        {
                            // hardcoded to 0,0,0 for now, but position would read afterwards
                            netGo = GameObjectPoolManager.Singleton.SpawnObject(objFilename, Microsoft.Xna.Framework.Vector3.Zero, newGameObjectID);
                        }
                    }
                    else
                    {
                        // Non-pooled objects must already exist in the scene registry under this
                        // Guid.
                        netGo = sc.Registry.Resolve(newGameObjectID);
                    }
                }
            }

            bool success = true;

            // Objects that are missing, uninitialised or disposed fail without their packet being
            // read.
            if (netGo == null || !netGo.Initialized || netGo.Disposed)
            {
                success = false;
            }
            else
            {
                try
                {
                    if(forGameSync)
                        netGo.Active = reader.ReadBoolean();
                    if (!bPlayerSkip)
                        success = netGo.ReadPacket(reader, forGameSync);
                }
                catch (Exception e)
                {
                    
                    Paris.System.Utilities.Fail.Throw("Caught exception:" + e.Message + "\n" + e.StackTrace);
                    success = false;
                }
            }

            if(forGameSync)
            {
                // there was a case where objects were created BUT the position in memory was wrong 
                // -- playerskip probably fixed this case
                long calculatedEnd = currPos + sizeToHandleNonCompleteReads;
                // A packet that read more or fewer bytes than the sender wrote counts as a
                // failure.
                if(calculatedEnd != reader.BaseStream.Position && !bPlayerSkip)
                {
                    success = false;
                }

                // Repositions to the record end so the next record starts where the sender put it.
                if (!success || bPlayerSkip)
                    reader.BaseStream.Position = currPos + sizeToHandleNonCompleteReads;
            }

            return success;
        }

        /// <summary>
        /// Example: "a/b" passes, while "..\b", "C:\b" and "/b" fail.
        /// </summary>
        private static bool IsContentRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || path.Contains(':'))
                return false;

            return !path.Split('\\', '/').Any(part => part == "..");
        }
    }
}
