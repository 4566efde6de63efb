/*
 * Pools reusable T instances that carry an Active flag. CreateObject hands out the first inactive
 * item, marks it active and grows the pool by half when every item is in use. ReleasePool calls
 * Release on each active item. When Lock is set, the public entry points run under it. An item
 * becomes reusable once its Active flag is false.
 */
using System;
using System.Collections.Generic;


namespace CalteRia.System.Utilities
{
	public class AllocationPool<T> where T : class, IPoolable, new()
	{
		/// <summary>
		/// When set, the public methods lock on this object, and the methods ending in Internal do
		/// not lock themselves.
		/// </summary>
		public object Lock { get; set; } = null;

		/// <summary>
		/// Floor for the pool size, applied by ResizePool, so the pool always holds at least 8
		/// items.
		/// </summary>
		private const int POOL_MIN_SIZE = 8;
		private List<T> _pooledObjects;


		////////////////////////////////////////////////////////////////////////
		// Constructor
		////////////////////////////////////////////////////////////////////////
		public AllocationPool()
		{
			_pooledObjects = new List<T>();
			ResizePool(POOL_MIN_SIZE);
		}

		/// <summary>
		/// The list's capacity is the requested value, but the pool is filled to at least
		/// POOL_MIN_SIZE.
		/// </summary>
		public AllocationPool(int capacity)
		{
			_pooledObjects = new List<T>(capacity);
			ResizePool(capacity);
		}

	    ////////////////////////////////////////////////////////////////////////
	    // Function FindInactiveObject
	    ////////////////////////////////////////////////////////////////////////
	    private T FindInactiveObject()
	    {
		    // A linear scan from the start, returning null when every item is active.
		    foreach (T item in _pooledObjects)
		    {
			    if (!item.Active)
			    {
				    return item;
			    }
		    }
		    return default(T);
	    }
	
	    ////////////////////////////////////////////////////////////////////////
	    // Function ReleasePool
	    // Releases all active pool objects.
	    ////////////////////////////////////////////////////////////////////////
	    public void ReleasePool()
	    {
		    if(Lock != null)
		    {

			    lock (Lock)
			    {
				    ReleasePoolInternal();
			    }
		    }
		    else
		    {
			    ReleasePoolInternal();
		    }
	    }

		/// <summary>
		/// Takes no lock itself, and ReleasePool wraps it when Lock is set.
		/// </summary>
		public void ReleasePoolInternal()
	    {
		    foreach (T item in _pooledObjects)
		    {
			    if (item.Active)
			    {
				    item.Release();
			    }
		    }
	    }

	    ////////////////////////////////////////////////////////////////////////
	    // Function ResizePool
	    // Resizes the pool.
	    ////////////////////////////////////////////////////////////////////////
	    public void ResizePool(int capacity)
	    {
		    if (capacity < POOL_MIN_SIZE)
		    {
			    capacity = POOL_MIN_SIZE;
		    }
		    
		    if(Lock != null)
		    {

			    // CreateObject calls this while already holding Lock. C# locks are reentrant on
			    // the same thread, so the nested lock does not block.
			    lock (Lock) 
			    {
				    ResizePoolInternal(capacity);
			    }
		    }
		    else
		    {
			    ResizePoolInternal(capacity);
		    }
	    }

		private void ResizePoolInternal(int capacity)
	    {
            // Setting a List's Capacity below its Count throws, so this must never be given less
            // than the current pool size, and the pool never shrinks.
            _pooledObjects.Capacity = capacity;

		    while (_pooledObjects.Count < capacity)
		    {
			    _pooledObjects.Add(new T());
		    }
	    }

	    ////////////////////////////////////////////////////////////////////////
	    // Function CreateObject
	    // Create new (pool) object. 
	    // Pool expands if no inactive objects are found. 
	    ////////////////////////////////////////////////////////////////////////
	    public T CreateObject()
	    {
		    if(Lock != null)
		    {
			    lock (Lock)
			    {
				    return CreateObjectInternal();
			    }
		    }
		    return CreateObjectInternal();
	    }

		private T CreateObjectInternal()
	    {
		    T item = FindInactiveObject();
		    if (item == null)
		    {
			    // Grows by half, for example from 8 to 12 or from 12 to 18. The new items are
			    // inactive, so the second search finds one.
			    ResizePool(_pooledObjects.Count * 3 / 2);
			    item = FindInactiveObject();
		    }
		    item.Active = true;
		    return item;
	    }

}
}
