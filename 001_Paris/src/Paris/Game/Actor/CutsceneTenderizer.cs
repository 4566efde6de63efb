/*
 * Runs a cutscene prop that, once first seen on screen, attaches three pooled dust particle
 * emitters at its Spawn1 to Spawn3 anchors. It deactivates itself after half a second off screen.
 * Init registers the dust pool outside editor mode, and Tick tracks visibility and spawns the
 * emitters once. The Active setter stops the emitters and drops the array when the object is
 * deactivated.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Scene;

namespace Paris.Game.Actor
{
    [CalteRia.System.Attributes.DirectInstance]
    public class CutsceneTenderizer : BasicShadowAnimatedGameObject
    {
        public const string PARTICLE_FX_PATH = "FX\\TenderizerDust";
        public const string PARTICLE_FX_ANCHOR_PREFIX = "Spawn"; // i.e. Spawn1, Spawn2, Spawn3 anchor points
        public const int PARTICLE_FX_SPAWNER_COUNT = 3;
        public const int PARTICLE_FX_POOL_CAPACITY = 12;

        bool _hasAppeared;
        float _timeOutsideScreen;
        ParticleFX[] _particleFXInstances;

        /// <summary>
        /// Deactivating stops every emitter and clears the array, so if the object becomes active
        /// again, Tick spawns a fresh set.
        /// </summary>
        public override bool Active 
        { 
            get => base.Active; 
            set 
            { 
                base.Active = value;
                if (!value && _particleFXInstances != null)
                {
                    foreach (var particleInstance in _particleFXInstances)
                    {
                        particleInstance.StopEmitters();
                    }
                    _particleFXInstances = null;
                }
            } 
        }

        public override void Init()
        {
            base.Init();
            if (!ContextManager.Singleton.EditorMode)
                GameObjectPoolManager.Singleton.AddPool(PARTICLE_FX_PATH, PARTICLE_FX_POOL_CAPACITY, true);
        }

        /// <summary>
        /// Uninit is called on each particle directly, not just StopEmitters.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            if (_particleFXInstances != null)
            {
                foreach (var particleInstance in _particleFXInstances)
                {
                    particleInstance.Uninit();
                }
                _particleFXInstances = null;
            }
        }

        /// <summary>
        /// Clears the appearance flag and timer so a reused instance waits to be seen again before
        /// spawning dust.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _hasAppeared = false;
            _particleFXInstances = null;
            _timeOutsideScreen = 0;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            if (IsVisibleOnScreen)
            {
                _hasAppeared = true;
            }
            else
            {
                // Off-screen time counts only after the first appearance and is not cleared when
                // the object reappears, so separate spells add up. At 60 ticks per second, 30
                // off-screen ticks reach 0.5.
                if (_hasAppeared)
                {
                    _timeOutsideScreen += deltaTime;
                }
                if (_timeOutsideScreen >= 0.5f)
                {
                    Active = false;
                    return;
                }
            }

            if (_hasAppeared && _particleFXInstances == null)
            {
                // If an anchor is missing from the current frame, the offset stays zero, so that
                // emitter sits 0.1 above the spawn position.
                _particleFXInstances = new ParticleFX[PARTICLE_FX_SPAWNER_COUNT];
                for(var i = 0; i < _particleFXInstances.Length; ++i)
                {
                    Vector3 pos = GetSpawnFXPosition(Animator);
                    Vector3 offset = Vector3.Zero;
                    if(Animator.TryGetAnchorPointByName(PARTICLE_FX_ANCHOR_PREFIX + (i + 1).ToString(), out var anchorPoint, false))
                        offset = ParisMath.InvertFacing(ParisMath.To3D(anchorPoint), !Animator.HorizontalFlipped);

                    offset.Y += 0.1f;
                    pos += offset;
                    var particleNew = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(PARTICLE_FX_PATH, pos);
                    particleNew.LinkType = GetSpawnFXLinkType(Animator);
                    particleNew.LinkAttachmentOffset = offset;
                    particleNew.Link = this;
                    particleNew.Creator = this;
                    particleNew.HorizontalFlipped = false;
                    _particleFXInstances[i] = particleNew;
                }
            }
        }

    }
}
