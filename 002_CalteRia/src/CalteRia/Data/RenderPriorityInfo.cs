/*
 * RenderPriorityInfo is an editor list entry that names one render layer; ID and ItemLabel both
 * return its name. PriorityValue is not serialized and is filled in by RenderPriorityManager.Init.
 * RenderPriorityID is a CollectionID that resolves its ID to that info through the renderer's
 * priority manager on first use and caches the result, and setting ID clears the cache.
 */
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.System;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalteRia.Data
{
    [ParisSerializable]
    public class RenderPriorityInfo : IEditorListItem, INotifyPropertyChanged
    {
		public RenderPriorityInfo()
		{

		}
		
		private String _name = "";

		public Boolean IsBackground { get; set; } = false;

		public String Name {
            get { return _name; }
            set
            {
                _name = value;
                // Only Name raises PropertyChanged; changes to IsBackground or Description raise
                // nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }
		
		public String Description { get; set; }

		[Browsable(false)]
		public String ID => _name;

		[Browsable(false)]
		[global::System.Xml.Serialization.XmlIgnore]
		public String ItemLabel => _name;
		
		[Browsable(false)]
		[global::System.Xml.Serialization.XmlIgnore]
		public Single PriorityValue { get; set; }
		
		public event PropertyChangedEventHandler PropertyChanged;

		public override String ToString()
        {
			// Falls back to a placeholder label when Name is null or empty.
			return !String.IsNullOrEmpty(Name) ? Name : "New Render Priority";
        }
    }
	
	[ParisSerializable]
	public class RenderPriorityID : CollectionID
	{
		private bool _cached = false;
		private RenderPriorityInfo _info = null;

		public RenderPriorityID() : base()
		{
			
		}

		public RenderPriorityID(String id) : base()
		{
			ID = id;
		}

		public override String ID
		{
			get => base.ID;
			set
			{
				// Clearing both fields makes the next GetInfo look the new ID up again.
				_cached = false;
				_info = null;
				base.ID = value;
			}
		}
		
		public RenderPriorityInfo GetInfo()
		{
			RenderPriorityManager priorityManager = Renderer.Singleton.PriorityManager;
			
			if (!IsEmpty)
			{
				// _cached is set before the lookup, so an unknown ID is looked up only once and
				// stays null until ID changes.
				if (!_cached && _info == null)
				{
					_cached = true;
					_info = priorityManager.GetPriorityInfo(ID);
				}
				
				if (_info != null)
				{
					return _info;
				}
			}
			return null;
		}
		
		public Single GetRenderPriority()
		{
			RenderPriorityManager priorityManager = Renderer.Singleton.PriorityManager;
			RenderPriorityInfo info = GetInfo();
			
			// Relies on GetInfo having filled _info; an empty or unknown ID falls back to the
			// default priority's value, or 0 when no entry is named "Default".
			return _info?.PriorityValue ?? priorityManager.GetDefaultRenderPriority();
		}

		public Boolean IsBackground()
		{
            RenderPriorityManager priorityManager = Renderer.Singleton.PriorityManager;
            RenderPriorityInfo info = GetInfo();

            // An unresolved ID counts as not background.
            return _info?.IsBackground ?? false;
        }
	}
}
