/*
 * Maps Guids to game objects in a concurrent dictionary and hands out ids on registration.
 * Register keeps an object's own Id when it is free and reuses it when its holder is disposed.
 * Otherwise it draws a new Guid, and in each case it returns the result through obtainedId.
 * Resolve and ResolveAs look objects up by id.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CalteRia.System.Attributes;
using CalteRia.Scene;
using CalteRia.Graphics;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Playfield;

namespace CalteRia.GameObject
{
    public sealed class GameObjectRegistry
    {
        ConcurrentDictionary<Guid, GameObject2d> objects;

        public int ObjectCount => objects.Count;

        public GameObjectRegistry()
        {
            objects = new ConcurrentDictionary<Guid, GameObject2d>();
        }

        public void ClearAll()
        {
            objects.Clear();
        }

        public void PrintRegistryContent()
        {
        }

        /// <summary>
        /// Matches the exact runtime type only, so subclasses are not returned.
        /// </summary>
        public IEnumerable<GameObject2d> GetObjectOfType(Type type)
        {
            return objects.Values
                .Where(x => x != null && x.GetType() == type)
                .Select(x => x);
        }

        public void Register(GameObject2d obj, out Guid obtainedId)
        {
            // The chosen id is only reported through obtainedId; nothing here writes it back to
            // obj.
            obtainedId = obj.Id;
            if(obtainedId == Guid.Empty)
            {
                obtainedId = GuidHelper.NewGuid();
            }
            
            if (objects.TryGetValue(obtainedId, out GameObject2d existingObj))
            {
                // Registering the same object again under its id changes nothing.
                if (existingObj != obj)
                {
                    if (existingObj != null)
                    {
                        GameObject2d other = existingObj as GameObject2d;
                        // A disposed holder is removed and passed Guid.Empty, so the new object
                        // takes the id; a live holder keeps it, and the new object gets a fresh
                        // Guid.
                        if (other.Disposed)
                        {
                            Unregister(other);
                            other.Register(Guid.Empty);
                            objects.TryAdd(obtainedId, obj);
                        } 
                        else
                        {
                            obtainedId = GuidHelper.NewGuid();
                            objects.TryAdd(obtainedId, obj);
                        }
                    }
                    else
                    {
                        // A null entry is simply overwritten.
                        objects[obtainedId] = obj;
                    }
                }
            } 
            else
            {
                objects.TryAdd(obtainedId, obj);
            }

        }

        public void Unregister(GameObject2d obj)
        {
            // Removes by obj.Id, so an object must carry the id it was registered under.
            bool success = objects.TryRemove(obj.Id, out GameObject2d _);
        }

        public GameObject2d Resolve(Guid id)
        {
            return objects.TryGetValue(id, out GameObject2d gameObj) ? gameObj : null;
        }

        public T ResolveAs<T>(Guid id) where T : GameObject2d
        {
            return Resolve(id) as T;
        }
    }
}
