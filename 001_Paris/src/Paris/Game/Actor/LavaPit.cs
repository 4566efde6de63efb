/*
 * Extends the pit hazard with two optional overlay animators, a main overlay and an embers
 * overlay, which are initialised, ticked, positioned and rendered alongside the pit's own
 * animator. Opening is a separate state: Open enters it only when the pit is closed. On entry it
 * marks the pit open, plays the overlay opening animation and, on the authority instance, launches
 * one projectile per overlay anchor point; when that animation finishes it returns to idle.
 * StartOpen decides the open state on Reset, replacing the value the base Reset sets.
 */
using CalteRia;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using Paris.Game.System;
using Paris.System.FSM;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Paris.System.Utilities;
using Paris.Game.Actor;
using CalteRia.Context;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;

namespace Paris.Game.Actor
{
	public class LavaPit : Manhole
	{
		// ========
		//  CONST
		// ========
		private const string CATEGORY_CLASS_LAVAPIT = "Class - Lava Pit";
		private const string CATEGORY_INSTANCE_LAVAPIT = "Instance - Lava Pit";
		// ===========
		//  VARIABLE
		// ===========
		protected AnimatedObject2d _overlayAnimator;
		/// <summary>
		/// Each overlay exists only after a non-empty animation set path is assigned, and Uninit
		/// discards it.
		/// </summary>
		protected AnimatedObject2d _embersOverlayAnimator;
		/// <summary>
		/// Resolved in Init outside editor mode; in the editor it stays unset, and with no attack
		/// no projectiles are launched.
		/// </summary>
		protected ProjectileAttackStats _openAttack;
		// ===========
		//  PROPERTY
		// ===========
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LAVAPIT)][Description("")]	public string OpenAttackName { get; set; } = "LavaPitOpen";
		/// <summary>
		/// Added to Position.Z to give the projectiles' spawn height.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LAVAPIT)][Description("")]	public float ProjectileSpawnOffsetZ { get; set; } = 32f;
		/// <summary>
		/// These IDs get their Source bound to the matching overlay in Init.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LAVAPIT)][Description("Overlay Idle animation")] public AnimationID OverlayIdleAnimation { get; set; } = new();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LAVAPIT)][Description("Overlay Opening animation")] public AnimationID OverlayOpeningAnimation { get; set; } = new();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LAVAPIT)][Description("Embers Overlay Idle animation")] public AnimationID EmbersOverlayIdleAnimation { get; set; } = new();
		[AnimationPath][GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]				[Category(CATEGORY_CLASS_LAVAPIT)][Description("Overlay Animation Set")]	public string OverlayAnimationSet
		{
			get => _overlayAnimator == null ? "" : _overlayAnimator.AnimationSetPath;
			set
			{
				// An empty or null path is ignored, so it neither clears nor replaces an overlay;
				// the first non-empty path creates one. In editor mode the overlay is initialised
				// at once so it can be shown.
				if(!string.IsNullOrEmpty(value))
				{
					_overlayAnimator ??= new AnimatedObject2d();
					_overlayAnimator.AnimationSetPath = value;
					if(ContextManager.Singleton.EditorMode)
					{
						_overlayAnimator.Init();
					}
				}
			}
		}
		[AnimationPath][GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]				[Category(CATEGORY_CLASS_LAVAPIT)][Description("Embers Overlay Animation Set")] public string EmbersOverlayAnimationSet
		{
			get => _embersOverlayAnimator == null ? "" : _embersOverlayAnimator.AnimationSetPath;
			set
			{
				// Follows the same rules as OverlayAnimationSet.
				if(!string.IsNullOrEmpty(value))
				{
					_embersOverlayAnimator ??= new AnimatedObject2d();
					_embersOverlayAnimator.AnimationSetPath = value;
					if(ContextManager.Singleton.EditorMode)
					{
						_embersOverlayAnimator.Init();
					}
				}
			}
		}
		/// <summary>
		/// Per-instance initial open state, applied on every Reset.
		/// </summary>
		[GameObjectAttributes]																		[Category(CATEGORY_INSTANCE_LAVAPIT)][Description("")]	public bool StartOpen { get; set; } = false;
		// ======
		//  GET
		// ======
		public override bool IsVisibleOnScreen
		{
			get => base.IsVisibleOnScreen;
			// Visibility is copied to each existing overlay so the overlays follow the pit.
			protected set
			{
				base.IsVisibleOnScreen = value;
				if(_overlayAnimator != null)
				{
					_overlayAnimator.IsVisibleOnScreen = value;
				}
				if(_embersOverlayAnimator != null)
				{
					_embersOverlayAnimator.IsVisibleOnScreen = value;
				}
			}
		}
		// ========
		//  STATE
		// ========
		protected enum LavaPitState : int
		{
			/// <summary>
			/// State ID, cast to byte for _fsm.ChangeState, that enters StateOpening.
			/// </summary>
			Opening = 7
		}
		// =======
		//  BASE
		// =======
		public LavaPit() : base() { }
		public override void Init()
		{
			base.Init();
			if(_overlayAnimator != null)
			{
				_overlayAnimator.Init();
				// Binding the Source makes these IDs resolve against the overlay's animation set.
				OverlayIdleAnimation.Source = _overlayAnimator;
				OverlayOpeningAnimation.Source = _overlayAnimator;
			}
			if(_embersOverlayAnimator != null)
			{
				_embersOverlayAnimator.Init();
				EmbersOverlayIdleAnimation.Source = _embersOverlayAnimator;
			}
			if(!ContextManager.Singleton.EditorMode)
			{
				_openAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(OpenAttackName);
				// An empty attack name is accepted; any other name must resolve to an attack, or
				// Init asserts.
				Assert.Throw(string.IsNullOrEmpty(OpenAttackName) || _openAttack != null, "Invalid LavaPit open attack name (must be ProjectileAttackStats): {0}", OpenAttackName);
			}
		}
		protected override void AddStates()
		{
			base.AddStates();
			// Registers StateOpening so that Open can switch to it.
			_fsm.AddState(new FSM.State(StateOpening));
		}
		public override void Reset()
		{
			base.Reset();
			// Replaces the open value that the base Reset set.
			_isOpen = StartOpen;
			if(_overlayAnimator != null)
			{
				_overlayAnimator.Reset();
				// An open pit starts with its overlay stopped; a closed one plays the idle
				// overlay.
				if(_isOpen)
				{
					_overlayAnimator.Stop();
				}
				else
				{
					_overlayAnimator.Play(OverlayIdleAnimation.ID);
				}
				_overlayAnimator.HorizontalFlipped = HorizontalFlipped;
			}
			if(_embersOverlayAnimator != null)
			{
				_embersOverlayAnimator.Reset();
				// The embers play their idle animation whatever the open state.
				_embersOverlayAnimator.Play(EmbersOverlayIdleAnimation.ID);
				_embersOverlayAnimator.HorizontalFlipped = HorizontalFlipped;
			}
		}
		public override void Tick(float deltaTime)
		{
			// The overlays advance before base.Tick runs.
			_overlayAnimator?.Tick(deltaTime);
			_embersOverlayAnimator?.Tick(deltaTime);
			base.Tick(deltaTime);
		}
		public override void PostTick(float deltaTime)
		{
			base.PostTick(deltaTime);
			if(_overlayAnimator != null)
			{
				// Overlays are placed after base.PostTick at the same Position + AnimationOffset
				// as the pit's animation.
				_overlayAnimator.SetPosition(Position + AnimationOffset);
			}
			if(_embersOverlayAnimator != null)
			{
				_embersOverlayAnimator.SetPosition(Position + AnimationOffset);
			}
		}
		public override void Uninit()
		{
			base.Uninit();
			if(_overlayAnimator != null)
			{
				_overlayAnimator.Uninit();
				// Nulled so the set-path getters read empty and a later assignment builds fresh
				// animators.
				_overlayAnimator = null;
			}
			if(_embersOverlayAnimator != null)
			{
				_embersOverlayAnimator.Uninit();
				_embersOverlayAnimator = null;
			}
		}
		public override void Render()
		{
			base.Render();
			// Overlays are drawn only when the pit is on screen and its animator would render,
			// each 0.01 below the pit's render priority.
			if(IsVisibleOnScreen && ShouldRenderAnimator)
			{
				bool auxAnimatorVisibleAndRendered = Animator.VisibleAndRendered;
				float auxPriority = GetRenderPriority();
				if(_overlayAnimator?.Visible == true)
				{
					_overlayAnimator.Render(auxPriority - 0.01f);
				}
				if(_embersOverlayAnimator?.Visible == true)
				{
					_embersOverlayAnimator.Render(auxPriority - 0.01f);
				}
			}
		}
		// ========
		//  CORE
		// ========
		public void Open()
		{
			// A pit that is already open ignores the call, so repeated calls do not restart the
			// opening.
			if(!IsOpen)
			{
				_fsm.ChangeState((byte)LavaPitState.Opening);
			}
		}
		// =========
		//  STATES
		// =========
		public void StateOpening(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				// This state needs an overlay animator: it is used here, in Tick and in Destructor
				// without a null check.
				case FSM.StateStep.Constructor:
					// Update state
					_isOpen = true;
					// Set animations
					Animator.CurrentAnimationID = ActiveAnimation.GetAnimID();
					_overlayAnimator.Play(OverlayOpeningAnimation.ID);
					// Throw attack projectiles
					if(_openAttack != null && HasAuthority)
					{
						// Calc projectiles data
						for(int i = 0; i < _overlayAnimator.GetAnchorPointCount(); i++)
						{
							// Each overlay anchor point spawns one projectile, with the anchor
							// moved by Position.Z on Y.
							Vector2 auxShootPos = _overlayAnimator.GetAnchorPoint(i, true) + new Vector2(0f, Position.Z);
							// The Y term reduces to the anchor's Y; height is Position.Z plus
							// ProjectileSpawnOffsetZ.
							Vector3 auxShootPos3D = new(auxShootPos.X, Position.Y + (auxShootPos.Y - Position.Y), Position.Z + ProjectileSpawnOffsetZ);
							// Anchor names carry two launch angles in degrees after one colon,
							// such as "spout:30,45". A name without exactly one colon, or without
							// exactly two comma-separated values, launches nothing.
							string[] auxNameParts = _overlayAnimator.GetAnchorName(i).Split(':');
							if(auxNameParts.Length == 2)
							{
								string[] auxAngles = auxNameParts[1].Split(',');
								if(auxAngles.Length == 2)
								{
									// Solve X
									float auxDirX = float.Parse(auxAngles[0]);
									// float.Parse throws on a value that is not a number.
									float auxDirX2 = ParisMath.DegreeToRadian(auxDirX);
									Vector2 auxDirX2D = ParisMath.Vector2FromAngle(auxDirX2);
									// Solve Z
									float auxDirZ = float.Parse(auxAngles[1]);
									float auxDirZ2 = ParisMath.DegreeToRadian(auxDirZ);
									// The first angle gives a ground-plane direction. That
									// direction is scaled by the first component of the second
									// angle's vector, and its second component becomes the launch
									// direction's Z.
									Vector2 auxDirZ2D = ParisMath.Vector2FromAngle(auxDirZ2);
									// Combine
									Vector3 auxShootDir = new(auxDirZ2D.X * auxDirX2D.X, auxDirZ2D.X * auxDirX2D.Y, auxDirZ2D.Y);
									// Launch it
									Projectile.Spawn(this, _openAttack, auxShootPos3D, auxShootDir, null, 0, true);
								}
							}
						}
					}
					break;
				// ===========
				//  TICK
				// ===========
				case FSM.StateStep.Tick:
					// Check end of animation
					if(_overlayAnimator.Finished)
					{
						// Returns to idle once the opening overlay has finished; _isOpen stays
						// true.
						_fsm.ChangeState((byte)HazardState.Idle);
					}
					break;
				case FSM.StateStep.Destructor:
					// Stopping the overlay on exit leaves an open pit with its overlay stopped, as
					// Reset does for StartOpen.
					_overlayAnimator.Stop();
					break;
			}
		}
	}
}
