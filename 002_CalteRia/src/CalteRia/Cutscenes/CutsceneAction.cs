/*
 * Base type for one step of a cutscene. Cutscene calls Init, then Start with the resolved cast,
 * then Tick and Render while IsStarted holds, and End, Reset and Uninit around them. Because the
 * base IsDone is true, a plain action ends on its first Tick and never holds a blocking sequence.
 * Editor-facing properties raise PropertyChanged, and Read and Write carry Cast and IsBlocking in
 * the same order.
 */
using System;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace CalteRia.Cutscenes
{
    [ParisSerializable]
    public abstract class CutsceneAction : INotifyPropertyChanged
    {
        private bool _isBlocking;

        private bool _hasActiveCast;

        [Category("General"), Description("Block execution of actions until this action is complete")]
        public virtual bool IsBlocking
        {
            get { return _isBlocking; }
            set { _isBlocking = value; notifyPropertyChanged(); }
        }

        // Used to refresh the cast with drop-down info
        [Browsable(false), XmlIgnore]
        public virtual bool HasActiveCast
        {
            get { return _hasActiveCast; }
            set { _hasActiveCast = value; notifyPropertyChanged(); }
        }


        [Browsable(false), XmlIgnore]
        public Cutscene Cutscene
        {
            get;
            set;
        }

        [Browsable(false), XmlIgnore]
        public string CastName
        {
            // Always returns an empty string here.
            get { return "";  }
        }

        private Guid _cast;

        [Browsable(false), XmlIgnore]
        public virtual string UIDisplay => "";

        [Category("General")]
        public virtual Guid Cast
        {
            get { return _cast; }
            // Raises a change for UIDisplay, not for Cast itself.
            set
            {
                _cast = value;
                updateUIDisplay();
            }
        }

        [Browsable(false), XmlIgnore]
        public bool IsStarted
        {
            get;
            private set;
        }

        [Browsable(false), XmlIgnore]
        public virtual bool IsDone => true;

        [XmlIgnore]
        protected CutsceneCast CastInstance
        {
            get;
            set;
        }

        public virtual void Init()
        {

        }

        public virtual void Uninit()
        {
            CastInstance = null;
            Cutscene = null;
        }

        public virtual void Reset()
        {
            IsStarted = false;
        }

        /// <summary>
        /// cast is null when the action's id is not in the cutscene's map.
        /// </summary>
        public virtual void Start(CutsceneCast cast, bool fastforward = false)
        {
            IsStarted = true;
            CastInstance = cast;
        }

        /// <summary>
        /// True only when a cast exists, the start is a fast-forward, and the cast asks to skip on
        /// game sync. The base Start does not consult it.
        /// </summary>
        public virtual bool ShouldSkip(CutsceneCast cast, bool fastforward)
        {
            if( cast != null && fastforward && cast.IgnoreCutsceneSkippingOnGameSync )
                return true;

            return false;
        }

        public virtual void End(bool fastforward = false)
        {
            IsStarted = false;
        }

        public virtual void Tick(float deltaTime)
        {
            // Ends with fastforward false, once per started action, since End clears IsStarted.
            if( IsStarted && IsDone )
            {
                End();
            }
        }

        public virtual void Render(Vector3 parentPosition, float priority)
        {

        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void notifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void updateUIDisplay()
        {
            notifyPropertyChanged(nameof(UIDisplay));
        }

        /// <summary>
        /// Read order must mirror Write: Guid first, then the boolean.
        /// </summary>
        public virtual void Read(BinaryReader reader)
        {
            Cast = NetworkHelper.ReadGuid(reader);
            IsBlocking = reader.ReadBoolean();
        }

        public virtual void Write(BinaryWriter writer)
        {
            NetworkHelper.Write(writer, Cast);
            writer.Write(IsBlocking);
        }

    } // class CutsceneAction
} // namespace
