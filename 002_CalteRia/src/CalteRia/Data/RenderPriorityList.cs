/*
 * Serializable concrete list of render priority entries, built on EditorList with a plain
 * auto-property.
 */
using Paris.System;
using System.Collections.Generic;

namespace CalteRia.Data
{
    [ParisSerializable]
    public class RenderPriorityList : EditorList<RenderPriorityInfo>
    {
        public override List<RenderPriorityInfo> Items { get; set; }
		
		public RenderPriorityList()
        {
        }
    }
}
