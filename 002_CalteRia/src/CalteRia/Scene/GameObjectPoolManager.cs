/*
 * Keeps reusable pools of pre-built game objects, so spawning reuses a disposed object instead of
 * constructing one. Shared pools are keyed by actor template path or by "SceneInstance:" plus a
 * scene object's Guid, and per-player owned pools sit beside them. AddPoolInternal fills pools by
 * building, initializing and parking each object as disposed and inactive. Spawning picks a
 * matching or disposed object, adds it to the active scene, resets and loads it, and can announce
 * it over the network. Shared pools grow on demand, while owned pools can carry Guids derived from
 * a seed. All dictionaries are shared state guarded by one monitor that is skipped entirely in
 * editor mode.
 */
using System;
using System.Collections.Generic;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Data;
using System.Linq;
using CalteRia.Context;
using System.Threading;
using CalteRia.Graphics.Playfield;
using Paris.System;
using CalteRia.System.Networking;
using Paris.System.Utilities;
using CalteRia.System;
using System.Collections;
using Paris.System.Helper;
using System.IO;
using System.Security.Cryptography;
using Paris;
using Microsoft.Xna.Framework;

namespace CalteRia.Scene
{
    public class GameObjectPoolManager
    {
        /// <summary>
        /// Prefix joined to ordinary template names to form the load path; scene-instance keys are
        /// used as paths without it.
        /// </summary>
        public const string ACTOR_ROOT_DIR = @"2d\Actor2d\";

