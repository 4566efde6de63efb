/*
 * Runs one particle effect described by a ParticleSystemProject. Init loads each particle
 * pattern's animation data and creates the hit-box lists, and Reset releases everything and spawns
 * the start emitters at InitialPosition. SpawnEmitter, SpawnParticle and SpawnRawParticle take
 * objects from static pools shared by every system and add them to this system's lists. Tick
 * updates emitters, then particles, removes the ones that ask to be released, and sets Finished
 * once nothing keeps the effect alive. Animation messages from each spawned particle are raised
 * again through AnimMessageTriggered, with the system as sender.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.System.Utilities;
using CalteRia.Types;
using System;
using System.Collections.Generic;
using Paris;

namespace CalteRia.Graphics
{
    public class ParticleSystem {
        private const int EMITTER_POOL_INITIAL_CAPACITY = 32;
        private const int PARTICLE_POOL_INITIAL_CAPACITY = 128;
        
        public ParticleSystemProject Project { get; set; }

        public Vector3 InitialPosition { get; set; }
        public Vector3 Position { get; set; }
        public bool Finished { get; set; }
        public bool ShouldFinishWhenStopped { get; set; }
        public bool Paused { get; set; }

        public bool HorizontalFlipped { get; set; }

        public AnglePair AngleOffsetRadians { get; set; }

        public bool TrackAttackBoxes { get; set; }
        public bool TrackVulnerabilityBoxes { get; set; }
        public Vector3 PassiveSpeed { get; set; }
        public List<Rectangle> AttackBoxes { get => _attackBoxes; }
        public List<Rectangle> VulnerabilityBoxes { get => _vulnerabilityBoxes; }

        private List<ParticleEmitter> _emitters = new List<ParticleEmitter>();
        private List<Particle> _particles = new List<Particle>();
        /// <summary>
        /// Static, so every ParticleSystem shares these pools, and ReleasePool affects all systems
        /// at once.
        /// </summary>
        private static AllocationPool<ParticleEmitter> _globalEmitterPool = new AllocationPool<ParticleEmitter>(EMITTER_POOL_INITIAL_CAPACITY);
        private static AllocationPool<Particle> _globalParticlePool = new AllocationPool<Particle>(PARTICLE_POOL_INITIAL_CAPACITY);
        /// <summary>
        /// Stay null until Init runs with the matching Track flag set; ReleaseSystem and Tick call
        /// Clear on them whenever that flag is true, so the flags must be set before Init.
        /// </summary>
        private List<Rectangle> _attackBoxes = null;
        private List<Rectangle> _vulnerabilityBoxes = null;

        /// <summary>
        /// These forward to Project, so they throw NullReferenceException while Project is null.
        /// </summary>
        public List<ParticleEmitterInstance> EmitterInstances { get => Project.EmitterInstances; }
        public List<ParticleEmitterPattern> EmitterPatterns { get => Project.EmitterPatterns; }
        public List<ParticlePattern> ParticlePatterns { get => Project.ParticlePatterns; }

        public event EventHandler<AnimMessageEventArgs> AnimMessageTriggered;

        public static void ReleasePool() {
            _globalParticlePool.ReleasePool();
            _globalEmitterPool.ReleasePool();
        }

        public void Init() {
            LoadAnimations();
            if(TrackAttackBoxes)
                _attackBoxes = new List<Rectangle>();
            if(TrackVulnerabilityBoxes)
                _vulnerabilityBoxes = new List<Rectangle>();
        }
        /// <summary>
        /// Patterns with a null or empty AnimationPath are skipped. The loaded data is shared by
        /// the pattern and its start, idle and end animations.
        /// </summary>
        public void LoadAnimations() {
            if (Project != null) {
                foreach (ParticlePattern pp in ParticlePatterns) {
                    string animPath = pp.AnimationPath;
                    if (!string.IsNullOrEmpty(animPath)) {
                        AnimatedObject2dData animData = AnimatedObject2dData.Load(animPath);
                        pp.Animation = animData;
                        pp.StartAnimation.SourceData = animData;
                        pp.IdleAnimation.SourceData = animData;
                        pp.EndAnimation.SourceData = animData;
                    }
                }
            }

        }
        /// <summary>
        /// With pooled true, the patterns keep their loaded animation data. Otherwise each
        /// Animation is uninitialized and set to null, so LoadAnimations must run again before the
        /// project is used.
        /// </summary>
        public void Uninit(bool pooled) {
            ReleaseSystem();
            if (!pooled) {
                foreach (ParticlePattern pp in ParticlePatterns) {
                    if (pp.Animation != null) {
                        pp.Animation.Uninit();
                        pp.Animation = null;
                    }
                }
            }
        }

        /// <summary>
        /// An index outside the emitter list is ignored rather than throwing.
        /// </summary>
        public void StartEmitter(int index) {
            if(index >= 0 && index < _emitters.Count) {
                _emitters[index].Stopped = false;
            }
        }
        public void StartEmitters() {
            foreach (ParticleEmitter emitter in _emitters) {
                emitter.Stopped = false;
            }
        }

        public void StopEmitter(int index) {
            if (index >= 0 && index < _emitters.Count) {
                _emitters[index].Stopped = true;
            }
        }
        public void StopEmitters() {
            foreach (ParticleEmitter emitter in _emitters) {
                emitter.Stopped = true;
            }
        }

        /// <summary>
        /// Particles already spawned stay alive; only the emitter list is emptied.
        /// </summary>
        public void ReleaseEmitters() {
            foreach (ParticleEmitter emitter in _emitters) {
                if (emitter.Active) emitter.Release();
            }
            _emitters.Clear();
        }
        /// <summary>
        /// Only active objects are released, because the lists may still hold inactive ones that
        /// have not been removed yet.
        /// </summary>
        public void ReleaseSystem() {
            foreach (ParticleEmitter emitter in _emitters) {
                if (emitter.Active) emitter.Release();
            }
            foreach (Particle particle in _particles) {
                if (particle.Active) particle.Release();
            }
            _emitters.Clear();
            _particles.Clear();
            
            if(TrackAttackBoxes) _attackBoxes.Clear();
            if(TrackVulnerabilityBoxes) _vulnerabilityBoxes.Clear();
        }
        /// <summary>
        /// Releases first, then restores Position, so the start emitters spawn at InitialPosition
        /// rather than wherever the system had moved.
        /// </summary>
        public void Reset() {
            ReleaseSystem();
            Finished = false;
            Position = InitialPosition;
            Paused = false;
            SpawnStartEmitters();
        }

        /// <summary>
        /// Only instances with ClusterID zero or below start with the system; the others must be
        /// spawned through SpawnEmitter.
        /// </summary>
        public void SpawnStartEmitters() {
            if (Project != null) {
                foreach (ParticleEmitterInstance instance in Project.EmitterInstances) {
                    if (instance.ClusterID <= 0) {
                        SpawnEmitter(instance, Position);
                    }
                }
            }
        }

        /// <summary>
        /// PatternID indexes EmitterPatterns directly, so an out-of-range ID throws
        /// ArgumentOutOfRangeException. Reset runs only after the system, pattern, instance and
        /// positions have been assigned.
        /// </summary>
        public ParticleEmitter SpawnEmitter(ParticleEmitterInstance instance, Vector3 position) {
            ParticleEmitterPattern pattern = EmitterPatterns[instance.PatternID];
            ParticleEmitter emitter = _globalEmitterPool.CreateObject();
            emitter.System = this;
            emitter.Pattern = pattern;
            emitter.Instance = instance;
            emitter.InitialPosition = position; // Premature
            emitter.InitialOffset = ParisMath.InvertFacing(instance.Offset, !HorizontalFlipped); // Premature
            emitter.Reset();
            _emitters.Add(emitter);
            return emitter;
        }

        /// <summary>
        /// Returns null, without touching the pool, when the instance or its pattern is disabled.
        /// The spawn point is the system's current Position if the emitter instance or particle
        /// instance attaches to the system, and the emitter's InitialPosition otherwise. The raw
        /// spawn offset is kept apart from the combined spawn and emitter offset.
        /// </summary>
        public Particle SpawnRawParticle(ParticleInstance instance, ParticleEmitter emitter, Vector3 emitterOffset,
            AnglePair spawnAngle, Vector3 spawnOffset) {
            ParticlePattern pattern = ParticlePatterns[instance.PatternID];
            if (instance.Disabled || pattern.Disabled) {
                return null;
            }
            Particle newParticle = _globalParticlePool.CreateObject();
            newParticle.System = this;
            newParticle.Pattern = pattern;
            newParticle.Instance = instance;
            newParticle.HorizontalFlipped = HorizontalFlipped;
            newParticle.SpeedRatio = ParisMath.GetRandom(instance.SpeedRatioMin, instance.SpeedRatioMax);
            newParticle.InitialPosition = (emitter.Instance.AttachToSystem || newParticle.Instance.AttachSpawnPointToSystem) ? Position : emitter.InitialPosition;
            newParticle.InitialAngle = spawnAngle;
            newParticle.InitialRotationDelay = ParisMath.GetRandom(instance.RotationDelayMin, instance.RotationDelayMax);
            newParticle.InitialRawSpawnOffset = spawnOffset;
            newParticle.InitialOffset = spawnOffset + emitterOffset;
            newParticle.Priority = instance.Priority.GetRenderPriority();
            newParticle.Reset();
            // Each spawned particle's animator is hooked to ParticleAnimMessageTriggered so its
            // messages reach listeners of this system.
            newParticle.Animator.AnimMessageTriggered += ParticleAnimMessageTriggered;
            _particles.Add(newParticle);
            return newParticle;
        }

        /// <summary>
        /// The candidate is the base angle plus AngleOffsetRadians plus a random spread magnitude
        /// with a random sign. For example, direction 90° with spread 10°–20° gives 70°–80° or
        /// 100°–110° before the offset.
        /// </summary>
        private AnglePair GetRandomParticleAngle(ParticleInstance instance, ParticleInstanceEntry entry) {
            AnglePair spawnAngle = AnglePair.Zero;
            int retries = 10;
            while (true) {
                spawnAngle = ParisMath.DegreeToRadian(instance.Angle) + 
                    AngleOffsetRadians +
                    ParisMath.GetRandom(ParisMath.DegreeToRadian(instance.AngleSpreadMin), ParisMath.DegreeToRadian(instance.AngleSpreadMax)) *
                    (ParisMath.GetRandom() < 0.5 ? -1 : 1);
                // A candidate is accepted only if a previous angle exists and both direction and
                // tilt differ from it by at least AngleScatter. With no LastAngle, nothing is
                // accepted early and the tenth candidate is returned.
                if(entry.LastAngle != null &&
                    Math.Abs(spawnAngle.Direction - entry.LastAngle.Value.Direction) >= ParisMath.DegreeToRadian(instance.AngleScatter.Direction) &&
                    Math.Abs(spawnAngle.Tilt - entry.LastAngle.Value.Tilt) >= ParisMath.DegreeToRadian(instance.AngleScatter.Tilt)) {
                    break;
                }
                // retries starts at 10, so at most ten candidates are drawn, and the last one is
                // kept even if it fails.
                if (--retries <= 0) break;
            }
            return spawnAngle;
        }
        /// <summary>
        /// The angle is drawn once, before the offset loop. Because the condition pre-decrements
        /// from 10, at most nine offsets are tried. If none passes the scatter test, the last one
        /// drawn is used.
        /// </summary>
        public Particle SpawnParticle(ParticleInstance instance, ParticleEmitter emitter, Vector3 emitterOffset, ParticleInstanceEntry entry) {
            ParticlePattern pattern = ParticlePatterns[instance.PatternID];
            if(instance.Disabled || pattern.Disabled) {
                return null;
            }
            Vector3 spawnRangeMax = instance.SpawnRangeMax;
            Vector3 spawnRangeMin = instance.SpawnRangeMin;
            AnglePair spawnAngle = GetRandomParticleAngle(instance, entry);
            bool spawn = false;
            int retries = 10;
            Vector3 spawnOffset = Vector3.Zero;
            while(--retries > 0 && !spawn) {
                // Restarts from the entry's current offset on every attempt, so shape offsets from
                // rejected attempts don't pile up.
                spawnOffset = ParisMath.InvertFacing(entry.CurrentOffset, !HorizontalFlipped);
                switch (instance.SpawnShape) {
                    case ParticleInstance.SpawnShapes.Sphere:
                        // Each axis of the distance is the same random fraction of SpawnRangeMax,
                        // and that vector is projected through two random angles. Example: max
                        // (10,10,10) with fraction 0.5 gives (5,5,5), and theta 0 with phi π/2
                        // gives an offset of about (5,0,0).
                        Vector3 spawnDistance = (float)ParisMath.GetRandom() * spawnRangeMax; // Initial distance
                        float theta = (float)(ParisMath.GetRandom() * Math.PI * 2); // Polar Angle
                        float phi = (float)(ParisMath.GetRandom() * Math.PI * 2); // Elevation angle
                        // The minimum clamp applies only when some component of SpawnRangeMin is
                        // nonzero.
                        if (spawnRangeMin != Vector3.Zero) {
                            spawnDistance = ParisMath.ClampToAbsoluteMin(spawnDistance, spawnRangeMin);
                        }
                        spawnOffset += new Vector3(
                            spawnDistance.X * (float)Math.Cos(theta) * (float)Math.Sin(phi),
                            spawnDistance.Y * (float)Math.Sin(theta) * (float)Math.Sin(phi),
                            spawnDistance.Z * (float)Math.Cos(phi)
                            );
                        break;
                    case ParticleInstance.SpawnShapes.Rectangle:
                        // Each axis is drawn independently between −SpawnRangeMax and
                        // +SpawnRangeMax. Shapes not handled here leave the offset at the entry's
                        // current offset.
                        Vector3 randomSpawnRange = ParisMath.GetRandom(-spawnRangeMax, spawnRangeMax);
                        if (spawnRangeMin != Vector3.Zero) {
                            randomSpawnRange = ParisMath.ClampToAbsoluteMin(randomSpawnRange, spawnRangeMin);
                        }
                        spawnOffset += randomSpawnRange;
                        break;
                }
                // Accepts the first spawn, or one that moves far enough on X or Y; an axis counts
                // only when its scatter is positive. With both scatters at zero and a previous
                // offset present, no attempt passes.
                Vector3? lastSpawnOffset = entry.LastSpawnOffset;
                if(lastSpawnOffset == null || 
                    (instance.SpawnScatter.X > 0.0F && Math.Abs(lastSpawnOffset.Value.X - spawnOffset.X) >= instance.SpawnScatter.X) || 
                    (instance.SpawnScatter.Y > 0.0F && Math.Abs(lastSpawnOffset.Value.Y - spawnOffset.Y) >= instance.SpawnScatter.Y)) {
                    spawn = true;
                }
            }
            return SpawnRawParticle(instance, emitter, emitterOffset, spawnAngle, spawnOffset);
        }
        private void ParticleAnimMessageTriggered(object sender, AnimMessageEventArgs e) {
            AnimMessageTriggered?.Invoke(this, e);
        }

        /// <summary>
        /// Skips objects that are inactive or already marked for release but not yet removed by
        /// Tick.
        /// </summary>
        public void Render() {
            foreach (ParticleEmitter emitter in _emitters) {
                if(!emitter.ShouldRelease && emitter.Active) {
                    emitter.Render();
                }
            }
            foreach (Particle particle in _particles) {
                if (!particle.ShouldRelease && particle.Active) {
                    particle.Render();
                }
            }
        }
        
        public void RenderDebug() {
            RenderDebugOverlay(Position.ToVector2());
        }
        public void RenderEditor() {
            RenderDebugOverlay(Position.ToVector2());
        }

        public void RenderDebugOverlay(Vector2 position) {
        }

        /// <summary>
        /// A paused system does nothing, and PassiveSpeed is not cleared either. Both loops run
        /// backwards so RemoveAt doesn't shift entries that have not been visited yet. Stopped
        /// emitters are not ticked, but they still keep the system alive unless
        /// ShouldFinishWhenStopped is set.
        /// </summary>
        public void Tick(float deltaTime) {
            if (Paused) return;
            bool keepEmitters = false;
            for (int i = _emitters.Count - 1; i >= 0; i--) {
                ParticleEmitter emitter = _emitters[i];
                if (emitter.Active) {
                    bool stopped = emitter.Stopped;
                    if (!stopped) emitter.Tick(deltaTime);
                    if (!stopped || !ShouldFinishWhenStopped) keepEmitters = true;
                }
                if (emitter.ShouldRelease || !emitter.Active) {
                    if (emitter.Active) emitter.Release();
                    _emitters.RemoveAt(i);
                }

            }
            // The count is taken after emitter cleanup, so emitters added while particles tick are
            // detected by the finish check.
            int emitterCount = _emitters.Count;

            for (int i = _particles.Count - 1; i >= 0; i--) {
                Particle particle = _particles[i];
                if (particle.Active) particle.Tick(deltaTime);
                if (particle.ShouldRelease || !particle.Active) {
                    if (particle.Active) particle.Release();
                    _particles.RemoveAt(i);
                }
            }
            // Cleared after every unpaused tick, so a value set before Tick applies to that tick
            // only.
            PassiveSpeed = Vector3.Zero;

            // Example: ShouldFinishWhenStopped true, every emitter stopped, no emitter added
            // during particle ticks and no particles left gives Finished. Only Reset sets it back
            // to false.
            if (!keepEmitters && _emitters.Count == emitterCount) {
                if (_particles.Count == 0) {
                    Finished = true;
                }
            }
            // Rebuilt from scratch each tick from the particles that survived this tick.
            if (TrackAttackBoxes) {
                _attackBoxes.Clear();
                foreach(Particle p in _particles) {
                    for(int i = 0; i < p.Animator.GetAttackBoxCount(); i++) {
                        _attackBoxes.Add(p.Animator.GetAttackBox(i, true));
                    }
                }
            }
            if (TrackVulnerabilityBoxes) {
                _vulnerabilityBoxes.Clear();
                foreach (Particle p in _particles) {
                    for (int i = 0; i < p.Animator.GetVulnerabilityBoxCount(); i++) {
                        _vulnerabilityBoxes.Add(p.Animator.GetVulnerabilityBox(i, true));
                    }
                }
            }
        }

    }
}
