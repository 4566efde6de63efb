/*
 * Defines the base class for playfield layers. It has virtual hooks for lifecycle (`Init`, `Load`,
 * `Tick`, `PostTick`, `Uninit`, `Reset`) and for rendering, and the defaults do nothing.
 * Visibility combines the persisted `Hidden` flag with the runtime `ForceHidden` flag, and `Reset`
 * clears the runtime flag. A nested binary reader/writer persists only the description and the
 * hidden flag.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using Paris.System.Helper;
using CalteRia.Data;
using CalteRia.Scene;
using CalteRia.System;
using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Playfield
{	
	///Basic generic layer. Should be override to draw with help from Renderer
	public abstract class Layer
	{
        //Binary serializer
        public class LayerReadWriter : BinaryReadWriter
        {
            public override string LinkedClass()
            {
                return typeof(Layer).FullName;
            }

            /// <summary>
            /// Expects an existing instance, because it casts `obj` without creating one. Derived
            /// readers create the concrete layer first.
            /// </summary>
            public override void Read(BinaryReader reader, ref object obj)
            {
                Layer layer = (Layer)obj;
                layer.Description = reader.ReadString();
                layer.Hidden = reader.ReadBoolean();
            }

            /// <summary>
            /// Writes the base data first, then the description and the hidden flag. `Read` must
            /// read these two fields in the same order.
            /// </summary>
            public override void Write(BinaryWriter writer, object obj, bool writeType)
            {
                base.Write(writer, obj, writeType);

                Layer layer = (Layer)obj;
                writer.Write(layer.Description);
                writer.Write(layer.Hidden);
            }
        }

        /// <summary>
        /// Derived layers return their binary reader/writer type here.
        /// </summary>
        public abstract Type ContentType
        {
            get;
        }

		#region Private Members

        private string description = "";
		private bool hidden = false;
        /// <summary>
        /// A read-only alias of `Description`.
        /// </summary>
        [Browsable(false), XmlIgnore]
		public string Name
		{
			get
			{
				return Description;
			}
		}
        
		#endregion

		public Layer()
		{		
		}

        public Layer(Layer referenceLayer)
        {
        }

		#region Public Member

		[Category("General")]
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

        [Browsable(false), XmlIgnore]
        public Color? ForcedTint { get; set; }

        [Browsable(false)]
        public bool Hidden
		{
			get
			{
				return hidden;
			}
			set
			{
				hidden = value;
			}
		}

        /// <summary>
        /// A runtime hiding flag, not serialized, that `Reset` clears again.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool ForceHidden { get; set; }

		#endregion
		#region Public Methods
		
		public virtual void Init()
		{
		}

        public virtual void Load()
        {
        }

		//User tick
		public virtual void Tick(float deltaTime)
		{
		}

        public virtual void TickFreezeFrame(float deltaTime)
        {
        }

		//World tick
		public virtual void PostTick(float deltaTime)
		{			
		}
			
		public virtual void Uninit()
		{
		}

        /// <summary>
        /// Overrides must call this base method, or a forced hide would outlive the reset.
        /// </summary>
        public virtual void Reset()
        {
            ForceHidden = false;
        }

        /// <summary>
        /// A layer renders only when neither flag hides it.
        /// </summary>
        public virtual bool ShouldRender()
        {
            return !Hidden && !ForceHidden;
        }
        /// <summary>
        /// Layers that do not override this all share priority 1.
        /// </summary>
        public virtual float GetLayerPriority()
        {
            return 1;
        }

        public virtual void RenderMinimap(Rectangle zone, float ratio)
        {

        }

		public virtual void Render(float startPriority, float endPriority, Vector2 layerPosRatio)
		{
		}

        public virtual void RenderOverlay()
        {
        }

        public virtual void RenderDebug()
        {
        }

        public virtual void RenderDebugMultiplayer()
        {
        }

        public virtual void RenderEditor()
        {
        }
		#endregion
	}
}