        /// <summary>
        /// Gets the singleton object.
        /// </summary>
        public static GameObjectPoolManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new GameObjectPoolManager();
                }
                return _singleton;
            }
        }
        private static GameObjectPoolManager _singleton;

        public void Init() { }

        public static bool PreloadingStarted => Singleton != null ? (Singleton._poolMaxes != null) : false;

        /// <summary>
        /// Builds every pool recorded in the snapshot taken under the lock and yields each template
        /// name after its pool is built, so a caller can step through loading one pool per
        /// iteration.
        /// </summary>
        public static IEnumerable<string> Preload()
        {
            // get a snapshot of _poolMaxes outside the loop, but inside a lock. We don't want to continue
            // using _poolMaxes as it might be changed later.
            Singleton.AcquireLock();
            Singleton._poolMaxes = new Dictionary<string, int>();
            KeyValuePair<string, int>[] poolMaxes = Singleton._poolMaxes.ToArray();
            Singleton.ReleaseLock();

            foreach (var poolNameAndMax in poolMaxes)
            {         
                Singleton.AddPoolInternal(Singleton._pools, Singleton._poolStack, poolNameAndMax.Key, poolNameAndMax.Value, true);
                yield return poolNameAndMax.Key;
            }
        }

        private object _lock = new object();
        /// <summary>
        /// Monitor.Enter is reentrant, so public methods can hold the lock while calling
        /// AddPoolInternal, which takes it again. Each AcquireLock needs a matching ReleaseLock on
        /// the same thread. In editor mode neither call locks anything.
        /// </summary>
        private void AcquireLock()
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                Monitor.Enter(_lock);
            }
        }

        private void ReleaseLock()
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                Monitor.Exit(_lock);
            }
        }

        /// <summary>
        /// Only scene-instance pools are dropped here; template pools survive. Keys are gathered
        /// first because removing from _pools while enumerating it would throw.
        /// </summary>
        public void Uninit()
        {
            AcquireLock();
            var sceneInstancePools = new List<string>();
            foreach (var pool in _pools)
            {
                if (pool.Key.StartsWith("SceneInstance:"))
                {
                    sceneInstancePools.Add(pool.Key);
                }
            }

            foreach (var key in sceneInstancePools)
            {
                RemovePoolInner(key);
            }
            ReleaseLock();
        }

        public void RemovePool(string actorTemplate)
        {
            AcquireLock();
            RemovePoolInner(actorTemplate);
            ReleaseLock();
        }

        /// <summary>
        /// Pooled objects are uninitialized but not unspawned. The entry is removed from both
        /// _pools and _poolMaxes, so a later SpawnObject of this template recreates the pool with
        /// the default size of five.
        /// </summary>
        private void RemovePoolInner(string actorTemplate)
        {
            List<GameObjectData> data;
            if (_pools.TryGetValue(actorTemplate, out data))
            {
                foreach (var obj in data)
                {
                    obj.GameObject.Uninit();
                }
            }
            _pools.Remove(actorTemplate);
            _poolMaxes.Remove(actorTemplate);
        }

        /// <summary>
        /// Builds only when the pool is missing or holds fewer than poolSize objects, and then
        /// appends poolSize more objects rather than topping up. For example, a pool of 3 asked for
        /// 5 ends with 8.
        /// </summary>
        public void AddPool(string actorTemplate, int poolSize = 1, bool global = true)
        {
            AcquireLock();
            List<GameObjectData> objData;
            if (!_pools.TryGetValue(actorTemplate, out objData) || objData.Count < poolSize)
            {
                AddPoolInternal(_pools, _poolStack, actorTemplate, poolSize, global);
            }
            ReleaseLock();
        }

        /// <summary>
        /// Removes a pool of the given actor type of owned by the given player. 
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="actorTemplate"></param>
        public void RemoveOwnedPool(PlayerInfo owner, string actorTemplate)
        {
            AcquireLock();
            RemoveOwnedPoolInner(owner, actorTemplate);
            ReleaseLock();
        }

        /// <summary>
        /// Each owned object is unspawned before being uninitialized. The owner's dictionary is
        /// kept even when it becomes empty, and _poolMaxes is left untouched.
        /// </summary>
        private void RemoveOwnedPoolInner(PlayerInfo owner, string actorTemplate)
        {
            Dictionary<string, List<GameObjectData>> owned;
            List<GameObjectData> objs = null; 
            if (_ownedPools.TryGetValue(owner, out owned) &&
                owned.TryGetValue(actorTemplate, out objs))
            {
                foreach (var obj in objs)
                {
                    obj.GameObject.Unspawn();
                    obj.GameObject.Uninit();
                }
                owned.Remove(actorTemplate);
            }
        }

        /// <summary>
        /// Adds a pool of the given actor type but owned by the player.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="actorTemplate"></param>
        /// <param name="poolSize"></param>
        /// <param name="guidSeed">If specified, the pooled objects will be assigned a unique guid based
        /// on the given seed. This allows objects to be spawned for the player but matched up with other
        /// spanwed objects (such as ally projectiles) with a one-to-one id match.</param>
        public void AddOwnedPool(PlayerInfo owner, string actorTemplate, int poolSize, int? guidSeed = null)
        {
            if (owner == null) return;
            AcquireLock();
            Dictionary<string, List<GameObjectData>> owned;
            List<GameObjectData> objs = null; 
            
            // create a pool if it doesn't exist, or if it does exist it needs to not be empty. we can only
            // resize the pool if we aren't guaranteeing unique IDs on the objects in it.
            if (!_ownedPools.TryGetValue(owner, out owned) ||
                !owned.TryGetValue(actorTemplate, out objs) || objs.Count < poolSize && guidSeed == null)
            {
                // TryGetValue leaves owned null when the owner is unknown, which is how a first
                // pool for a new owner is detected.
                if (owned == null)
                {
                    owned = new Dictionary<string, List<GameObjectData>>();
                    _ownedPools.Add(owner, owned);
                }
                // Owned pools go into the owner's own dictionary, load without the global content
                // manager and get a "Player<id>" name suffix. They still share _poolStack and
                // _poolMaxes with the shared pools under the same template key.
                AddPoolInternal(owned, _poolStack, actorTemplate, poolSize, false, "Player" + owner.PlayerID);

                if (guidSeed != null)
                {
                    // When the pool was just created, objs is still null from the failed lookup,
                    // so it is fetched again.
                    if (objs == null)
                        owned.TryGetValue(actorTemplate, out objs);

                    // Each object, in list order, gets a Guid made from the MD5 hash of the next
                    // random int from a generator seeded with guidSeed. The same seed therefore
                    // yields the same id sequence, and MD5's 16-byte output exactly fills a Guid.
                    var r = new MersenneTwister(guidSeed.Value);
                    var md5 = MD5.Create();
                    foreach (var obj in objs)
                    {
                        byte[] hash = md5.ComputeHash(BitConverter.GetBytes(ParisMath.GetRandomInt(r)));
                        obj.GameObject.Id = new Guid(hash);
                    }
                }
            }
            else
            {
                // Reached when the owner already has this template's pool and either it is large
                // enough or a seed was given.
                if (objs != null)
                    Fail.Throw("Failed to add owned pool; already exists.");
                else
                    Fail.Throw("Failed to add owned pool; cannot adjust size.");
            }
            ReleaseLock();
        }

        /// <summary>
        /// Appends poolSize freshly built objects to pools[actorTemplate], creating the list if
        /// needed. It builds nothing in editor mode.
        /// </summary>
        private void AddPoolInternal(Dictionary<string, List<GameObjectData>> pools, HashSet<string> poolStack, string actorTemplate, int poolSize, bool global, string nameSuffix = "")
        {
            if (!ContextManager.Singleton.EditorMode)
            {
                AcquireLock();

                // _poolStack holds templates currently being built, so a reentrant or concurrent
                // request for the same template returns at once instead of building it twice.
                if (poolStack.Contains(actorTemplate))
                {
                    ReleaseLock();
                    return;
                }
                poolStack.Add(actorTemplate);
                // we dont want to process any inits yet
                bool newValue = CollisionManager.DisableInvalidate;
                CollisionManager.DisableInvalidate = true;

                List<GameObjectData> objDataList;
                if (!pools.TryGetValue(actorTemplate, out objDataList))
                {
                    objDataList = new List<GameObjectData>();
                    pools[actorTemplate] = objDataList;
                }
                
                // Selects the content manager the objects load through: the global one for shared
                // template pools, and the non-global one when global is false, as for scene
                // instances and owned pools. The old value is restored after the batch.
                bool oldContentValue = ContextManager.Singleton.UseGlobalContentManager;
                ContextManager.Singleton.UseGlobalContentManager = global;

                // The lock is released while objects are constructed and initialized, so other
                // threads can use the manager meanwhile; list additions retake it briefly.
                ReleaseLock();

                for (int i = 0; i < poolSize; ++i)
                {
                    string path;
                    // Scene-instance keys are passed through unchanged as the path; other
                    // templates are resolved under ACTOR_ROOT_DIR.
                    if (actorTemplate.StartsWith("SceneInstance:"))
                    {
                        path = actorTemplate;
                    }
                    else
                    {
                        path = PathManager.NormalizePath(ACTOR_ROOT_DIR + actorTemplate);
                    }

                    try
                    {
                        GameObjectData objData = new GameObjectData(path, false);
                        // Names are "POOLED_", then an optional suffix and underscore, then the
                        // file name without extension, an underscore and the list index padded to
                        // three digits. For example, the third object of template "Enemy\Bat.json"
                        // for player 2 becomes "POOLED_Player2_Bat_002".
                        objData.GameObject.Name = "POOLED_" + (String.IsNullOrEmpty(nameSuffix) ? "" : nameSuffix + "_") + Path.GetFileNameWithoutExtension(actorTemplate) + "_" + objDataList.Count.ToString("D3");
                        objData.GameObject.PoolObject = true;
                        objData.GameObject.Init();
                        // Disposed marks the object as free for SpawnObject and ObjectAvailable.
                        // Because it is initialized now, a spawn only has to reset and load it.
                        objData.GameObject.Disposed = true;
                        objData.GameObject.Active = false;
                        objData.PoolObject = true;
                        objData.Saveable = false;

                        AcquireLock();
                        objDataList.Add(objData);
                        ReleaseLock();
                    }
                    catch (Exception ex)
                    {
                        Fail.Throw("Failed to add object to pool. Exception: " + ex);
                    }
                }

                AcquireLock();
                if (poolStack.Contains(actorTemplate))
                {
                    poolStack.Remove(actorTemplate);
                }

                ContextManager.Singleton.UseGlobalContentManager = oldContentValue;

                // Records the total list size, including objects built by earlier calls.
                // SpawnObject sizes its growth from this value, and owned pools write the same
                // key.
                _poolMaxes[actorTemplate] = objDataList.Count;

                // restore old invalidate behavior.
                CollisionManager.DisableInvalidate = newValue;
                ReleaseLock();
            }
        }

        

        /// <summary>
        /// Adds a special object that is just a clone of the object within the scene. This object still
        /// must be spawned if you want it to exist within the scene.
        /// </summary>
        /// <param name="sceneGameObjectGuid"></param>
        /// <param name="poolSize"></param>
        private void AddSceneInstancePool(Guid sceneGameObjectGuid, int poolSize, int? guidSeed = null)
        {
            var obj = Scene2d.Active.Registry.Resolve(sceneGameObjectGuid);
            if (GameInfoBase.DebugReplication)
                Assert.Throw(obj != null, "Could not find Game Object with ID '{0}' in the scene, so it cannot be added to the pool. Ignoring.", sceneGameObjectGuid);
            if (obj == null)
return;

            // AddPoolInternal uses this key itself as the load path for every pooled object.
            string actorTemplate = "SceneInstance:" + sceneGameObjectGuid;
            // With a seed, an existing pool is refused, so seeded ids are only ever assigned to a
            // freshly built pool.
            if (guidSeed != null)
            {
                List<GameObjectData> objDataList;
                if (_pools.TryGetValue(actorTemplate, out objDataList))
                {
                    Fail.Throw("Failed to add scene instance pool; cannot adjust size with a specified guid seed.");
                    return;
                }
            }
            // AddPool builds only when the pool is missing or too small, and with global false it
            // loads through the non-global content manager.
            AddPool(actorTemplate, poolSize, false);

            if (guidSeed != null)
            {
                List<GameObjectData> objDataList;
                _pools.TryGetValue(actorTemplate, out objDataList);

                // Same seeding scheme as AddOwnedPool: the MD5 of successive random ints from a
                // generator seeded with guidSeed gives reproducible Guids in list order.
                var r = new MersenneTwister(guidSeed.Value);
                var md5 = MD5.Create();
                foreach (var pooled in objDataList)
                {
                    byte[] hash = md5.ComputeHash(BitConverter.GetBytes(ParisMath.GetRandomInt(r)));
                    pooled.GameObject.Id = new Guid(hash);
                }
            }
        }

        /// <summary>
        /// Builds one scene-instance pool per member Guid of the group; members not found in the
        /// active scene are skipped by AddSceneInstancePool.
        /// </summary>
        public void AddInstancedGroupPool(GameObjectGroup templateGroup, int poolSize, int? guidSeed = null)
        {
            if (templateGroup == null)
                return;

            foreach (var info in templateGroup.Members)
            {
                // Each member's seed is offset by a deterministic hash of its Guid string, so one
                // group seed gives every member its own reproducible id sequence.
                if (guidSeed != null)
                    AddSceneInstancePool(info.Key, poolSize, guidSeed.Value + ParisMath.GetDeterministicHashCode(info.Key.ToString()));
                else
                    AddSceneInstancePool(info.Key, poolSize);
            }
        }

        public void AddInstancedGroupPool(GroupID templateGroupID, int poolSize, int? guidSeed = null)
        {
             // GetGroup returns null for an empty ID, which the overload above treats as nothing
             // to do.
             AddInstancedGroupPool(templateGroupID.GetGroup(), poolSize, guidSeed);
        }

        public bool HasPool(string actorTemplate)
        {
            return _pools.ContainsKey(actorTemplate);
        }

        /// <summary>
        /// A pool counts as available when any of its objects is marked Disposed. An unknown
        /// template reports false, and nothing is built here.
        /// </summary>
        public bool ObjectAvailable(string actorTemplate)
        {
            AcquireLock();
            bool available = false;
            List<GameObjectData> objs;
            if (_pools.TryGetValue(actorTemplate, out objs))
            {
                available = false;
                foreach (var data in objs)
                {
                    if (data.GameObject.Disposed)
                    {
                        available = true;
                        break;
                    }
                }
            }
            
            ReleaseLock();
            return available;
        }

        public bool IsPoolObject(GameObject2d obj)
        {
            return false;
        }

        public void SetPooledObjectUniqueId(string actorTemplate, GameObject2d obj, Guid id)
        {
            if (obj.Id == id)
                return;
            
            if (id == Guid.Empty)
            {
                Fail.Throw("Id is Empty.");
                return;
            }

            AcquireLock();

            List<GameObjectData> objs;
            if (_pools.TryGetValue(actorTemplate, out objs))
            {
                if (objs.Find(x => x.GameObject == obj) != null)
                {
                    foreach (var subobj in objs)
                    {
                        if (subobj.GameObject == obj)
                            continue;

                        // If another object in the pool already holds the id, that object is moved
                        // to a fresh random Guid, with an assertion that it is disposed or pending
                        // removal. This keeps ids within the pool distinct.
                        if (subobj.GameObject.Id == id)
                        {
                            Assert.Throw(subobj.GameObject.Disposed || subobj.ShouldBeRemoved, "Trying to set an id that is in use.");
                            subobj.GameObject.Id = Guid.NewGuid();
                            break;
                        }
                    }
                    obj.Id = id;
                }
                else
                {
                    Fail.Throw("Obj not found in pool.");
                }
            }
            else
            {
                Fail.Throw("No matching pool found.");
            }
            ReleaseLock();
        }

        /// <summary>
        /// An object whose Id equals forceGuid is chosen even if it is not disposed; otherwise the
        /// first disposed object is used. If none is free, the pool grows and the call recurses,
        /// and an unknown template gets a new pool of five.
        /// </summary>
        public GameObject2d SpawnObject(string actorTemplate, Vector3 position, Guid forceGuid, bool sendToNetwork, bool reliable, bool global = true)
        {
            AcquireLock();
            GameObject2d result = null;
            List<GameObjectData> objs;
            if (_pools.TryGetValue(actorTemplate, out objs))
            {
                GameObjectData objData = null;

                if (forceGuid != Guid.Empty)
                {
                    foreach (var candidate in objs)
                    {
                        if (candidate.GameObject.Id == forceGuid)
                        {
                            objData = candidate;
                            break;
                        }
                    }
                }

                if (objData == null)
                {
                    foreach (var candidate in objs)
                    {
                        if (candidate.GameObject.Disposed)
                        {
                            objData = candidate;
                            break;
                        }
                    }
                }

                if (objData != null)
                {
                    // With no active scene, nothing is spawned and null is returned.
                    if (Scene2d.Active != null)
                    {
                        GameObject2d obj = objData.GameObject;
                        obj.Scene = Scene2d.Active;
                        // The forced Guid is applied before AddGameObject, so the object enters
                        // the scene under that id.
                        if (obj.Id != forceGuid && forceGuid != Guid.Empty)
                            obj.Id = forceGuid;

                        Scene2d.Active.AddGameObject(objData, true);
                        obj.Disposed = false;
                        obj.InitialPosition = position;
                        obj.StartActive = true;
                        obj.Creator = null;
                        // Pooled objects are normally initialized already by AddPoolInternal; this
                        // covers any that are not. Reset, PostReset and Load then run in that
                        // order before JustSpawned.
                        if (!obj.Initialized)
                            obj.Init();
                        obj.Scene = Scene2d.Active;
                        obj.Reset();
                        obj.PostReset();
                        obj.Load();

                        obj.JustSpawned();

                        // Networking this object?
                        if (sendToNetwork && NetworkManagerBase.Singleton.IsConnected && Scene2d.Active != null)
                        {
                            obj.ForceNetworkSync = true;
                            obj.SendReliable = reliable;
                            NetworkManagerBase.Singleton.PacketMan.Write(
                                (byte)PacketType.ObjectSpawned,
                                new PooledGameObjectInfo(actorTemplate, obj.Id), reliable);
                        }

                        result = obj;
                    }
                }
                else
                {
                    int poolMax;
                    int addSize = 0;
                    if (_poolMaxes.TryGetValue(actorTemplate, out poolMax))
                    {
                        // Growth is a fifth of the last recorded pool size, rounded up: a pool of
                        // 10 grows by 2, and a pool of 3 grows by ceil(0.6) = 1. Templates with no
                        // recorded size grow by 2.
                        addSize = (int)(Math.Ceiling(poolMax * 0.2f));
                    }
                    else
                    {
                        addSize = 2;
                    }

                    AddPoolInternal(_pools, _poolStack, actorTemplate, addSize, global, "");
                    // The recursive call picks one of the new disposed objects; it always passes
                    // global as true.
                    result = SpawnObject(actorTemplate, position, forceGuid, sendToNetwork, reliable, true);
                }
            }
            else
            {
                // In editor mode AddPoolInternal builds nothing, so the recursive spawn is skipped
                // and null is returned.
                AddPoolInternal(_pools, _poolStack, actorTemplate, 5, global, "");

                if (!ContextManager.Singleton.EditorMode)
                {
                    result = SpawnObject(actorTemplate, position, forceGuid, sendToNetwork, reliable, true);
                }
            }
            ReleaseLock();

            return result;
        }

        public GameObject2d SpawnObject(string actorTemplate, Vector3 position, Guid forceGuid)
        {
            return SpawnObject(actorTemplate, position, forceGuid, false, false, true);
        }

        public GameObject2d SpawnObject(string actorTemplate, Vector3 position, bool sendToNetwork = false, bool reliable = false, bool global = true)
        {
            return SpawnObject(actorTemplate, position, Guid.Empty, sendToNetwork, reliable, global);
        }

        public GameObject2d SpawnOwnedObject(PlayerInfo owner, string actorTemplate, Vector3 position, Guid matchingGuid)
        {
            return SpawnOwnedObject(owner, actorTemplate, position, matchingGuid, false, false);
        }

        /// <summary>
        /// Owned spawns never grow the pool. With a matchingGuid, only the object with that id is
        /// accepted and there is no fallback to a free one; otherwise the first disposed object is
        /// used. A miss is reported through Fail.Throw.
        /// </summary>
        public GameObject2d SpawnOwnedObject(PlayerInfo owner, string actorTemplate, Vector3 position, Guid matchingGuid, bool sendToNetwork, bool reliable)
        {
            if (owner == null) return null;
            AcquireLock();
            GameObject2d result = null;
            Dictionary<string, List<GameObjectData>> owned;
            List<GameObjectData> objs;
            if (_ownedPools.TryGetValue(owner, out owned) &&
                owned.TryGetValue(actorTemplate, out objs))
            {
                GameObjectData objData = null;
                if (matchingGuid != Guid.Empty)
                {
                    foreach (var candidate in objs)
                    {
                        if (candidate.GameObject.Id == matchingGuid)
                        {
                            objData = candidate;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var candidate in objs)
                    {
                        if (candidate.GameObject.Disposed)
                        {
                            objData = candidate;
                            break;
                        }
                    }
                }

                if (objData != null)
                {
                    GameObject2d obj = objData.GameObject;

                    obj.Scene = Scene2d.Active;
                    // Unlike SpawnObject, this path does not check for an active scene and never
                    // calls Init, relying on the objects initialized when the owned pool was
                    // built.
                    Scene2d.Active.AddGameObject(objData, true);

                    obj.Disposed = false;
                    obj.InitialPosition = position;
                    obj.StartActive = true;
                    obj.Creator = null;
                    obj.Reset();
                    obj.PostReset();
                    obj.Load();

                    obj.JustSpawned();

                    // Networking this object?
                    if (sendToNetwork && NetworkManagerBase.Singleton.IsConnected && Scene2d.Active != null)
                    {
                        obj.ForceNetworkSync = true;
                        obj.SendReliable = reliable;
                        NetworkManagerBase.Singleton.PacketMan.Write(
                            (byte)PacketType.ObjectSpawned,
                            new PooledGameObjectInfo(actorTemplate, obj.Id), reliable);
                    }

                    result = obj;
                }
                else
                {
                    if (matchingGuid == Guid.Empty)
                        Fail.Throw("Object '{0}' for owner ID={1} could not find available object, pool is too small and cannot be resized (size={2}.",
                            actorTemplate, owner.PlayerID, objs.Count);
                    else
                        Fail.Throw("Object '{0}' for owner ID={1} could not locate object with guid={2}, pool seems out of sync or using wrong pool.",
                            actorTemplate, owner.PlayerID, matchingGuid);
                }
            }
            else
            {
                Fail.Throw("Object '{0}' for owner ID={1} is missing a pool, please add an owned pool for this type of actor.",
                    actorTemplate, owner.PlayerID);
            }
            
            ReleaseLock();
            return result;
        }

        /// <summary>
        /// Spawns an instance of the given game object, and places it at the given position within the 
        /// current scene.
        /// </summary>
        /// <param name="sceneGameObjectGuid"></param>
        /// <param name="position"></param>
        /// <param name="sendToNetwork"></param>
        /// <param name="reliable"></param>
        /// <returns></returns>
        public GameObject2d SpawnSceneInstance(Guid sceneGameObjectGuid, Vector3 position, bool sendToNetwork = false, bool reliable = false)
        {
            // A Guid missing from the active scene yields null; the assertion fires only when
            // DebugReplication is on.
            var obj = Scene2d.Active.Registry.Resolve(sceneGameObjectGuid);
            if (GameInfoBase.DebugReplication)
                Assert.Throw(obj != null, "Could not find Game Object with ID '{0}' in the scene, so it cannot be used to spawn with. Ignoring.", sceneGameObjectGuid);
            if (obj == null)
            {
                return null;
            }

            // Scene instances always spawn with global false. A first spawn without an earlier
            // AddSceneInstancePool creates a pool of five under the "SceneInstance:" key.
            return SpawnObject("SceneInstance:" + sceneGameObjectGuid, position, sendToNetwork, reliable, false);
        }

        public GameObject2d SpawnSceneInstance(GameObject2d sceneGameObject, bool sendToNetwork = false, bool reliable = false)
        {
            // The scene object's own InitialPosition is reused, so the instance appears where the
            // template object was placed.
            return SpawnSceneInstance(sceneGameObject.Id, sceneGameObject.InitialPosition, sendToNetwork, reliable);
        }

        /// <summary>
        /// Spawns one scene instance per group member, each at that member's initial position, and
        /// appends successful spawns to spawnResults when it is given. Unresolved members and
        /// failed spawns are asserted on and then skipped.
        /// </summary>
        public void SpawnInstancedGroup(GameObjectGroup templateGroup, List<GameObject2d> spawnResults = null, bool sendToNetwork = false, bool reliable = false)
        {
            Assert.Throw(templateGroup != null, "Must a valid group.");
            if (templateGroup == null)
                return;

            foreach (var info in templateGroup.Members)
            {
                var template = Scene2d.Active.Registry.Resolve(info.Key);
                Assert.Throw(template != null, $"Could not resolve {info}.");
                if (template != null)
                {
                    var spawned = SpawnSceneInstance(template, sendToNetwork, reliable);
                    Assert.Throw(spawned != null, $"Could not spawn {template}.");
                    if (spawnResults != null && spawned != null)
                    {
                        spawnResults.Add(spawned);
                    }
                }
            }
        }

        public void SpawnInstancedGroup(GroupID templateGroupID, List<GameObject2d> spawnResults = null, bool sendToNetwork = false, bool reliable = false)
        {
            SpawnInstancedGroup(templateGroupID.GetGroup(), spawnResults, sendToNetwork, reliable);
        }

        /// <summary>
        /// Total size per template as last recorded by AddPoolInternal, used to size growth. It is
        /// keyed by template string only, so owned pools share entries with shared pools.
        /// </summary>
        private Dictionary<string, int> _poolMaxes = new Dictionary<string, int>();
        /// <summary>
        /// Shared pools, keyed by template path or by "SceneInstance:" plus a Guid.
        /// </summary>
        private Dictionary<string, List<GameObjectData>> _pools = 
            new Dictionary<string, List<GameObjectData>>();
        /// <summary>
        /// Per-player pools, keyed by owner and then by template; SpawnObject never reads these.
        /// </summary>
        private Dictionary<PlayerInfo, Dictionary<string, List<GameObjectData>>> _ownedPools = 
            new Dictionary<PlayerInfo, Dictionary<string, List<GameObjectData>>>();
        /// <summary>
        /// Templates whose pools are currently being built, used to stop nested or parallel builds
        /// of the same pool.
        /// </summary>
        private HashSet<string> _poolStack = new HashSet<string>();
    }
}
