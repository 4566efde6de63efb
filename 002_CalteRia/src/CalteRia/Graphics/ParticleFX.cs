/*
 * Places one or more particle system projects in a scene as a single game object. Each definition
 * with a non-empty Path loads a project into its own ParticleSystem, wrapped together with a
 * running timer. Position, flip, angle offset, passive speed and stop behaviour set here are
 * pushed to every wrapped system. Tick advances each system, stops its emitters once its timer
 * crosses TimeLimit, and deactivates the object outside editor mode when every system reports
 * Finished. In the editor, RenderEditor drives the animation from wall-clock time instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Game.Data;
using CalteRia.Scene;
using CalteRia.Types;
using Paris;

namespace CalteRia.Graphics {
	public class ParticleFX : GameObject2d, IAutoScrollObject {
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("")]
		public List<ParticleFXSystemDefinition> Definitions { get; set; } = new List<ParticleFXSystemDefinition>();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Time limit for this FX project. If set to non-zero, then stop any looping emitters at this limit.")]
		public float TimeLimit { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class")]
		[Description("Should this particle start with auto-scrolling applied?")]
		public bool StartWithAutoScroll { get; set; } = true;

		private List<ParticleSystemInstance> _particleSystemInstances = [];
		private float _lastEditorTick = 0;

		private AnglePair _angleOffset = new AnglePair();
		private Vector3 _passiveSpeed = Vector3.Zero;
		private bool _shouldFinishWhenStopped = true;

		/// <summary>
		/// Pairs a ParticleSystem with the time it has run since its last Reset; the TimeLimit
		/// check counts from that time.
		/// </summary>
		internal class ParticleSystemInstance {
			public ParticleSystem ParticleSystem = null;
			public float TimeAlive = 0;
			public ParticleFXSystemDefinition Definition = null;

			public void Init() {
				ParticleSystem.Init();
			}

			/// <summary>
			/// The system reference is dropped afterwards, so the wrapper must not be used again;
			/// every caller clears the list right after this.
			/// </summary>
			public void Uninit(bool pooled) {
				ParticleSystem.Uninit(pooled);
				ParticleSystem = null;
			}

			public void Reset() {
				ParticleSystem.Reset();
				TimeAlive = 0;
			}

			/// <summary>
			/// StopEmitters fires only on the tick that crosses the limit. With a limit of 2, going
			/// from 1.98 to 2.013 stops the emitters once; the next tick starts from 2.013, which
			/// is not below 2, so it does not fire again. Reset sets TimeAlive back to 0, so the
			/// stop can fire again. A limit of 0 turns the check off.
			/// </summary>
			public void Tick(float deltaTime, float timeLimit) {
				float timeAliveOld = TimeAlive;
				TimeAlive += deltaTime;
				if(timeLimit > 0 && TimeAlive >= timeLimit && timeAliveOld < timeLimit) {
					ParticleSystem.StopEmitters();
				}
				ParticleSystem.Tick(deltaTime);
			}
		}

		public override Vector3 Position {
			get {
				return base.Position;
			}
			set {
				if(base.Position != value) {
					base.Position = value;
					foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
						particleSystemInstance.ParticleSystem.Position = value;
					}
				}

				// Before initialization, the new position also becomes each system's starting
				// position.
				if(!Initialized) {
					foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
						particleSystemInstance.ParticleSystem.InitialPosition = value;
					}
				}

				// In the editor, moving the object restarts, from the new position, any system
				// that has finished or has reached TimeLimit.
				if(ContextManager.Singleton.EditorMode) {
					foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
						if(particleSystemInstance.ParticleSystem.Finished || particleSystemInstance.TimeAlive >= TimeLimit) {
							particleSystemInstance.ParticleSystem.InitialPosition = value;
							particleSystemInstance.Reset();
							particleSystemInstance.ParticleSystem.StartEmitters();
						}
					}
				}
			}
		}

		public override bool HorizontalFlipped {
			get { return base.HorizontalFlipped; }
			set { 
				base.HorizontalFlipped = value;
				// This passes on the value read back from the base getter, not the argument.
				foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
					particleSystemInstance.ParticleSystem.HorizontalFlipped = HorizontalFlipped;
			}
		}

		public AnglePair AngleOffsetRadians {
			get { return _angleOffset; }
			set {
				_angleOffset = value;
				foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
					particleSystemInstance.ParticleSystem.AngleOffsetRadians = value;
				}
			}
		}

		public bool ShouldFinishWhenStopped {
			get { return _shouldFinishWhenStopped; }
			set {
				_shouldFinishWhenStopped = value;
				foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
					particleSystemInstance.ParticleSystem.ShouldFinishWhenStopped = value;
				}
			}
		}

		public Vector3 PassiveSpeed {
			get { return _passiveSpeed; }
			set {
				_passiveSpeed = value;
				foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
					particleSystemInstance.ParticleSystem.PassiveSpeed = value;
				}
			}
		}

		public override bool Disposed {
			set {
				// Systems are released only when the value changes from not disposed to disposed,
				// so setting true twice does not uninit twice. The PoolObject flag is passed on to
				// each Uninit.
				bool disposedState = Disposed;
				base.Disposed = value;
				if(Disposed && !disposedState) {
					foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
						particleSystemInstance.Uninit(PoolObject);
					_particleSystemInstances.Clear();
				}
			}
		}

		public ParticleFX() {
		}

		public bool CanAutoScroll { get; set; }
		public bool CanDespawnOutsideAutoScroll { get => true; }
		public bool ShouldSpawnFromAutoScrollEdge { get => false; }
		public float AutoScrollSpeedFactor { get => EngineSettings.Singleton.AutoScrollParticleSpeedFactor; }

		/// <summary>
		/// Stores the speed and pushes it to every current system, the same as setting
		/// PassiveSpeed.
		/// </summary>
		public void ApplyAutoScrollMotion(Vector3 speed) {
			_passiveSpeed = speed;
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
				particleSystemInstance.ParticleSystem.PassiveSpeed = _passiveSpeed;
			}
		}

		public override void Init() {
			base.Init();
			foreach(ParticleFXSystemDefinition definition in Definitions) {
				if(!string.IsNullOrEmpty(definition.Path)) {
					ParticleSystemInstance particleSystem = new ParticleSystemInstance() {
						ParticleSystem = new ParticleSystem() {
							Project = ContextManager.Singleton.LoadContent<ParticleSystemProject>(definition.Path),
						},
					};
					particleSystem.ParticleSystem.Init();
					particleSystem.ParticleSystem.Reset();
					_particleSystemInstances.Add(particleSystem);
				}
			}

			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.Init();
		}

		public override void Uninit() {
			base.Uninit();
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.Uninit(PoolObject);
			_particleSystemInstances.Clear();
		}

		public override void Reset() {
			base.Reset();
			CanAutoScroll = StartWithAutoScroll;

			// If the list is empty, for example after Uninit or disposal cleared it, the systems
			// are rebuilt from Definitions, which lets a pooled object be reused.
			if(_particleSystemInstances.Count == 0) {
				foreach(ParticleFXSystemDefinition definition in Definitions) {
					if(!string.IsNullOrEmpty(definition.Path)) {
						ParticleSystemInstance particleSystem = new ParticleSystemInstance() {
							ParticleSystem = new ParticleSystem() {
								Project = ContextManager.Singleton.LoadContent<ParticleSystemProject>(definition.Path),
							},
						};
						particleSystem.ParticleSystem.Init();
						_particleSystemInstances.Add(particleSystem);
					}
				}
			}

			// Each system then restarts at the current position, with a default angle offset and
			// the current ShouldFinishWhenStopped, and its timer goes back to 0.
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
				particleSystemInstance.ParticleSystem.AngleOffsetRadians = new AnglePair();
				particleSystemInstance.ParticleSystem.InitialPosition = Position;
				particleSystemInstance.ParticleSystem.Position = Position;
				particleSystemInstance.ParticleSystem.ShouldFinishWhenStopped = ShouldFinishWhenStopped;
				particleSystemInstance.Reset();
			}
		}

		public override void Tick(float deltaTime) {
			base.Tick(deltaTime);

			// With no systems the loop never clears this flag, so the object counts as finished
			// and, outside the editor, goes inactive on its first tick.
			bool finished = true;
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
				particleSystemInstance.Tick(deltaTime, TimeLimit);
				if(!particleSystemInstance.ParticleSystem.Finished)
					finished = false;
			}

			if(finished) {
				if(!ContextManager.Singleton.EditorMode) {
					Active = false;
				}
			}
		}

		public override Microsoft.Xna.Framework.Rectangle GetSelectionZone() {
			// The selection box is a 16-by-16 square spanning -8 to 8 on each axis, passed with
			// Position2D to ParisMath.OffsetExt.
			return ParisMath.OffsetExt(new Rectangle(-8, -8, 16, 16), Position2D);
		}

		public override void Render() {
			base.Render();
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.ParticleSystem.Render();
		}

		public override void RenderDebug() {
			base.RenderDebug();
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.ParticleSystem.RenderDebug();
		}

		public override void RenderEditor() {
			base.RenderEditor();
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.ParticleSystem.RenderEditor();

			float time = DateHelper.GetRunningTime();
			// Elapsed wall-clock time is capped at 0.05 seconds. After a 2-second pause, or on the
			// first call while _lastEditorTick is still 0, the systems advance by only 0.05.
			float realDeltaTime = Math.Min(time - _lastEditorTick, 0.05f);
			bool animate = true;
			if(animate) {
				foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances) {
					particleSystemInstance.Tick(realDeltaTime, TimeLimit);
				}
			}
			_lastEditorTick = time;
		}

		public void StartEmitters() {
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.ParticleSystem.StartEmitters();
		}

		public void StopEmitters() {
			foreach(ParticleSystemInstance particleSystemInstance in _particleSystemInstances)
				particleSystemInstance.ParticleSystem.StopEmitters();
		}

		public override void LoseFocus() {
			base.LoseFocus();
			// Only pooled objects stop their emitters and go inactive when they lose focus; other
			// objects keep running.
			if(PoolObject) {
				StopEmitters();
				Active = false;
			}
		}
	}
}
