/*
 * Runs survival mode as a context around a SurvivalManager that Init creates. Each frame ticks the
 * manager before the active scene and renders the scene before the manager. Focus loss, fade-in
 * music and over-drape drawing go straight to the active scene. Network sync writes the manager's
 * state and then a length-prefixed copy of the scene's state. On read, that copy is handed to the
 * manager as SceneSyncData.
 */
using System.IO;
using CalteRia;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Networking;

namespace Paris.Game.System
{
    /// <summary>
    /// The survival mode context. Its SurvivalManager loads the dimensions (scenes) and runs the
    /// waves; the context ticks and renders the manager and the active scene.
    /// </summary>
    public class SurvivalContext : CalteRia.Context.Context
    {
        /// <summary>
        /// Set only in Init; Reset, Tick, Render and both sync methods use it without a null check,
        /// so Init must run before them, while Uninit does check.
        /// </summary>
        private SurvivalManager _manager;

        public SurvivalManager Manager => _manager;

        public override void Init()
        {
            base.Init();
            _manager = new SurvivalManager();
            _manager.Init();
        }

        public override void Uninit()
        {
            base.Uninit();
            if (_manager != null)
            {
                _manager.Uninit();
            }
        }

        public override void Reset()
        {
            base.Reset();
            _manager.Reset();
        }

        public override void LoseFocus()
        {
            base.LoseFocus();
            if (Scene2d.Active != null)
            {
                Scene2d.Active.LoseFocus();
            }
        }

        public override void ContextFadeIn()
        {
            base.ContextFadeIn();
            if (Scene2d.Active != null)
            {
                Scene2d.Active.PlayMusic(false);
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The manager ticks before the scene, so the scene's tick already sees whatever the
            // manager changed this frame.
            _manager.Tick(deltaTime);
            if (Scene2d.Active != null)
            {
                Scene2d.Active.Tick(deltaTime);
            }
        }

        public override void Render()
        {
            base.Render();
            if (Scene2d.Active != null)
            {
                Scene2d.Active.Render();
            }
            // Drawn after the scene, so whatever the manager renders lies on top of it.
            _manager.Render();
        }

        public override void RenderOverDrapes()
        {
            base.RenderOverDrapes();
            if (Scene2d.Active != null)
            {
                Scene2d.Active.RenderOverDrapes();
            }
        }

        /// <summary>
        /// The manager's state, then the active scene's state as a length-prefixed block: the
        /// receiver may still be loading the dimension, so the manager keeps that block
        /// (SceneSyncData) and applies it once the dimension scene is loaded.
        /// </summary>
        public override void WriteNetworkGameSync(BinaryWriter packetWriter)
        {
            base.WriteNetworkGameSync(packetWriter);
            _manager.WriteNetworkGameSync(packetWriter);

            // With no active scene this empty array is sent, so the block is just a zero length.
            byte[] sceneData = new byte[0];
            if (Scene2d.Active != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (ParisBinaryWriter writer = new ParisBinaryWriter(stream))
                    {
                        Scene2d.Active.WriteNetworkGameSync(writer);
                        // Flushed before ToArray so that every byte the writer still buffers is in
                        // the stream.
                        writer.Flush();
                        sceneData = stream.ToArray();
                    }
                }
            }
            // The length goes first so the reader can take the block whole without parsing scene
            // data.
            packetWriter.Write(sceneData.Length);
            packetWriter.Write(sceneData);
        }

        public override bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            if (!base.ReadNetworkGameSync(packetReader))
            {
                return false;
            }
            if (!_manager.ReadNetworkGameSync(packetReader))
            {
                return false;
            }
            int length = packetReader.ReadInt32();
            // Reading exactly length bytes keeps the reader aligned; a zero length stores null
            // rather than an empty array.
            _manager.SceneSyncData = length > 0 ? packetReader.ReadBytes(length) : null;
            return true;
        }
    }
}
