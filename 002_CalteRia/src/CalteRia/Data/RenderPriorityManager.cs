/*
 * RenderPriorityIDProvider lists the manager's IDs and builds RenderPriorityID values from
 * strings. RenderPriorityManager.Init loads the list from Global\RenderPriorities, indexes it by
 * ID, and spreads priority values evenly downward from 1 in list order. Uninit clears everything
 * so that Init can run again.
 */
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.System;
using Paris.System;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Paris;

namespace CalteRia.Data
{
	public class RenderPriorityIDProvider : ICollectionIDProvider
	{
		public bool CacheList => true;
		
		public Type IDType => typeof(RenderPriorityID);

		public CollectionID CreateID(CollectionID source, string id)
		{
			return new RenderPriorityID(id);
		}

		public IEnumerable<string> GetValues(CollectionID source)
		{
			return Renderer.Singleton.PriorityManager.GetPriorityIDs();
		}
	}

	public class RenderPriorityManager
    {
		private Dictionary<String, RenderPriorityInfo> _prioritiesByIDs = new Dictionary<String, RenderPriorityInfo>();
		private List<RenderPriorityInfo> _priorities = new List<RenderPriorityInfo>();
		
		private RenderPriorityInfo _defaultPriorityInfo = null;
		private Single _priorityStep = 0.0f;

		public RenderPriorityManager()
		{

		}
		
		public Single PriorityStep => _priorityStep;

        public void Init()
        {
            RenderPriorityList priorityList = ContextManager.Singleton.LoadContent<RenderPriorityList>("Global\\RenderPriorities", true, false);

            foreach(RenderPriorityInfo info in priorityList.Items)
            {
                _priorities.Add(info);
                // Dictionary.Add throws on a duplicate name, and also when Init runs twice without
                // Uninit in between.
                _prioritiesByIDs.Add(info.ID, info);
            }

			// Example: 4 entries give a step of 0.25 and values 1.0, 0.75, 0.5 and 0.25, so the
			// first entry ranks highest and the last never reaches 0.
			_priorityStep = (_priorities.Count != 0) ? 1.0f / _priorities.Count : 0.0f;

			for (Int32 i = 0; i < _priorities.Count; ++i)
            {
				_priorities[i].PriorityValue = ParisMath.Clamp(1.0f - (i * _priorityStep), 0.0f, 1.0f);
            }
			
			// With no entry named "Default", the default getters return null and 0.
			_defaultPriorityInfo = GetPriorityInfo("Default");
        }

        public void Uninit()
        {
			_priorities.Clear();
			_prioritiesByIDs.Clear();
			_defaultPriorityInfo = null;
			_priorityStep = 0.0f;
		}
		
		public IEnumerable<String> GetPriorityIDs()
		{
			return _prioritiesByIDs.Keys;
		}

		public RenderPriorityInfo GetPriorityInfo(String id)
		{
			// Dictionary lookups throw on a null key, so null is turned into a null result here.
			if (id is null)
				return null;
			
			RenderPriorityInfo info;
			_prioritiesByIDs.TryGetValue(id, out info);
			return info;
		}

		public Single GetRenderPriority(String id)
		{
			RenderPriorityInfo info = GetPriorityInfo(id);

			return (info != null) ? info.PriorityValue : 0.0f;
		}
		
		public RenderPriorityInfo GetDefaultPriorityInfo()
		{
			return _defaultPriorityInfo;
		}
		
		public Single GetDefaultRenderPriority()
		{
			return (_defaultPriorityInfo != null) ? _defaultPriorityInfo.PriorityValue : 0.0f;
		}
    }
}
