using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.System.Utilities;
using CalteRia.Types;
using Paris;

namespace CalteRia.Graphics {
	/// <summary>
	/// Pooled emitter. _entries holds one ParticleInstanceEntry per ParticleInstance of Pattern,
	/// matched by index, so both lists must stay the same length.
	/// </summary>
	public class ParticleEmitter : IPoolable
	{
		private float _timeAlive = 0;
		private List<ParticleInstanceEntry> _entries = [];

		public ParticleEmitter()
		{
		}

		public ParticleSystem System { get; set; }
		public ParticleEmitterPattern Pattern { get; set; }
		public ParticleEmitterInstance Instance { get; set; }

		public Vector3 InitialPosition { get; set; }
		public Vector3 InitialOffset { get; set; }


		public bool Active { get; set; }
		public bool ShouldRelease { get; set; }

		public bool Stopped { get; set; }

		public Vector3 Offset { get; set; }

		// Reset - put the particle emitter in the initialized state.
		public void Reset() {
			Active = true;
			ShouldRelease = false;
			Stopped = false;
			// Offset is restored from InitialOffset on every Reset, so any change made to it while
			// running is lost.
			Offset = InitialOffset;

			ResetEntries();

			_timeAlive = 0;
		}

		// Release - clear the particle emitter's state
		public void Release() {
			// Release drops all references, and ResetEntries dereferences Pattern, so Pattern must
			// be set again before the next Reset.
			Active = false;
			ShouldRelease = false;
			System = null;
			Pattern = null;
			Instance = null;
			_entries.Clear();
		}

		// Reset or initialize instance entries
		public void ResetEntries() {
			// Rebalance first so that _entries[i] exists for every index this loop resets.
			RebalanceEntries();
			List<ParticleInstance> particleInstances = Pattern.ParticleInstances;
			for(int i = 0; i < particleInstances.Count; i++) {
				ResetEntry(i);
			}
		}

		public void ResetEntry(int i) {
			ParticleInstanceEntry entry = _entries[i];
			ParticleInstance particleInstance = Pattern.ParticleInstances[i];
			entry.Reset(particleInstance);
		}

		public void RebalanceEntries() {
			List<ParticleInstance> particleInstances = Pattern.ParticleInstances;

			// Add new entries for particle types to this emitter
			while(_entries.Count < particleInstances.Count) {
				_entries.Add(new ParticleInstanceEntry());
				// New entries are reset at once so they begin with their instance's state rather
				// than defaults.
				ResetEntry(_entries.Count - 1);
			}

			// Remove old entries for particle types in the emitter
			while(_entries.Count > particleInstances.Count) {
				_entries.RemoveAt(_entries.Count - 1);
			}
		}

		// Tick - update the particle emitter.
		public void Tick(float deltaTime) {
			// A stopped instance or pattern releases the emitter at once without marking entries
			// as ended.
			if(Instance.Stopped || Pattern.Stopped) {
				ShouldRelease = true;
				return;
			}

			// Spawning starts only once _timeAlive is above EmitterClassDelay +
			// EmitterInstanceDelay. For example, 0.5 + 0.25 means the first tick past 0.75 s.
			_timeAlive += deltaTime;

			List<ParticleInstance> particleInstances = Pattern.ParticleInstances;
			// Rebalanced every tick so that indexing _entries by i stays valid if the pattern's
			// instance count has changed.
			RebalanceEntries();

			// Spawn new particles if the alive time exceeds the required delay
			if(_timeAlive > Pattern.EmitterClassDelay + Instance.EmitterInstanceDelay) {
				for(int i=0;i < particleInstances.Count;i++) {
					ParticleInstance particleInstance = particleInstances[i];
					ParticleInstanceEntry entry = _entries[i];
					if(!entry.HasEnded && !particleInstance.Disabled) {
						entry.Timer -= deltaTime;

						// Spawn a new particle
						if(entry.Timer <= 0) {
							bool spawnParticle = true;

							if(particleInstance.SpawnChance < 1f) {
								// Use random spawn chance for the new particle
								double chance = ParisMath.GetRandom();
								if(chance > particleInstance.SpawnChance) {
									spawnParticle = false;
								}
							}

							// Spawn new particle and extra particles
							if(spawnParticle) {
								Particle particle = System.SpawnParticle(particleInstance, this, Offset, entry);
								if(particle != null) {
									for(int extraIndex = 0; extraIndex < particleInstance.SpawnExtraParticlesPerEmit; extraIndex++) {
										// Extra angles grow as 1,1,2,2… times the spread, and the
										// sign alternates with the parity of (SpawnLoopCount +
										// extraIndex). Loop 0 gives -1,+1,-2,+2 spreads and loop 1
										// gives +1,-1,+2,-2.
										AnglePair degreeToRadian = ParisMath.DegreeToRadian(particleInstance.AngleSpreadPerExtraParticle);

										// Spawn extra particle
										Particle particle2 = System.SpawnRawParticle(
											particleInstance,
											this,
											Offset,
											particle.InitialAngle + (float)(((extraIndex / 2) + 1) * ((((entry.SpawnLoopCount + extraIndex) % 2) == 0) ? -1 : 1)) * degreeToRadian,
											particle.InitialRawSpawnOffset
										);
									}

									// Set new angle in entry
									if(particle.Instance.AngleScatter != AnglePair.Zero) {
										entry.LastAngle = particle.InitialAngle;
									}

									// Set new spawn offset in entry
									entry.LastSpawnOffset = particle.InitialOffset;
								}

							}

							// The offset step and loop count advance even when the chance roll
							// failed or SpawnParticle returned null.
							entry.CurrentOffset += particleInstance.OffsetStep;
							entry.SpawnLoopCount++;

							// End the entry once the maximum loop count is reached
							if(particleInstance.SpawnMaxLoops > 0 && !(entry.SpawnLoopCount < particleInstance.SpawnMaxLoops))
								entry.HasEnded = true;

							// A SpawnMaxLoops of 0 means no loop cap. Adding the interval rather
							// than assigning it carries overshoot forward: a timer of -0.02 plus
							// 0.5 leaves 0.48. A non-looping pattern emits each entry once.
							if(Pattern.Looping)
								entry.Timer += ParisMath.GetRandom(particleInstance.SpawnIntervalMin, particleInstance.SpawnIntervalMax);
							else
								entry.HasEnded = true;
						}
					}
				}

				// Verify whether this emitter should die once it's finished its cycle
				bool active = false;
				// The emitter is released when every entry has ended or is disabled, and also when
				// the pattern has no instances. This check runs only after the start delay.
				for(int i = 0; i < _entries.Count; i++) {
					if(!_entries[i].HasEnded && !particleInstances[i].Disabled) {
						active = true;
					}
				}

				if(!active)
					ShouldRelease = true;
			}
		}

		// Render - draw the particle emitter
		public void Render() {
		}



	}
}
