/*
 * Replicates a spawn from an object pool: the writer sends the actor template name and a Guid, and
 * the reader spawns an object from GameObjectPoolManager with that same Guid, so both sides share
 * one object ID. When no object can be spawned, Fail.Throw reports whether the pool was exhausted
 * or missing. The packet is channel-sensitive, so spawns from another channel are skipped.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Paris.System.Utilities;
using CalteRia.Scene;

namespace CalteRia.System.Networking
{
    public struct PooledGameObjectInfo
    {
        public PooledGameObjectInfo(string actorTemplate, Guid objectID)
        {
            ActorTemplate = actorTemplate;
            ObjectID = objectID;
        }

        public string ActorTemplate { get; private set; }
        public Guid ObjectID { get; private set; }
    }

        internal class PacketObjectSpawned : PacketBase
        {
            public override bool IsChannelSensitive { get { return true; } }

            private static byte[] GuidBytesBuffer = new byte[16];

            public override void Write(BinaryWriter packetWriter, object data)
            {
                base.Write(packetWriter, data);

                var poolInfo = (PooledGameObjectInfo)data;
                packetWriter.Write(poolInfo.ActorTemplate);
                NetworkHelper.Write(packetWriter, poolInfo.ObjectID);
            }

            public override bool Read(BinaryReader packetReader)
            {
                var actorTemplate = packetReader.ReadString();
                var objectID = NetworkHelper.ReadGuid(packetReader);

                if (GameObjectPoolManager.Singleton.ObjectAvailable(actorTemplate))
                {
                    // The object is spawned at Vector3.Zero because the packet carries no
                    // position.
                    GameObjectPoolManager.Singleton.SpawnObject(actorTemplate, Vector3.Zero, objectID);
                }
                else
                {

                    // HasPool tells an exhausted pool apart from a template that has no pool at
                    // all.
                    if (GameObjectPoolManager.Singleton.HasPool(actorTemplate))
                        Fail.Throw("PacketObjectSpawned.Read could not find available object in pool to spawn '{0}'; aborted.", actorTemplate);
                    else
                        Fail.Throw("PacketObjectSpawned.Read could not find pool to spawn '{0}'; aborted.", actorTemplate);
                }
                // Returns true after both branches, so the manager treats the bytes as consumed
                // either way.
                return true;
            }
        }
}
