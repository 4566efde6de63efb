/*
 * Holds the editable, serialized settings of one auto-scroll layer, which AutoScrollLayer copies
 * into its runtime state on Reset. Each setter marks EditorDirty. The X and Y float properties are
 * editor views that write through the Vector2 properties, so they get the same dirty marking and
 * sign handling. The vectors are hidden from the property grid, and the floats are excluded from
 * XML.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Data;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Paris.Game.Actor.Camera
{
	[ParisSerializable]
	public class AutoScrollLayerInfo
	{
		private string _name = "";
		private string _animationSetPath = "";
		private string _animation = "";
		private string _transitionAnimation = "";

		private Vector2 _offset;
		/// <summary>
		/// A factor of (1, 1) moves the layer at the controller's full scroll speed; smaller values
		/// scroll it more slowly.
		/// </summary>
		private Vector2 _parallaxFactor = new Vector2(1.0f,1.0f);

		private AutoScrollTransitionAxis _transitionAxis;

		private bool _repeatEnabled;
		private Vector2 _repeatSpacing;
		private Vector2 _repeatDirection;

		private bool _visible = true;

		private RenderPriorityID _priority = new RenderPriorityID();

		/// <summary>
		/// Not serialized; it starts true, so a newly built layer counts as changed.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public bool EditorDirty { get; set; } = true;

		/// <summary>
		/// Default names come from a static counter shared by all instances: the first construction
		/// gives Layer1 and the next gives Layer2.
		/// </summary>
		public AutoScrollLayerInfo()
		{
			_name = "Layer" + EditorCurrentID;
			++EditorCurrentID;
		}

		[Category("General")]
		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		[AnimationPath]
		public string AnimationSetPath 
		{ 
			get => _animationSetPath; 
			set 
			{ 
				_animationSetPath = value;
				EditorDirty = true;
			} 
		}

		[Category("Visual")]
		public string Animation
		{
			get => _animation;
			set
			{
				_animation = value;
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		public string TransitionAnimation
		{
			get => _transitionAnimation;
			set
			{
				_transitionAnimation = value;
				EditorDirty = true;
			}
		}

		[XmlIgnore]
		[Category("Positioning")]
		public float OffsetX
		{
			get => Offset.X;
			set => Offset = Offset.WithX(value);
		}

		[XmlIgnore]
		[Category("Positioning")]
		public float OffsetY
		{
			get => Offset.Y;
			set => Offset = Offset.WithY(value);
		}

		[Browsable(false)]
		public Vector2 Offset
		{
			get => _offset;
			set
			{
				_offset = value;
				EditorDirty = true;
			}
		}


		[XmlIgnore]
		[Category("Positioning")]
		public float ParallaxFactorX
		{
			get => ParallaxFactor.X;
			set => ParallaxFactor = ParallaxFactor.WithX(value);
		}

		[XmlIgnore]
		[Category("Positioning")]
		public float ParallaxFactorY
		{
			get => ParallaxFactor.Y;
			set => ParallaxFactor = ParallaxFactor.WithY(value);
		}

		[Browsable(false)]
		public Vector2 ParallaxFactor
		{
			get => _parallaxFactor;
			set
			{
				_parallaxFactor = value;
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		public AutoScrollTransitionAxis TransitionAxis
		{
			get => _transitionAxis;
			set
			{
				_transitionAxis = value;
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		public bool RepeatEnabled
		{
			get => _repeatEnabled;
			set
			{
				_repeatEnabled = value;
				EditorDirty = true;
			}
		}

		[XmlIgnore]
		[Category("Visual")]
		public float RepeatSpacingX
		{
			get => RepeatSpacing.X;
			// Writes through RepeatSpacing. AutoScrollLayer uses its absolute value when laying
			// tiles, and a 0 on an axis limits tiling to one row or column along it.
			set => RepeatSpacing = RepeatSpacing.WithX(value);
		}

		[XmlIgnore]
		[Category("Visual")]
		public float RepeatSpacingY
		{
			get => RepeatSpacing.Y;
			set => RepeatSpacing = RepeatSpacing.WithY(value);
		}

		[Browsable(false)]
		public Vector2 RepeatSpacing
		{
			get => _repeatSpacing;
			set
			{
				_repeatSpacing = value;
				EditorDirty = true;
			}
		}

		[XmlIgnore]
		[Category("Visual")]
		public float RepeatDirectionX
		{
			get => RepeatDirection.X;
			set => RepeatDirection = RepeatDirection.WithX(value);
		}

		[XmlIgnore]
		[Category("Visual")]
		public float RepeatDirectionY
		{
			get => RepeatDirection.Y;
			set => RepeatDirection = RepeatDirection.WithY(value);
		}

		[Browsable(false)]
		public Vector2 RepeatDirection
		{ 
			get => _repeatDirection; 
			set
			{
				// Only the sign of each axis is stored, so (3.5, -0.2) becomes (1, -1), and
				// setting RepeatDirectionX to 0.5 also stores 1.
				_repeatDirection = new Vector2(Math.Sign(value.X), Math.Sign(value.Y));
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		public RenderPriorityID Priority
		{
			get => _priority;
			set
			{
				_priority = value;
				EditorDirty = true;
			}
		}

		[Category("Visual")]
		public bool Visible
		{
			get => _visible;
			set
			{
				_visible = value;
				EditorDirty = true;
			}
		}

		/// <summary>
		/// Advanced by every constructor call and never reset within this class.
		/// </summary>
		public static int EditorCurrentID = 1;


	}
}
