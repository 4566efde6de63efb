/*
 * A flying enemy that either hovers and roams between wander spots with a sine-driven vertical
 * bob, or, when UTurnMovementType is not None, flies a scripted U-turn pass: it is placed outside
 * one side of the camera, flies forward, then diagonally, then along a curved reversal, then
 * escapes and despawns once off screen. _uturnState holds the U-turn state in progress, with
 * byte.MaxValue meaning none. Idle, Pending, Roaming and the ends of attack and hurt all go back
 * to that state, so an interruption resumes the pass. While an authoritative U-turn state runs, it
 * tests a reach rectangle against player vulnerability boxes and switches to the default attack on
 * a hit.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Types;
using CalteRia.System;
using System.ComponentModel;
using CalteRia;
using CalteRia.Graphics;
using System.Linq;
using Paris.Game.Actor.Movement;
using CalteRia.Context;
using Paris.System.FSM;
#endregion
namespace Paris.Game.Actor
{
	public abstract class Buzzer:EnemySpawnGroupWander
	{
		#region FSM
		/// <summary>
		/// Values start at 40 and are cast to byte for the FSM; Turn is also refused as a networked
		/// state change.
		/// </summary>
		public enum BuzzerState
		{
			Turn=40,
			UTurnForward,
			UTurnDiagonal,
			UTurnReverse,
			UTurnEscape,
			Custom
		}
		#endregion
		#region Constants
		protected const string CATEGORY_CLASS_BUZZER="Class - Buzzer";
		protected const string CATEGORY_INSTANCE_BUZZER="Instance - Buzzer";
		/// <summary>
		/// Fraction of UTurnReverseDuration at which the Turn animation starts during the reversal,
		/// e.g. 0.65 × 2.5 s = 1.625 s.
		/// </summary>
		private const float UTURN_REVERSE_TURNING_POINT_PROGRESS=0.65f;
		/// <summary>
		/// Play speed of the Turn animation during the reversal and escape; it is set back to 1
		/// when the animation finishes or the state exits.
		/// </summary>
		private const float UTURN_REVERSE_TURN_ANIMATION_SPEED=0.3f;
		/// <summary>
		/// Seconds over which the reversal blends from the position held at its start onto the
		/// computed curve.
		/// </summary>
		private const float UTURN_REVERSE_RESUME_DURATION=0.3f;
		#endregion
		#region Variables
		/// <summary>
		/// Phase of the vertical bob, advanced by deltaTime × MotionSpeed × 2π, so MotionSpeed is
		/// in cycles per second. Idle, Roaming and Turn share it, so the bob carries on across
		/// those states without restarting.
		/// </summary>
		protected float _accumulatedTime;
		/// <summary>
		/// Reach rectangle relative to the actor; it is offset to the actor and lifted by
		/// Position.Z before it is tested or drawn.
		/// </summary>
		protected Rectangle _reach;
		/// <summary>
		/// byte.MaxValue means no U-turn is in progress; any other value is the BuzzerState that
		/// interrupted states return to.
		/// </summary>
		protected byte _uturnState=byte.MaxValue;
		/// <summary>
		/// Origin of the reversal curve; the curve offsets are added to it each tick.
		/// </summary>
		protected Vector3 _uturnReverseStartPosition=Vector3.Zero;
		/// <summary>
		/// Position the reversal blends away from over UTURN_REVERSE_RESUME_DURATION; the
		/// constructor sets it to the same value as the start position.
		/// </summary>
		protected Vector3 _uturnReverseResumePosition=Vector3.Zero;
		/// <summary>
		/// HorizontalValue captured when the reversal begins, so flipping the sprite mid-curve does
		/// not change the curve; the escape flies the opposite way.
		/// </summary>
		protected float _uturnReverseDirection;
		/// <summary>
		/// Seconds spent in the current U-turn state; each U-turn state constructor resets it to
		/// zero.
		/// </summary>
		protected float _uturnStateTimer;
		#endregion
		#region Properties
		#region Class
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("")]
		public float FlyHeight { get; set; }=100f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Motion Range")]
		public float MotionRange { get; set; }=50f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Motion Speed")]
		public float MotionSpeed { get; set; }=2f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Offset in X to place the buzzer outside the screen before the U-Turn.")]
		public float UTurnStartOffset { get; set; }=50f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_INSTANCE_BUZZER)]
		[Description("Offset in X to place the buzzer outside the screen before the U-Turn.")]
		public float UTurnExtraStartOffset { get; set; }=50f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Duration of the forward before the U-Turn")]
		public float UTurnForwardDuration { get; set; }=2f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Acceleration as the U-Turn goes ahead")]
		public float UTurnForwardAcceleration { get; set; }=300f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Max Speed as the U-Turn goes ahead")]
		public float UTurnForwardSpeed { get; set; }=90f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Acceleration as the U-Turn goes diagonal")]
		public float UTurnDiagonalAcceleration { get; set; }=90f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Max Speed as the U-Turn goes diagonal")]
		public float UTurnDiagonalSpeed { get; set; }=30f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Duration of the diagonal before the U-Turn")]
		public float UTurnDiagonalDuration { get; set; }=3f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Duration for reversal to complete")]
		public float UTurnReverseDuration { get; set; }=2.5f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("How much horizontal displacement to apply on the circular reversal curve")]
		public float UTurnReverseDisplacementX { get; set; }=224f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("How much vertical displacement to apply on the circular reversal curve")]
		public float UTurnReverseDisplacementY { get; set; }=96f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Acceleration after the U-Turn reverse completes")]
		public float UTurnEscapeAcceleration { get; set; }=1400f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_BUZZER)]
		[Description("Max Speed after the U-Turn reverse completes")]
		public float UTurnEscapeSpeed { get; set; }=300f;
		#endregion
		#region Instance
		/// <summary>
		/// None disables the U-turn pass, and the buzzer roams instead.
		/// </summary>
		public enum UTurnMovementTypes { None=0, Upward, Downward }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_BUZZER)]
		[Description("U-Turn movement type")]
		public UTurnMovementTypes UTurnMovementType { get; set; }
		/// <summary>
		/// Vertical direction of the pass: Upward gives -1 and Downward gives +1. It drives the
		/// diagonal's Y component, the reversal's Y offset (negated) and the escape's slight drift.
		/// </summary>
		public float UTurnDiagonalVerticalValue=>UTurnMovementType switch{
			UTurnMovementTypes.None=>0,
			UTurnMovementTypes.Upward=>-1,
			UTurnMovementTypes.Downward=>1,
			_=>0
		};
		#endregion
		protected override bool CanWallSplat=>false;
		protected override bool CanFall=>false;
		protected override bool CanStepJump=>false;
		/// <summary>
		/// Without PLAYFIELD collision and where the scene forbids spawning over pits, any Z below
		/// 0 is clamped to 0, so the buzzer cannot sink under the floor.
		/// </summary>
		public override Vector3 Position
		{
			get{
				return base.Position;
			}
			set{
				if(value.Z<0
					&&BodyComponent!=null
					&&(BodyComponent.CollisionMask&CalteRia.Physic.CollisionFlag.PLAYFIELD)==0
					&&Scene!=null
					&&!Scene.AllowSpawningOverPits
				){
					value=ParisMath.WithZ(value,0);
				}
				base.Position=value;
			}
		}
		/// <summary>
		/// Under the same conditions as the Position setter, Z at or below 0 counts as grounded
		/// without asking the base class.
		/// </summary>
		public override bool IsOnGround
		{
			get
			{
				if(BodyComponent!=null
					&&(BodyComponent.CollisionMask&CalteRia.Physic.CollisionFlag.PLAYFIELD)==0
					&&Scene!=null
					&&!Scene.AllowSpawningOverPits
					&&Position.Z<=0
				){
					return true;
				}
				return base.IsOnGround;
			}
		}
		public override bool ShouldNotifyDespawn=>true;
		#endregion
		/// <summary>
		/// The buzzer can neither be grabbed nor grab.
		/// </summary>
		public Buzzer()
		{
			CanBeGrabbed=false;
			CanGrab=false;
		}
		#region Methods
		/// <summary>
		/// In editor mode the idle animation is played, so the placed object shows a pose.
		/// </summary>
		public override void Init()
		{
			base.Init();
			if(ContextManager.Singleton.EditorMode){
				PlayAnimation(GetIdleAnim(),false,1);
			}
		}
		/// <summary>
		/// Clears all U-turn bookkeeping, so a reset instance starts without a pending U-turn
		/// state. Outside the editor, a U-turn buzzer starts hidden: no animation, no shadow, no
		/// PLAYFIELD collision and no playfield passive speed.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			_currentAttackReach=GetAttackReach(_defaultAttack);
			_accumulatedTime=0;
			_uturnState=byte.MaxValue;
			_uturnReverseStartPosition=Vector3.Zero;
			_uturnReverseResumePosition=Vector3.Zero;
			_uturnReverseDirection=0;
			_uturnStateTimer=0;
			if(BodyComponent!=null){
				BodyComponent.Displacement.Acceleration=Vector3.Zero;
				BodyComponent.Displacement.MaxSpeed=Vector3.Zero;
			}
			if(!ContextManager.Singleton.EditorMode && UTurnMovementType!=UTurnMovementTypes.None)
			{
				StopAnimation();
				ToggleShadow(false);
				BodyComponent.CollisionMask&=~CalteRia.Physic.CollisionFlag.PLAYFIELD;
				BodyComponent.IsAffectedByPlayfieldPassiveSpeed=false;
			}
		}
		/// <summary>
		/// Registers the five buzzer states after the base states.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();
			_fsm.AddState(new FSM.State(StateTurn));
			_fsm.AddState(new FSM.State(StateUTurnForward));
			_fsm.AddState(new FSM.State(StateUTurnDiagonal));
			_fsm.AddState(new FSM.State(StateUTurnReverse));
			_fsm.AddState(new FSM.State(StateUTurnEscape));
		}
		/// <summary>
		/// Lifts the placed buzzer by FlyHeight.
		/// </summary>
		public override void OnPlacedInEditor()
		{
			Position=ParisMath.WithZ(Position,Position.Z+FlyHeight);
		}
		#endregion
		#region Attack Methods
		/// <summary>
		/// An attack starts only when the buzzer is ready and Target grants a player token.
		/// </summary>
		protected override bool TryStartAttack(bool isPriorityRequest)
		{
			return IsReadyToAttack && RequestPlayerToken(Target,isPriorityRequest);
		}
		/// <summary>
		/// During a U-turn the pass resumes after the attack instead of taking the base behaviour.
		/// </summary>
		protected override void OnAttackEnd()
		{
			if(_uturnState!=byte.MaxValue){
				_fsm.ChangeState(_uturnState);
				return;
			}
			base.OnAttackEnd();
		}
		#endregion
		#region Hurt Methods
		/// <summary>
		/// Same as after an attack: a U-turn in progress is resumed after the hurt ends.
		/// </summary>
		protected override void OnHurtEnd()
		{
			if(_uturnState!=byte.MaxValue)
			{
				_fsm.ChangeState(_uturnState);
				return;
			}
			base.OnHurtEnd();
		}
		#endregion
		#region Idle Methods
		protected override void StartIdleMovement()
		{
			// Idle movement is managed internally in this class
		}
		#endregion
		#region Debug Methods
		/// <summary>
		/// The reach is drawn with the same offset and Z lift that CheckBuzzerAttackInRange uses.
		/// </summary>
		public override void RenderDebug()
		{
			base.RenderDebug();
			//display reach
			Renderer.Singleton.DrawRectangle(ParisMath.OffsetExt(ParisMath.OffsetExt(_reach,this),0,-(int)Position.Z),Color.BlueViolet,0,false);
		}
		#endregion
		#region Network Methods
		/// <summary>
		/// Turn is never accepted from the network; all other states are left to the base rule.
		/// </summary>
		public override bool CanNetworkChangeToState(byte newState)
		{
			if(newState==(byte)BuzzerState.Turn){
				return false;
			}
			return base.CanNetworkChangeToState(newState);
		}
		#endregion
		#region State Transition Methods
		/// <summary>
		/// Moves X just outside the camera on the side matching the flip. For example, with camera
		/// X 1000, width 480 and offsets 50 + 50, a flipped buzzer goes to 1580 and an unflipped
		/// one to 900. Boundary collision is turned off so it can fly outside the playfield bounds.
		/// </summary>
		private void StartUTurnForward()
		{
			if(HorizontalFlipped){
				Position=ParisMath.WithX(Position,Scene.CurrentCamera.Position.X+Scene.CurrentCamera.Size.X+(UTurnStartOffset+UTurnExtraStartOffset));
			}else{
				Position=ParisMath.WithX(Position,Scene.CurrentCamera.Position.X-(UTurnStartOffset+UTurnExtraStartOffset));
			}
			if(BodyComponent!=null){
				BodyComponent.CollideWithBoundaryX=false;
				BodyComponent.CollideWithBoundaryY=false;
			}
			_uturnState=(byte)BuzzerState.UTurnForward;
			_fsm.ChangeState(_uturnState);
		}
		/// <summary>
		/// Each Start method records _uturnState before changing state, so attack, hurt, idle,
		/// pending and roaming can return to it.
		/// </summary>
		private void StartUTurnDiagonal()
		{
			_uturnState=(byte)BuzzerState.UTurnDiagonal;
			_fsm.ChangeState(_uturnState);
		}
		private void StartUTurnReverse()
		{
			_uturnState=(byte)BuzzerState.UTurnReverse;
			_fsm.ChangeState(_uturnState);
		}
		private void StartUTurnEscape()
		{
			_uturnState=(byte)BuzzerState.UTurnEscape;
			_fsm.ChangeState(_uturnState);
		}
		#endregion
		#region Buzzer U-Turn Methods
		/// <summary>
		/// Only acts with authority; otherwise returns false. Returns true only when an attack
		/// actually starts, and callers use that to skip their own transition on that tick.
		/// </summary>
		private bool CheckBuzzerAttackInRange(float deltaTime)
		{
			if(HasAuthority)
			{
				//find player target colliding with reach
				Player target=null;
				// The rectangle is lifted by Z because the flying buzzer is drawn higher on screen
				// than its ground position.
				Rectangle reach=ParisMath.OffsetExt(_reach,this);
				reach.Y-=(int)Position.Z;
				List<GameObject2d> actors=Scene.GetGameObjectsOfType<Player>();
				// Dead and KO players are skipped. The break leaves only the box loop, so a later
				// matching player replaces an earlier one as the target.
				foreach(var a in Scene.Players.Values)
				{
					Player p=(Player)a;
					if(p.IsDead || p.IsInStateKO)
						continue;
					for(int i=0; i<p.GetVulnerabilityBoxCount(); i++)
					{
						Rectangle target_vb=p.GetVulnerabilityBox(i,true);
						// Depth of the default attack, shifted to this buzzer's Y and compared
						// with the box's 3D depth.
						CalteRia.Types.Range attack_reach_depth=_defaultAttack.Depth.Offset(Position.Y),target_vb_depth=p.Get3DVulnerabilityBoxDepth(i);
						if(ParisMath.IntersectHitboxes(reach,Position.Y,attack_reach_depth,target_vb,p.Position.Y,target_vb_depth))
						{
							target=p;
							break;
						}
					}
				}
				//set target on attack
				SetTarget(target,true);
				//try to start attack
				if(TryStartAttack(false)){
					_fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
					return true;
				}
			}
			return false;
		}
		#endregion
		#region FSM States
		/// <summary>
		/// With authority, a newly spawned buzzer asks for a fresh wander spot.
		/// </summary>
		protected override void SpawnStateSpawning(FSM.StateStep stateStep,float deltaTime)
		{
			base.SpawnStateSpawning(stateStep,deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					if(HasAuthority){
						_selectNewWanderSpot=true;
					}
				break;
			}
		}
		/// <summary>
		/// In Tick, a U-turn buzzer leaves Idle at once, resuming or starting the pass. Otherwise
		/// it bobs and, with authority, takes a wander spot: the side opposite its previous token,
		/// or Left when flipped and Right when not if it holds no valid token. If no token is
		/// granted, it stays idle and tries again next tick.
		/// </summary>
		protected override void StateIdle(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation(IdleAnim.ID,false,1);
				break;
				case FSM.StateStep.Tick:
					if(HasAuthority && UTurnMovementType!=UTurnMovementTypes.None)
					{
						if(_uturnState!=byte.MaxValue)
						{
							_fsm.ChangeState(_uturnState);
						}else{
							StartUTurnForward();
						}
					}else{
						// Continue idle
						_accumulatedTime+=deltaTime*MotionSpeed*MathHelper.TwoPi;
						float f=(float)Math.Sin(_accumulatedTime);
						BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,(f*MotionRange));

						if(HasAuthority)
						{
							if(_selectNewWanderSpot || !_wanderSpotUser.IsValid)
							{
								#region Get Wander Spot
								WanderSpotSide side=WanderSpotSide.Left;
								if(_wanderSpotUser.IsValid){
									side=_wanderSpotUser.Token.Side==WanderSpotSide.Right?WanderSpotSide.Left:WanderSpotSide.Right;
								}else{
									side=HorizontalFlipped?WanderSpotSide.Left:WanderSpotSide.Right;
								}
								_wanderSpotUser.Token=_wanderSpotManager.GetToken(side);
								if(_wanderSpotUser.IsValid){
									_replicateWanderSpot=true;
									_selectNewWanderSpot=false;
									_fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
								}
								#endregion
							}else{
								_fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
							}
						}
					}
				break;
			}
		}
		/// <summary>
		/// A pending U-turn buzzer stays hidden, without animation or shadow; the destructor
		/// resumes the animator and restores the shadow from HasShadow.
		/// </summary>
		protected override void StatePending(FSM.StateStep stateStep,float deltaTime)
		{
			base.StatePending(stateStep,deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					if(UTurnMovementType!=UTurnMovementTypes.None)
					{
						StopAnimation();
						ToggleShadow(false);
					}
				break;
				case FSM.StateStep.Tick:
					if(HasAuthority && UTurnMovementType!=UTurnMovementTypes.None)
					{
						if(_uturnState!=byte.MaxValue)
						{
							_fsm.ChangeState(_uturnState);
						}else{
							StartUTurnForward();
						}
					}
				break;
				case FSM.StateStep.Destructor:
					if(UTurnMovementType!=UTurnMovementTypes.None)
					{
						Animator.Resume();
						_shadow.Visible=HasShadow;
					}
				break;
			}
		}
		/// <summary>
		/// Roaming walks toward the wander spot while bobbing and checking for attacks. U-turn
		/// buzzers leave at once, and an invalid token sends the buzzer back to Idle.
		/// </summary>
		protected override void StateRoaming(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					if(_wanderSpotUser.IsValid)
					{
						_wanderSpotManager.Start(_wanderSpotUser);
					}
					if(UTurnMovementType!=UTurnMovementTypes.None)
					{
						StopAnimation();
						ToggleShadow(false);
					}
				break;
				case FSM.StateStep.Tick:
					if(HasAuthority && UTurnMovementType!=UTurnMovementTypes.None)
					{
						if(_uturnState!=byte.MaxValue)
						{
							_fsm.ChangeState(_uturnState);
						}else{
							StartUTurnForward();
						}
					}
					else if(!_wanderSpotUser.IsValid)
					{
						// Restart from idle
						_fsm.ChangeState((byte)EnemyState.Idle);
					}else{
						// The CAMERA flag is added once the buzzer is fully on screen and removed
						// in the destructor, so camera edges only hold it after it has entered.
						if(((int)BodyComponent.CollisionMask&(int)CalteRia.Physic.CollisionFlag.CAMERA)==0){
							// Only when we're in, we want to be hit by player
							if(IsFullyOnScreen){
								BodyComponent.CollisionMask|=CalteRia.Physic.CollisionFlag.CAMERA;
							}
						}
						// Speed and acceleration are scaled by CurrentMovementSpeedFactor.
						Vector2 wander_dir=_wanderSpotUser.GetWanderDir();
						//go toward wander spot
						WalkInDirection(wander_dir,WalkSpeed*CurrentMovementSpeedFactor,WalkAcceleration*CurrentMovementSpeedFactor,true);

						_accumulatedTime+=deltaTime*MotionSpeed*MathHelper.TwoPi;
						float f=(float)Math.Sin(_accumulatedTime);
						BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,(f*MotionRange));

						// Handle transitions
						if(HasAuthority && !CheckBuzzerAttackInRange(deltaTime))
						{
							if(_uturnStateTimer>=UTurnForwardDuration)
							{
								StartUTurnDiagonal();
							}
						}
					}
				break;
				case FSM.StateStep.PostTick:
					// Turns on reaching the spot, on hitting the playfield in X, or on a camera
					// collision whose sign differs from HorizontalValue.
					if(_wanderSpotUser.IsValid && _wanderSpotUser.HasReachedDestination()){
						_fsm.ChangeState((byte)BuzzerState.Turn);
					}
					else if(BodyComponent.HasCollidedWithPlayfieldOnX || (BodyComponent.CameraCollision.X!=0 && (Math.Sign(BodyComponent.CameraCollision.X)!=HorizontalValue)))
					{
						_fsm.ChangeState((byte)BuzzerState.Turn);
					}
				break;
				case FSM.StateStep.Destructor:
					if(UTurnMovementType!=UTurnMovementTypes.None)
					{
						Animator.Resume();
						_shadow.Visible=HasShadow;
					}
					BodyComponent.CollisionMask&=~CalteRia.Physic.CollisionFlag.CAMERA;
				break;
			}
		}
		/// <summary>
		/// After the base constructor, the max speed is zeroed, which also stops the vertical bob
		/// during the attack.
		/// </summary>
		protected override void StateAttackDefault(FSM.StateStep stateStep,float deltaTime)
		{
			base.StateAttackDefault(stateStep,deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					//stop attack movement
					BodyComponent.Displacement.MaxSpeed=Vector3.Zero;
				break;
			}
		}
		#region U-Turn Movement
		/// <summary>
		/// Only Z speed is kept, so horizontal motion stops while the bob continues. The token is
		/// released and a new spot is requested. _wasStateInterrupted is cleared only when the
		/// animation finishes, so the destructor flips the facing only after a completed turn; an
		/// attack or hurt leaves it unchanged.
		/// </summary>
		protected void StateTurn(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					//set turn transition
					BodyComponent.Displacement.Speed=Vector3.UnitZ*BodyComponent.Displacement.Speed.Z;
					BodyComponent.Displacement.MaxSpeed=Vector3.UnitZ*BodyComponent.Displacement.MaxSpeed.Z;
					PlayAnimation("Turn",false,1);
					if(HasAuthority){
						_wanderSpotManager.ReleaseToken(_wanderSpotUser);
						_selectNewWanderSpot=true;
					}
					_wasStateInterrupted=true;
				break;
				case FSM.StateStep.Tick:
					_accumulatedTime+=deltaTime*MotionSpeed*MathHelper.TwoPi;
					float f=(float)Math.Sin(_accumulatedTime);
					BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,(f*MotionRange));
					if(Animator.Finished){
						_wasStateInterrupted=false;
						_fsm.ChangeState((byte)EnemyState.Idle);
					}
				break;
				case FSM.StateStep.Destructor:
					if(!_wasStateInterrupted){
						HorizontalFlipped=!HorizontalFlipped;
					}
				break;
			}
		}
		/// <summary>
		/// Flies horizontally in the facing direction with Z acceleration and max speed zeroed, so
		/// there is no bob. Unless an attack starts, it goes diagonal after UTurnForwardDuration.
		/// </summary>
		protected void StateUTurnForward(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					_uturnStateTimer=0;
					// Move forward
					if(HasAuthority){
						WalkInDirection(((float)HorizontalValue)*Vector2.UnitX,UTurnForwardSpeed,UTurnForwardAcceleration,true);
						BodyComponent.Displacement.Acceleration=ParisMath.WithZ(BodyComponent.Displacement.Acceleration,0);
						BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,0);
					}
				break;
				case FSM.StateStep.Tick:
					_uturnStateTimer+=deltaTime;
					if(HasAuthority && !CheckBuzzerAttackInRange(deltaTime))
					{
						if(_uturnStateTimer>=UTurnForwardDuration)
						{
							StartUTurnDiagonal();
						}
					}
				break;
			}
		}
		/// <summary>
		/// The direction is normalized, e.g. facing +1 and Upward gives (1, -1) → (0.707, -0.707);
		/// None gives (1, 0). After UTurnDiagonalDuration it starts the reversal.
		/// </summary>
		protected void StateUTurnDiagonal(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					_uturnStateTimer=0;
					// Move diagonal
					if(HasAuthority){
						// Move
						Vector2 dir=ParisMath.NormalizedOrZero(new Vector2((float)HorizontalValue,UTurnDiagonalVerticalValue));
						WalkInDirection(dir,UTurnDiagonalSpeed,UTurnDiagonalAcceleration,true);
						BodyComponent.Displacement.Acceleration=ParisMath.WithZ(BodyComponent.Displacement.Acceleration,0);
						BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,0);
					}
				break;
				case FSM.StateStep.Tick:
					_uturnStateTimer+=deltaTime;
					if(HasAuthority && !CheckBuzzerAttackInRange(deltaTime))
					{
						if(_uturnStateTimer>=UTurnDiagonalDuration)
						{
							StartUTurnReverse();
						}
					}
				break;
			}
		}
		/// <summary>
		/// Physics displacement is disabled and Position is written directly each tick; the
		/// destructor re-enables it.
		/// </summary>
		protected void StateUTurnReverse(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					_uturnStateTimer=0;
					_uturnReverseStartPosition=Position;
					_uturnReverseResumePosition=Position;
					_uturnReverseDirection=HorizontalValue;
					_localTimer=0;
					BodyComponent.Displacement.Enabled=false;
				break;
				case FSM.StateStep.Tick:
					float progression_previous=_uturnStateTimer;
					_uturnStateTimer+=deltaTime;

					// Lerp between stopping at start and resuming normal circular motion
					_localTimer+=deltaTime;
					float lerpFactor=ParisMath.Clamp(_localTimer/UTURN_REVERSE_RESUME_DURATION,0.0f,1.0f);

					// X follows sin of the clamped ratio, and the ratio only reaches 1, so at the
					// end the offset is sin(1) ≈ 0.84 × 224 ≈ 188. At half of 2.5 s, X is sin(0.5)
					// ≈ 0.48 × 224 ≈ 107 and Y is 0.5³ × 96 = 12.
					float progression=(float)Math.Sin(ParisMath.Clamp(_uturnStateTimer/Math.Max(UTurnReverseDuration,0.01f),0.0f,1.0f));
					// The cube keeps the vertical offset small early and steep near the end.
					float opposite_vertical_height=Math.Clamp(_uturnStateTimer/Math.Max(UTurnReverseDuration,0.01f),0.0f,1.0f);
					opposite_vertical_height=opposite_vertical_height*opposite_vertical_height*opposite_vertical_height;

					Vector3 displacement=_uturnReverseStartPosition+new Vector3(progression*UTurnReverseDisplacementX*_uturnReverseDirection,opposite_vertical_height*UTurnReverseDisplacementY*-UTurnDiagonalVerticalValue,0);
					// For the first 0.3 s the result is blended from the held position toward the
					// curve; afterwards lerpFactor is 1 and the curve is used as is.
					Position=ParisMath.Lerp(_uturnReverseResumePosition,displacement,lerpFactor);
					// Turn?
					if(Animator.Finished && Animator.CurrentAnimationName=="Turn"){
						HorizontalFlipped=!HorizontalFlipped;
						Animator.PlaySpeed=1;
						PlayAnimation(GetIdleAnim(),false,1);
					}
					// Check for attack
					if(HasAuthority)
					{
						// A started attack ends this tick's work before the escape check and the
						// turn trigger.
						if(CheckBuzzerAttackInRange(deltaTime)){
							break;
						}
						// Going turnaround?
						if(_uturnStateTimer>=UTurnReverseDuration){
							StartUTurnEscape();
							break;
						}
					}
					// The check fires only on the tick that crosses 65 % of the duration, so the
					// slowed Turn animation starts once.
					if(progression_previous<UTurnReverseDuration*UTURN_REVERSE_TURNING_POINT_PROGRESS && _uturnStateTimer>=UTurnReverseDuration*UTURN_REVERSE_TURNING_POINT_PROGRESS){
						PlayAnimation("Turn",false,1);
						Animator.PlaySpeed=UTURN_REVERSE_TURN_ANIMATION_SPEED;
					}
				break;
				// Restores normal play speed and re-enables physics displacement.
				case FSM.StateStep.Destructor:
					Animator.PlaySpeed=1;
					BodyComponent.Displacement.Enabled=true;
				break;
			}
		}
		/// <summary>
		/// Flies back opposite the captured direction, with a small vertical drift of 0.05 × the
		/// vertical value. A Turn animation still playing keeps its slow speed. Unless an attack
		/// starts, the buzzer despawns once it is no longer visible on screen.
		/// </summary>
		protected void StateUTurnEscape(FSM.StateStep stateStep,float deltaTime)
		{
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					_uturnStateTimer=0;
					if(Animator.CurrentAnimationName=="Turn"){
						Animator.PlaySpeed=UTURN_REVERSE_TURN_ANIMATION_SPEED;
					}
					// Move backward
					// Choose direction but slightly to the vertical destination
					Vector2 dir=ParisMath.NormalizedOrZero(new Vector2(-_uturnReverseDirection,0.05f*UTurnDiagonalVerticalValue));
					WalkInDirection(dir,UTurnEscapeSpeed,UTurnEscapeAcceleration,true);
					BodyComponent.Displacement.Acceleration=ParisMath.WithZ(BodyComponent.Displacement.Acceleration,0);
					// The current speed magnitude is redirected along dir and Z speed is kept, so
					// the escape keeps its momentum instead of starting from rest.
					BodyComponent.Displacement.Speed=ParisMath.WithZ(ParisMath.ToVector3(BodyComponent.Displacement.Speed.Length()*dir),BodyComponent.Displacement.Speed.Z);
					BodyComponent.Displacement.MaxSpeed=ParisMath.WithZ(BodyComponent.Displacement.MaxSpeed,0);
				break;
				case FSM.StateStep.Tick:
					// Turn?
					if(Animator.Finished && Animator.CurrentAnimationName=="Turn"){
						HorizontalFlipped=!HorizontalFlipped;
						Animator.PlaySpeed=1;
						PlayAnimation(GetIdleAnim(),false,1);
					}
					// Check for despawn and destroy?
					if(HasAuthority && !CheckBuzzerAttackInRange(deltaTime))
					{
						if(!IsVisibleOnScreen)
						{
							Despawn();
						}
					}
				break;
				case FSM.StateStep.Destructor:
					Animator.PlaySpeed=1;
				break;
			}
		}
		#endregion
		#endregion
	}
}
