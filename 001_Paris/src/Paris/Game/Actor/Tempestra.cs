/*
 * Drives a boss enemy that alternates between a protected "virtual" mode and an attackable normal
 * mode, tied to two linked henchmen, Tokka and Rahzar. From Roaming it charges a ring-shaped zap,
 * ZapAntic then Zap then ZapEnd, and turns virtual. It then plays a summon sequence that activates
 * one or both henchmen, chosen by its HP ratio, and roams while protected. Once both henchmen are
 * inactive it turns back to normal. The authority picks most transitions. Zap, ZapEnd, Summon and
 * SummonEnd, plus any change out of SummonAntic, are refused from the network and advance locally
 * when animations finish. The virtual flag is replicated in packets.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris.System.Utilities;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Audio;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Messaging;
using Paris.Game;
using Paris.Game.Damage;
using Paris.Game.System;
using CalteRia.Damage;
using CalteRia.Context;
using Paris.System.FSM;
using CalteRia.Effects;

namespace Paris.Game.Actor
{
	public class Tempestra : BossHenchman
	{
		/// <summary>
		/// Values are the byte IDs that ChangeState, IsInState, CanNetworkChangeToState and
		/// SendReliable use for this boss's own states.
		/// </summary>
		private enum TempestraState {
			ZapAntic = 28,
			Zap = 29,
			ZapEnd = 30,
			TurnVirtual = 31,
			SummonAntic = 32,
			Summon = 33,
			SummonEnd = 34,
			TurnNonVirtual = 35,
			Custom = 36
		}
			
		/// <summary>
		/// Seconds Roaming counts down after it is entered; the zap can only start once the
		/// countdown passes zero and the boss is not virtual.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Tempestra - Zap"), Description("")]
		public float TimeBeforeZap { get; set; } = 3f;

		[ActorPath("FX", typeof(CalteRia.Effects.FX)), GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Tempestra - Zap"), Description("The particle effect to spawn when using zap attack.")]
		public string ZapRingFXPath { get; set; } = "";

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Tempestra - Goons"), Description("The place where Tokka will be summoned")]
		public GameObjectHandle TokkaInstanceHandle { get; set; } = new GameObjectHandle();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Tempestra - Goons"), Description("The place where Rahzar will be summoned")]
		public GameObjectHandle RahzarInstanceHandle { get; set; } = new GameObjectHandle();
		/// <summary>
		/// Example: with defaults 0.75 and 0.5, an HP ratio of 0.8 activates Tokka, 0.6 activates
		/// Rahzar, and 0.3 activates both. The checks use &gt;=, so exactly 0.75 picks Tokka.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Tempestra - Goons"), Description("When above this HP%, Tokka will be summoned. If below both thresholds (see GoonsHPRatioThreshold2), summons both.")]
		public float GoonsHPRatioThreshold1 { get; set; } = 0.75f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Tempestra - Goons"), Description("When above this HP% but below GoonsHPRatioThreshold1, Rahzar will be summoned. If below both thresholds, summons both.")]
		public float GoonsHPRatioThreshold2 { get; set; } = 0.5f;

		/// <summary>
		/// Seconds a character hit by the zap is kept out of later zap ticks before it can be hit
		/// again.
		/// </summary>
		protected static readonly float CHARACTER_HIT_GRACE_PERIOD = 1.0f;

		/// <summary>
		/// Static delegate handed to List.ConvertAll so the grace list can be turned into the plain
		/// Character exclusion list that ExplodeOnCharacters takes.
		/// </summary>
		private static Converter<VictimInfo, Character> ExclusionListConverter = CharacterOnly;

		/// <summary>
		/// True while the boss is in its protected virtual mode, which blocks attacks
		/// (TryStartAttack) and, on entering Roaming, damage (CanBeHurt). Only SwitchVirtual and
		/// packet reads change it in a way that sticks.
		/// </summary>
		private bool _isInVirtualMode = true;
		private float _zapTimer = 0f;

		private FX _zapRingFX = null;
		private DamageInfoEx _currentDamageInfo = null;
		private EnemyAttackStats _zapAttack;
		/// <summary>
		/// Characters hit by the current zap, each with its remaining grace time. Cleared at the
		/// start of each zap and on Reset.
		/// </summary>
		private List<VictimInfo> _recentExplosionVictimsInfo = new List<VictimInfo>();

		/// <summary>
		/// Pairs a zapped character with a countdown. Update subtracts the frame time and reports
		/// true once the countdown reaches zero or below.
		/// </summary>
		protected class VictimInfo {
			public Character Victim;
			public float GracePeriodTimer;
			public VictimInfo(Character victim, float time) {
				Victim = victim;
				GracePeriodTimer = time;
			}

			public bool Update(float deltaTime) {
				GracePeriodTimer -= deltaTime;
				return GracePeriodTimer <= 0f;
			}
		}

		public Tempestra() : base() { }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Tempestra - Zap"), Description("The radius of the zap attack")]
		public float ZapRingRadius { get; set; } = 0;

		public Tokka TokkaInstance => ((GameObject2d)TokkaInstanceHandle) as Tokka;
		public Rahzar RahzarInstance => ((GameObject2d)RahzarInstanceHandle) as Rahzar;

		protected override byte KnockdownKOState => (byte)EnemyState.KnockdownFall;

		public override bool IsInStateKnockdown => false;

		/// <summary>
		/// Sends reliably while in SummonAntic. CanNetworkChangeToState also refuses all remote
		/// changes in that state, so the summon sequence is not cut short.
		/// </summary>
		public override bool SendReliable => base.SendReliable || _fsm.IsInState((byte)TempestraState.SummonAntic);

		public override void Init()
		{
			base.Init();

			// In editor mode the attack lookup and FX pooling are skipped, so _zapAttack stays
			// null there.
			if (!ContextManager.Singleton.EditorMode) {
				_zapAttack = AttackList.Singleton.GetAttack("TempestraZap") as EnemyAttackStats;
				if (!string.IsNullOrEmpty(ZapRingFXPath)) {
					// Pre-fills a pool of two ring effects so StateZap can spawn one from
					// GameObjectPoolManager.
					GameObjectPoolManager.Singleton.AddPool(ZapRingFXPath, 2);
				}
			}
		}

		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateZapAntic));
			_fsm.AddState(new FSM.State(StateZap));
			_fsm.AddState(new FSM.State(StateZapEnd));
			_fsm.AddState(new FSM.State(StateTurnVirtual));
			_fsm.AddState(new FSM.State(StateSummonAntic));
			_fsm.AddState(new FSM.State(StateSummon));
			_fsm.AddState(new FSM.State(StateSummonEnd));
			_fsm.AddState(new FSM.State(StateTurnNonVirtual));
		}

		public override bool CanNetworkChangeToState(byte newState)
		{
			// Zap and ZapEnd follow ZapAntic locally when its animation finishes, so remote
			// requests for them are rejected.
			if (newState == (byte)TempestraState.Zap || newState == (byte)TempestraState.ZapEnd) {
				return false;
			}
			if (_fsm.IsInState((byte)TempestraState.SummonAntic)) {
				return false;
			}
			// Summon and SummonEnd likewise follow local animation completion rather than network
			// state changes.
			if (newState == (byte)TempestraState.Summon || newState == (byte)TempestraState.SummonEnd) {
				return false;
			}

			return base.CanNetworkChangeToState(newState);
		}

		protected static Character CharacterOnly(VictimInfo info) {
			return info.Victim;
		}

		public override void Reset()
		{
			base.Reset();

			// Setting true and then toggling leaves the boss non-virtual after a reset, with
			// IdleAnim and WalkAnim set back to "Idle".
			_isInVirtualMode = true;
			SwitchVirtual();
			_zapTimer = 0f;
			_zapRingFX = null;
			_currentDamageInfo = null;
			_recentExplosionVictimsInfo.Clear();

			// Turns off all three roaming target modes; movement then comes from the random seek
			// destination chosen in Tick.
			_roamer.DisableRoamingTargetPlayer();
			_roamer.DisableRoamingTargetSlot();
			_roamer.DisableRoamingTargetPosition();
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			// When the authority has no destination, it picks a random point in RoamPacingArea
			// offset by AttackPositionCenter, so the boss keeps pacing around that centre.
			if (this.HasAuthority && _seekDestination == null) {
				SetSeekDestination(ParisMath.GetRandom(ParisMath.OffsetExt(RoamPacingArea, AttackPositionCenter)), true);
			}

			// The boss turns toward its target on every tick except while in KnockdownFall.
			if (!_fsm.IsInState((byte)EnemyState.KnockdownFall)) {
				Face(Target);
			}
		}

		protected override bool TryStartAttack(bool isPriorityRequest)
		{
			// In virtual mode regular attacks never start; the only offence is the zap chosen by
			// the state machine.
			if (_isInVirtualMode) {
				return false;
			}

			return base.TryStartAttack(isPriorityRequest);
		}

		protected override void StartGrudgeReaction()
		{
			// Only the authority may call this; the forced replication pushes the jump to ZapAntic
			// to the other peers.
			global::Paris.System.Utilities.Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

			_forcePacketReplication = true;
			_fsm.ChangeState((byte)TempestraState.ZapAntic);
		}

		protected override void SelectSpecial()
		{
		}

		protected override void StartSuperSpecial()
		{
			_fsm.ChangeState((byte)TempestraState.ZapAntic);
		}
		protected override void StartProximityReaction()
		{
		}

		protected override void StartAction(byte action)
		{
			if (HasAuthority) {
			}
		}

		protected override bool ShouldIgnoreAttack(DamageInfo dmg)
		{
			// Besides the base rules, hits from the attack named "RahzarBurpProjectile" are
			// ignored, so Rahzar's burp projectile does not damage this boss.
			DamageInfoEx dmgEx = dmg as DamageInfoEx;
			if (base.ShouldIgnoreAttack(dmg) ||
				dmgEx != null && dmgEx.Attack.Name == "RahzarBurpProjectile") {
				return true;
			}
			return false;
		}

		public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
		{
			
		}
		public override void RenderDebug()
		{
			base.RenderDebug();
		}

		protected override void OnHopEnd()
		{
			base.OnHopEnd();
		}

		#region RENDER
		public override void RenderEditor()
		{
			base.RenderEditor();
			if (Selected) {
				// Adding and then subtracting Position2D leaves just ZapRingRadius on each axis.
				// The vertical radius is divided by FAR_HOP_INTENSITY_SCALE_FACTOR, so the ellipse
				// is flatter than the radius.
				Vector2 zapRingSize = ParisMath.To2D(new Vector3(Position2D.X + ZapRingRadius - Position2D.X, 
					(Position2D.Y + ZapRingRadius - Position2D.Y) / FAR_HOP_INTENSITY_SCALE_FACTOR, 0f));
				Renderer.Singleton.DrawEllipse(Position2D, zapRingSize, Color.Purple);

				if (TokkaInstance != null) {
					Microsoft.Xna.Framework.Rectangle tokkaArea = TokkaInstance.GetSelectionZone();
					Renderer.Singleton.DrawRectangle(tokkaArea, Color.ForestGreen);
					// Clamps the boss's 2D position into Tokka's selection rectangle, giving the
					// nearest point on that rectangle, or the position itself if it lies inside.
					// The link line is drawn to that point.
					Vector2 lineEnd = new Vector2(ParisMath.To2D(Position).X < tokkaArea.X ? tokkaArea.X : ParisMath.To2D(Position).X > tokkaArea.X + tokkaArea.Width ? tokkaArea.X + tokkaArea.Width : ParisMath.To2D(Position).X,
						ParisMath.To2D(Position).Y < tokkaArea.Y ? tokkaArea.Y : ParisMath.To2D(Position).Y > tokkaArea.Y + tokkaArea.Height ? tokkaArea.Y + tokkaArea.Height : ParisMath.To2D(Position).Y);
					Renderer.Singleton.DrawLine(ParisMath.To2D(Position), lineEnd, Color.ForestGreen);
				}

				if (RahzarInstance != null) {
					Microsoft.Xna.Framework.Rectangle rahzarArea = RahzarInstance.GetSelectionZone();
					Renderer.Singleton.DrawRectangle(rahzarArea, Color.Brown);
					// Same nearest-point clamp as for Tokka, against Rahzar's selection rectangle.
					Vector2 lineEnd = new Vector2(ParisMath.To2D(Position).X < rahzarArea.X ? rahzarArea.X : ParisMath.To2D(Position).X > rahzarArea.X + rahzarArea.Width ? rahzarArea.X + rahzarArea.Width : ParisMath.To2D(Position).X,
						ParisMath.To2D(Position).Y < rahzarArea.Y ? rahzarArea.Y : ParisMath.To2D(Position).Y > rahzarArea.Y + rahzarArea.Height ? rahzarArea.Y + rahzarArea.Height : ParisMath.To2D(Position).Y);
					Renderer.Singleton.DrawLine(ParisMath.To2D(Position), lineEnd, Color.Brown);
				}
			}
		}
		#endregion
		#region MESSAGE
		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
		}
		#endregion

		public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
		{
			// The property name and mouse position are not used. Linking any Tokka or Rahzar
			// object fills the matching handle, and other object types are rejected.
			GameObject2d linkedGameObject = (GameObject2d)linkedObject;
			if (linkedGameObject is Tokka) {
				TokkaInstanceHandle = linkedObject;
				return true;
			}
			if (linkedGameObject is Rahzar) {
				RahzarInstanceHandle = linkedObject;
				return true;
			}

			return false;
		}
			
		/// <summary>
		/// Flips the mode and swaps both idle and walk animations to match. Callers that need a
		/// fixed result first set the flag to the opposite value and then call this.
		/// </summary>
		private void SwitchVirtual() {
			_isInVirtualMode = !_isInVirtualMode;

			if (_isInVirtualMode) {
				IdleAnim = WalkAnim = new AnimationID("Idlevirtual");
			}
			else {
				IdleAnim = WalkAnim = new AnimationID("Idle");
			}
		}

		private void SummonGoons() {
			// Tiers are checked from highest HP down; a missing handle just skips that henchman.
			if (HPRatio >= GoonsHPRatioThreshold1) {
				if (TokkaInstance != null) {
					TokkaInstance.Active = true;
				}
			}
			else if (HPRatio >= GoonsHPRatioThreshold2) {
				if (RahzarInstance != null) {
					RahzarInstance.Active = true;
				}
			}
			else {
				if (TokkaInstance != null) {
					TokkaInstance.Active = true;
				}
				if (RahzarInstance != null) {
					RahzarInstance.Active = true;
				}
			}

			// Every henchman active after this, including one that was already active, is moved
			// back to its InitialPosition.
			if (TokkaInstance != null && TokkaInstance.Active) {
				TokkaInstance.Position = TokkaInstance.InitialPosition;
			}
			if (RahzarInstance != null && RahzarInstance.Active) {
				RahzarInstance.Position = RahzarInstance.InitialPosition;
			}
		}

		protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
		{
			base.WritePacketInternal(packetWriter, forGameSync);

			// ReadPacketInternal reads this bool right after the base data, so the write order
			// must stay the same.
			packetWriter.Write(_isInVirtualMode);
		}
		protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
		{
			base.ReadPacketInternal(packetReader, forGameSync);
			bool isInVirtualMode = packetReader.ReadBoolean();
			// The mode is applied only for a full game sync or when the packet comes from the
			// host. SwitchVirtual runs only on a mismatch, so the animations are also set again.
			if (forGameSync || NetworkManager.Singleton.CurrentSender.GetUniqueID() == NetworkManager.Singleton.Host.GetUniqueID()) {
				if (_isInVirtualMode != isInVirtualMode) {
					SwitchVirtual();
				}
			}
		}
		public override void LogDump() {
			base.LogDump();
		}

		#region STATES
		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateIdle(stateStep, deltaTime);
			switch (stateStep) {
				case FSM.StateStep.Tick:
					// When the authority enters Idle, the next tick sends the boss straight to the
					// Roam pattern and Roaming state.
					if (!_fsm.HasChanged && HasAuthority) {
						ChangePattern(BossHenchmanPattern.Roam);
						_fsm.ChangeState((byte)BossHenchmanState.Roaming);
					}
					break;
			}
		}
		protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateRoaming(stateStep, deltaTime);
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					_zapTimer = TimeBeforeZap;
					// Entering Roaming restarts the zap countdown, and the boss can be hurt only
					// outside virtual mode.
					CanBeHurt = !_isInVirtualMode;
					break;
				case FSM.StateStep.Tick:
					if (!_fsm.HasChanged && HasAuthority) {
						_zapTimer -= deltaTime;
						// A non-virtual boss zaps once the timer passes zero. A virtual boss turns
						// normal only when both henchman handles are set and both are inactive.
						if (_zapTimer < 0f && !_isInVirtualMode) {
							_fsm.ChangeState((byte)TempestraState.ZapAntic);
						} 
						else if (_isInVirtualMode && TokkaInstance != null && !TokkaInstance.Active && RahzarInstance != null && !RahzarInstance.Active) {
							_fsm.ChangeState((byte)TempestraState.TurnNonVirtual);
						}
					}
					break;
				case FSM.StateStep.Destructor:
					// Leaving Roaming always makes the boss vulnerable again and drops armour.
					HasArmor = false;
					CanBeHurt = true;
					break;
			}
		}

		protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateKO(stateStep, deltaTime);
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// A ring still alive when the boss is knocked out plays its closing animation,
					// and Tick stops and releases it once that finishes.
					if (_zapRingFX != null) {
						_zapRingFX.PlayAnimation("Zapringend");
					}
					break;
				case FSM.StateStep.Tick:
					if (_zapRingFX != null && _zapRingFX.Animator.Finished) {
						_zapRingFX.Stop();
						_zapRingFX = null;
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}
		protected override void BossDeathStateStaggering(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					AudioManager.Singleton.PlaySound(BossDeathStaggerStartSound);
					PlayAnimation(HitstunAnim.ID, false);
					StartShake(BossDeathShakeDuration, BossDeathShakeFrequency, BossDeathShakeAmplitude);
					// Example: with a 2-second shake duration, "Ko" starts on the first tick where
					// the timer is at or below zero. Once it finishes, the boss hides its shadow
					// and moves to Falling.
					_bossDeathShakeTimer = BossDeathShakeDuration;
					break;
				case FSM.StateStep.Tick:
					_bossDeathShakeTimer -= deltaTime;
					if (_bossDeathShakeTimer <= 0.0f && Animator.CurrentAnimationName != "Ko") {
						AudioManager.Singleton.PlaySound(KOVOSound);
						PlayAnimation("Ko", false);
					} else if (Animator.CurrentAnimationName == "Ko" && Animator.Finished) {
						StopAnimation();
						ToggleShadow(false);
						_bossDeathFSM.ChangeState((byte)BossDeathState.Falling);
					}
					break;
				case FSM.StateStep.Destructor:
					StopShake();
					break;
			}
		}
		protected void StateZapAntic(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					// Stops the boss and sets its max speed to zero except the Z component, which
					// gets GravityMaxSpeed, so it stays in place while charging.
					BodyComponent.Displacement.Speed = Vector3.Zero;
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

					HasArmor = true;
					PlayAnimation("Zapantic");
					break;
				case FSM.StateStep.Tick:
					// This transition has no authority check, so every peer moves to Zap on its
					// own when the wind-up animation ends.
					if (Animator.Finished) {
						_fsm.ChangeState((byte)TempestraState.Zap);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}
		protected void StateZap(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					HasArmor = true;
					PlayAnimation("Zaploopeffect");

					// The ring is spawned from the pool at the boss's position. It is null if the
					// cast fails or nothing is spawned, so later code uses null-conditional calls
					// on it.
					_zapRingFX = GameObjectPoolManager.Singleton.SpawnObject(ZapRingFXPath, Position) as FX;
					_currentDamageInfo = _zapAttack?.GenerateDamageInfo(this);
					if (_currentDamageInfo != null) {
						// This one DamageInfoEx, with this AttackID, is passed to every
						// ExplodeOnCharacters call during the zap.
						_currentDamageInfo.AttackID = int.MinValue;
					}
					_recentExplosionVictimsInfo.Clear();
					break;
				case FSM.StateStep.Tick:
					// Grace timers are updated first, walking backwards so RemoveAt keeps the
					// indices valid. A character whose grace ends this tick can be hit again in
					// the same tick.
					for (int ii = _recentExplosionVictimsInfo.Count - 1; ii >= 0; ii--) {
						if (_recentExplosionVictimsInfo[ii].Update(deltaTime)) {
							_recentExplosionVictimsInfo.RemoveAt(ii);
						}
					}
					// Example: a player hit on one tick is excluded for 1.0 s. At 60 ticks per
					// second that is about 60 ticks, after which a player still inside
					// ZapRingRadius is hit again.
					List<Character> exclusionList = _recentExplosionVictimsInfo.ConvertAll(ExclusionListConverter);
					List<Character> victims = new List<Character>();
					victims = ExplodeOnCharacters(this, _zapAttack, Position, ZapRingRadius, AttackTargetType.Players, exclusionList, _currentDamageInfo);
					foreach (Character victim in victims) {
						// Each newly hit player starts a full grace period, so one zap can hit the
						// same player repeatedly, but only once per second.
						_recentExplosionVictimsInfo.Add(new VictimInfo(victim, CHARACTER_HIT_GRACE_PERIOD));
					}

					if (Animator.Finished) {
						_fsm.ChangeState((byte)TempestraState.ZapEnd);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					_currentDamageInfo = null;
					break;
			}
		}

		protected void StateZapEnd(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					HasArmor = true;
					PlayAnimation("Zapend");
					// _zapRingFX is null when StateZap spawned no ring.
					_zapRingFX?.PlayAnimation("Zapringend");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						// After "Zapend" finishes, "Idle" is played. The authority condition below
						// accepts either case, so it does not depend on the order of ticks.
						PlayAnimation("Idle");
					}
					if (HasAuthority) {
						// The authority waits for both the boss animation and the ring's closing
						// animation; with no ring, the ?? true treats the ring as finished. Grudge
						// hits are reset before turning virtual.
						if ((Animator.Finished || Animator.CurrentAnimationName == "Idle") && (_zapRingFX?.Animator.Finished ?? true)) {
							_grudgeHitReceivedCount = 0;
							_fsm.ChangeState((byte)TempestraState.TurnVirtual);
						}
					}
					break;
				case FSM.StateStep.Destructor:
					_zapRingFX?.Stop();
					_zapRingFX = null;
					HasArmor = false;
					break;
			}
		}

		protected void StateTurnVirtual(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					_zapRingFX?.Stop();
					_zapRingFX = null;

					HasArmor = true;
					PlayAnimation("TurnVirtual");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						// Invulnerability starts when the turn animation ends. Roaming sets
						// CanBeHurt again from the mode once the summon sequence returns there.
						CanBeHurt = false;
						if (HasAuthority) {
							_fsm.ChangeState((byte)TempestraState.SummonAntic);
						}
						else {
							PlayAnimation("Idlevirtual");
						}
					}
					break;
				case FSM.StateStep.Destructor:
					// Forces virtual mode whichever state comes next, using the
					// set-opposite-then-toggle pattern of SwitchVirtual.
					_isInVirtualMode = false;
					SwitchVirtual();

					HasArmor = false;
					break;
			}
		}

		protected void StateSummonAntic(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					HasArmor = true;
					PlayAnimation("SummonAntic");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						_fsm.ChangeState((byte)TempestraState.Summon);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}
		protected void StateSummon(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					HasArmor = true;
					PlayAnimation("Summonloop");
					// Henchmen are activated once, when Summon starts, based on the HP ratio at
					// that moment.
					SummonGoons();
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						_fsm.ChangeState((byte)TempestraState.SummonEnd);
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}
		protected void StateSummonEnd(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					HasArmor = true;
					PlayAnimation("Summonend");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						if (HasAuthority) {
							// Returning to Roaming restarts the zap timer. Because the boss is
							// virtual, it waits there for both henchmen to become inactive.
							_fsm.ChangeState((byte)BossHenchmanState.Roaming);
						}
						else {
							PlayAnimation(GetIdleAnim());
						}
					}
					break;
				case FSM.StateStep.Destructor:
					HasArmor = false;
					break;
			}
		}
		protected void StateTurnNonVirtual(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					BodyComponent.Displacement.Speed = Vector3.Zero;
					BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

					HasArmor = true;
					PlayAnimation("Turnnormal");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						if (HasAuthority) {
							_fsm.ChangeState((byte)BossHenchmanState.Roaming);
						}
						else {
							PlayAnimation("Idle");
						}
					}
					break;
				case FSM.StateStep.Destructor:
					// Forces non-virtual mode, restores vulnerability and ends any running action
					// before normal roaming and zapping resume.
					_isInVirtualMode = true;
					SwitchVirtual();

					HasArmor = false;
					CanBeHurt = true;
					StopAction();
					break;
			}
		}
		#endregion

	}
}
