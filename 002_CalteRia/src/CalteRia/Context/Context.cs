/*
 * Base class for a game context: a set of virtual lifecycle, input, rendering and network-sync
 * hooks, most of which do nothing by default. Each instance builds its network channel from its
 * runtime type name. Load and Uninit move the shared network manager onto and off that channel.
 * Render fills the screen with ClearColor, and Dispose follows the usual
 * finalizer/SuppressFinalize pattern so that subclasses only override Dispose(bool).
 */
using System;
using System.IO;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using CalteRia.Controller;
using CalteRia.System;
using CalteRia.Graphics;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Messaging;

namespace CalteRia.Context
{
    public class Context : IDisposable
    {
        NetworkChannelID _channelID = new NetworkChannelID();

        public Context()
        {
            // GetType() returns the most derived type, so a subclass gets its own name here rather
            // than "Context", and NetworkChannelID derives the channel from that name.
            _channelID.ID = GetType().Name;
        }

        ~Context()
        {
            // Passing false tells Dispose(bool) overrides that the call comes from the finalizer
            // and not from an explicit Dispose.
            Dispose(false);
        }

        // basically this contexts background color
        public virtual Color ClearColor { get { return Color.Black; } }

        public virtual bool SustainCurrentLoopingSounds
        {
            get { return false; }
        }

        public virtual bool HasCustomRenderPass
        {
            get { return false; }
        }

        // Used to have the same network id for different contexts (eg normal game and ghost test)
        [Browsable(false)]
        [XmlIgnore]
        public virtual byte NetworkChannel
        {
            get { return _channelID.GetChannel(); }
        }

        public virtual void Init()
        {
        }

        public virtual void PreloadedInit()
        {
        }

        public virtual void Dispose()
        {
            Dispose(true);

            // After an explicit Dispose the finalizer is skipped, so Dispose(bool) does not run a
            // second time with false.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
        }

        public virtual void Load()
        {
            // Moves the shared network manager onto this context's channel; Uninit moves it off
            // again, so the two calls are meant to be paired.
            NetworkManagerBase.Singleton.SetChannel(NetworkChannel);
        }

        public virtual void Reset()
        {
        }

        public virtual void ContextFadeIn()
        {
        }

        public virtual void Tick(float deltaTime)
        {
        }

        public virtual void Uninit()
        {
            // Undoes Load by switching the manager to channel 255 instead of leaving this
            // context's channel set.
            NetworkManagerBase.Singleton.SetChannel(255);
        }

        public virtual void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
        }

        public virtual void Render()
        {
            {
                Renderer r = Renderer.Singleton;

                // The default Black has alpha 255, so the base always draws a full-screen box; an
                // override returning a colour with alpha 0 skips the fill entirely.
                if (ClearColor.A > 0)
                    r.DrawBox(new Rectangle(0, 0, (int)r.ScreenSize.X, (int)r.ScreenSize.Y), ClearColor, 0);
            }
        }

        public virtual void RegainFocus()
        {
        }

        public virtual void LoseFocus()
        {
        }

        public virtual void RenderOverDrapes()
        {
        }

        // Sync whatever needs sending over from server to clients
        public virtual void WriteNetworkGameSync(BinaryWriter packetWriter)
        {
        }

        /// <summary>
        /// The default consumes no bytes from the reader and reports success.
        /// </summary>
        public virtual bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            return true;
        }

        /// <summary>
        /// As with game sync, the base reads nothing and returns true.
        /// </summary>
        public virtual bool ReadContextMessage(BinaryReader packetReader)
        {
            return true;
        }

        public virtual void Pause(MenuController controller)
        {
        }

        // even in contexts that don't care about credits, they may receive leftover messages or want to use
        // the same standardized popup messages, so its here, just not in ContextCredits
        public virtual void AddCrossSaveError(ParisNetworkErrorMessage message)
        {
        }
    }
}
