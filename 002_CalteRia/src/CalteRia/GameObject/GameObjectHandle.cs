/*
 * Refers to a game object by Guid and looks it up in the active scene's registry on each access,
 * instead of holding the object. Equality, ordering and hashing use only the Id, so two handles to
 * one object compare equal even after the object is gone.
 */
using CalteRia.Data;
using CalteRia.Scene;
using CalteRia.System.TypeConverters;
using System;
using System.ComponentModel;
using Paris;

namespace CalteRia.GameObject
{
    [Serializable]
    [TypeConverter(typeof(GameObjectHandleTypeConverter))]
    public class GameObjectHandle : IComparable
    {
        /// <summary>
        /// Shared handle holding Guid.Empty; IsValid is always false for it.
        /// </summary>
        public static GameObjectHandle Invalid = new GameObjectHandle();
        public Guid Id { get; private set; }
        public GameObjectHandle() 
        {
            Id = Guid.Empty;
        }
        public GameObjectHandle(GameObject2d obj)
        {
            Id = obj.Id;
        }
        public GameObjectHandle(Guid id)
        {
            Id = id;
        }
        public T To<T>() where T : GameObject2d
        {
            return Object as T;
        }
        public static explicit operator GameObject2d(GameObjectHandle h) => h.Object;

        public override string ToString()
        {
            return Id.ToString();
        }

        public override int GetHashCode()
        {
            // Hashes the Id text with a deterministic function, so equal Ids hash equally in every
            // run.
            return ParisMath.GetDeterministicHashCode(Id.ToString());
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;

            GameObjectHandle b = (GameObjectHandle)obj;
            return Id.Equals(b.Id);
        }
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            // Null sorts before any handle; comparing with another type throws.
            if (GetType() != obj.GetType())
                throw new ArgumentException();

            GameObjectHandle b = (GameObjectHandle)obj;
            return Id.CompareTo(b.Id);
        }


        /// <summary>
        /// Null when there is no active scene or the Id is not registered there.
        /// </summary>
        public GameObject2d Object => Scene2d.Active?.Registry.Resolve(Id);
        public bool IsValid => Id != Guid.Empty && Object != null;
    }
}
