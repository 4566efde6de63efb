/*
 * Rocksteady is a boss henchman that adds two hop-based specials to BossHenchman: a three-step gun
 * blast that sweeps along one side of the arena, and a grenade rain. It can also team up with a
 * Bebop found in the scene for charges and kicks. SelectSpecial or a partner request leads to
 * StartAction, which starts a hop. OnHopEnd then switches the FSM into StateBlast or
 * StateGrenadeRain, and these pick the attack stats and hand off to BaseStateAttack, which fires
 * through ShootProjectileAttack. OnAttackEnd advances _blastIndex and hops again until the sweep
 * is done. _gunDrawn and _blastIndex are shared across these steps and are synced in the packet
 * methods.
 */
using System.IO;

using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.System;
using Paris.System.FSM;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
  public class Rocksteady : BossHenchman
  {
    /// <summary>
    /// Blast aliases Start, so Blast is 4, GrenadeRain 5, BebopRocksteadyCharge 6 and End 7; these
    /// are cast to byte and passed in the same action byte as BossHenchmanAction values.
    /// </summary>
    public enum RocksteadyAction : int
    {
      Start = 4,
      Blast = Start,
      GrenadeRain,
      BebopRocksteadyCharge,
      End,
    }

    /// <summary>
    /// FSM state ids 28, 29 and 30; OnHopEnd enters them and GetCurrentActionTimeEstimate casts
    /// _fsm.CurrentState to this enum to recognise them.
    /// </summary>
    private enum RocksteadyState : int
    {
      Blast = 28,
      GrenadeRain,
      Custom,
    }

    public Rocksteady() { }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BLAST)]
    [Description("Number of times to repeat the blast")]
    public int BlastRepeatCount { get; set; } = 3;
    /// <summary>
    /// Number of shots in one blast sweep: step 0 uses the first attack, step BLAST_STEP_COUNT - 1
    /// the last, any step between uses the mid attack.
    /// </summary>
    private int BLAST_STEP_COUNT = 3;

    /// <summary>
    /// Total projectiles for the first blast shot: one straight shot plus BlastSpreadCount - 1 side
    /// shots, e.g. 3 gives centre, -20 and +20 degrees with the default angle.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BLAST)]
    [Description("Number of shots to spread")]
    public float BlastSpreadCount { get; set; } = 3f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_BLAST)]
    [Description("Amount of angle between spread, in degrees")]
    public float BlastSpreadAngle { get; set; } = 20f;


    /// <summary>
    /// Range passed to GetRandomInt in ShootProjectileAttack to choose how many grenades one
    /// grenade-rain shot spawns.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_GRENADE_RAIN)]
    [Description("Delay before the proximity reaction activates")]
    public Range GrenadeRainGrenadeCount { get; set; } = new Range(4f, 6f);

    /// <summary>
    /// Offset by AttackPositionCenter, this rectangle bounds the random hop destination for grenade
    /// rain and is drawn in magenta in the editor when selected.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_GRENADE_RAIN)]
    [Description("Delay before the proximity reaction activates")]
    public Rectangle GrenadeRainRandomArea { get; set; } = new Rectangle(-60, -60, 180, 180);

    /// <summary>
    /// When set, SelectSpecial substitutes GrenadeRain wherever it would pick Charge.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_BOSS_CHARGE)]
    [Description("Disable charging?")]
    public bool DisableCharge { get; set; } = false;


    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID GunHopAnim { get; set; } = new AnimationID("GunHop");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID GunLandAnim { get; set; } = new AnimationID("GunLand");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_ANIMATION)]
    [Description("")]
    public AnimationID GunIdleAnim { get; set; } = new AnimationID("GunIdle");


    protected const string CATEGORY_CLASS_BOSS_BLAST = "Class - Boss - Blast";
    protected const string CATEGORY_CLASS_BOSS_GRENADE_RAIN = "Class - Boss - Grenade Rain";


    /// <summary>
    /// Looked up by name in Init only outside editor mode; the rest of the class compares
    /// CurrentEnemyAttack and projectile attacks against these references to tell which special is
    /// running.
    /// </summary>
    private EnemyAttackStats _blastFirstAttack;
    private EnemyAttackStats _blastMidAttack;
    private EnemyAttackStats _blastLastAttack;
    private EnemyAttackStats _grenadeRainAttack;


    /// <summary>
    /// Step of the current blast sweep, reset to 0 by StartHopToBlast and raised in OnAttackEnd; it
    /// picks the attack stats and the lerp position, and is sent as a single byte.
    /// </summary>
    private int _blastIndex = 0;

    /// <summary>
    /// While true, idle, hop and land use the gun animations; it stays true between blast steps and
    /// is cleared on any non-Blast action, on a grudge reaction and at the end of the sweep.
    /// </summary>
    private bool _gunDrawn = false;

    /// <summary>
    /// Partner boss, taken in Reset as the first Bebop in the active scene; null when none exists,
    /// and every use checks for that.
    /// </summary>
    private Bebop? _bebop = null;

    /// <summary>
    /// End points of the blast sweep, chosen in StartHopToBlast and interpolated by
    /// ContinueHopToBlast.
    /// </summary>
    private Vector2 _blastStartCorner = Vector2.Zero;
    private Vector2 _blastEndCorner = Vector2.Zero;

    /// <summary>
    /// Resolves the attack stats after base init; in editor mode they are skipped and stay unset.
    /// The gun animation IDs are bound to this actor's Animator either way.
    /// </summary>
    public override void Init()
    {
      base.Init();

      // Attacks related
      if (!ContextManager.Singleton.EditorMode)
      {
        _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyKick");
        _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyCharge");
        _blastFirstAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyBlastFirst");
        _blastMidAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyBlastMid");
        _blastLastAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyBlastLast");
        _grenadeRainAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RocksteadyGrenadeRain");
      }

      GunHopAnim.Source = Animator;
      GunLandAnim.Source = Animator;
      GunIdleAnim.Source = Animator;
    }

    /// <summary>
    /// Registers the two special states on top of the base states.
    /// </summary>
    protected override void AddStates()
    {
      base.AddStates();

      _fsm.AddState(new FSM.State(StateBlast));
      _fsm.AddState(new FSM.State(StateGrenadeRain));
    }

    /// <summary>
    /// Holsters the gun and re-finds the partner Bebop each reset, so a Bebop added or removed
    /// since the last reset is picked up.
    /// </summary>
    public override void Reset()
    {
      base.Reset();

      _gunDrawn = false;

      _bebop = (Bebop)Scene2d.Active.GetGameObjectsOfType<Bebop>().FirstOrDefault();
    }

    public override void RenderEditor()
    {
      base.RenderEditor();

      if (Selected)
      {
        Renderer.Singleton.DrawRectangle(GrenadeRainRandomArea.OffsetExt(AttackPositionCenter), Color.Magenta);
      }
    }

    /// <summary>
    /// When a grenade-rain projectile deals damage to a Player and the taunt cooldown has run out,
    /// the taunt-ready timer is armed with TauntRememberDuration.
    /// </summary>
    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
      base.ProcessMessage(sender, messageType, param);

      switch (messageType)
      {
        case (int)GameMessageType.ProjectileHit:
          ProjectileHitMessageInfo projHit = (ProjectileHitMessageInfo)param;
          if (projHit != null)
          {
            AttackResult attackResult = projHit.Result;
            Projectile projectile = projHit.Projectile;
            if (attackResult != null && projectile != null && attackResult.DidDamage
              && projectile.CurrentAttack == _grenadeRainAttack.ProjectileAttack
              && attackResult.Victim is Player
              && _tauntCooldownTimer <= 0)
            {
              _tauntReadyTimer = TauntRememberDuration;
            }
          }
          break;
      }
    }


      /// <summary>
      /// Returns false only when a living Bebop still needs at least TeamUpWaitForPartnerDuration
      /// to finish its current action; with no Bebop, a dead one or a nearly idle one it returns
      /// true.
      /// </summary>
      private bool IsChargeReady()
      {
        if (_bebop is not null && !_bebop.IsDead && _bebop.GetCurrentActionTimeEstimate() >= TeamUpWaitForPartnerDuration)
        {
          return false;
        }
        return true;
      }

    /// <summary>
    /// Picks the next special from the weights. Example: blast weight 1 and charge weight 3 give
    /// blastWeight 0.25, so a roll of 0.1 picks Blast and 0.6 picks the charge action. Math.Max
    /// avoids dividing by zero when both weights are 0, which makes blastWeight 0.
    /// </summary>
    protected override void SelectSpecial()
    {
      double random = ParisMath.GetRandom();

      int totalWeight = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
      float blastWeight = (float)SpecialBlastRandomWeight / Math.Max(totalWeight, 1);

      byte chargeAction = (byte)BossHenchmanAction.Charge;
      if (DisableCharge)
      {
        chargeAction = (byte)RocksteadyAction.GrenadeRain; // use other action
      }
      _specialCurrent = random < blastWeight ? (byte)RocksteadyAction.Blast : chargeAction;

      // Check if same state
      if (_specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates)
      {
        // Once the same pick has repeated SpecialMaxRandomDuplicates times, the pick is swapped to
        // the other action, so Blast becomes the charge action and the reverse.
        _specialCurrent = _specialCurrent == chargeAction ? (byte)RocksteadyAction.Blast : chargeAction;
      }

      // This test only matches when DisableCharge is off; a busy Bebop turns a planned solo Charge
      // into GrenadeRain.
      if (_specialCurrent == (byte)BossHenchmanAction.Charge && !IsChargeReady())
      {
        _specialCurrent = (byte)RocksteadyAction.GrenadeRain;
      }
    }

    /// <summary>
    /// The super special is always a grenade rain.
    /// </summary>
    protected override void StartSuperSpecial()
    {
      StartAction((byte)RocksteadyAction.GrenadeRain);
    }

    /// <summary>
    /// Only the authority starts actions. Any action other than Blast holsters the gun first, so
    /// the following hop and idle use the normal animations.
    /// </summary>
    protected override void StartAction(byte action)
    {
      if (!HasAuthority)
        return;

      ReleaseCurrentSlot();

      if (action != (byte)RocksteadyAction.Blast)
        _gunDrawn = false;

      switch (action)
      {
        // Partner-requested charge: it adopts Bebop's target and sets _chargePreventUpdateTarget
        // so the base Charge keeps that target.
        case (byte)RocksteadyAction.BebopRocksteadyCharge:
          if (_bebop is not null && _bebop.Target is not null)
          {
            SetTarget(_bebop.Target);
          }
          _chargePreventUpdateTarget = true;
          base.StartAction((byte)BossHenchmanAction.Charge);
          break;

        case (byte)BossHenchmanAction.Charge:
          // If Bebop can free up within the wait duration, Rocksteady targets the player closest
          // to the camera centre, or falls back to UpdateTarget, and asks Bebop to team up with
          // BebopRocksteadyCharge as the joint action. Otherwise it charges alone.
          if (_bebop is not null && _bebop.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
          {
            GameCamera2d camera = Scene2d.Active.CurrentCamera;
            SetTarget(FindClosestTarget(camera.CenterPos));
            if (Target is null)
            {
              UpdateTarget();
            }
            StartTeamUpRequest((byte)BossHenchmanAction.None, _bebop, (byte)RocksteadyAction.BebopRocksteadyCharge, TeamUpWaitForPartnerDuration, (byte)BossHenchmanAction.None);
          }
          else
          {
            base.StartAction(action);
          }
          break;

        case (byte)RocksteadyAction.GrenadeRain:
          StartHopToGrenadeRain();
          break;

        case (byte)RocksteadyAction.Blast:
          StartHopToBlast();
          break;

        default:
          base.StartAction(action);
          break;
      }
    }

    /// <summary>
    /// Roaming or idle always counts as available for a partner's request; in any other state the
    /// base class decides.
    /// </summary>
    public override bool IsAvailableForTeamAssist(byte action)
    {
      if (IsInRoamingState || _fsm.IsInState((int)EnemyState.Idle))
      {
        return true;
      }

      return base.IsAvailableForTeamAssist(action);
    }

    /// <summary>
    /// Remaining seconds of the current special, used by a partner to decide on team-ups. For Blast
    /// it sums anim, loop and recovery of all three attacks plus three hops, minus elapsed time,
    /// floored at 0. Example: 1s per attack and HopDuration 0.5 give 4.5, and after 2s it gives
    /// 2.5. _stateTimeElapsed restarts at 0 on each entry to the Blast state.
    /// </summary>
    public override float GetCurrentActionTimeEstimate()
    {
      switch ((RocksteadyState)_fsm.CurrentState)
      {
        case RocksteadyState.Blast:
          float attackSideDuration = 
              (!string.IsNullOrEmpty(_blastFirstAttack.Anim) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastFirstAttack.Anim)) : 0)
            + (!string.IsNullOrEmpty(_blastFirstAttack.AnimLoop) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastFirstAttack.AnimLoop)) : 0)
            + (!string.IsNullOrEmpty(_blastFirstAttack.AnimRecovery) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastFirstAttack.AnimRecovery)) : 0);
          float attackMidDuration = 
              (!string.IsNullOrEmpty(_blastMidAttack.Anim) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastMidAttack.Anim)) : 0)
            + (!string.IsNullOrEmpty(_blastMidAttack.AnimLoop) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastMidAttack.AnimLoop)) : 0)
            + (!string.IsNullOrEmpty(_blastMidAttack.AnimRecovery) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastMidAttack.AnimRecovery)) : 0);
          float attackLastDuration = 
              (!string.IsNullOrEmpty(_blastLastAttack.Anim) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastLastAttack.Anim)) : 0)
            + (!string.IsNullOrEmpty(_blastLastAttack.AnimLoop) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastLastAttack.AnimLoop)) : 0)
            + (!string.IsNullOrEmpty(_blastLastAttack.AnimRecovery) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_blastLastAttack.AnimRecovery)) : 0);
          return Math.Max(attackSideDuration + attackMidDuration + attackLastDuration + (HopDuration * 3) - _stateTimeElapsed, 0);
        case RocksteadyState.GrenadeRain:
          float attackDuration =
              (!string.IsNullOrEmpty(_grenadeRainAttack.Anim) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_grenadeRainAttack.Anim)) : 0)
            + (!string.IsNullOrEmpty(_grenadeRainAttack.AnimLoop) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_grenadeRainAttack.AnimLoop)) : 0)
            + (!string.IsNullOrEmpty(_grenadeRainAttack.AnimRecovery) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_grenadeRainAttack.AnimRecovery)) : 0);
          return Math.Max(attackDuration - _stateTimeElapsed, 0);
        default:
          return base.GetCurrentActionTimeEstimate();
      }
    }

    /// <summary>
    /// When a landed kick comes while Bebop can join soon, a team-up is requested with Bebop doing
    /// StandardAttack. When two charging bosses hit each other, Rocksteady takes the hit damage,
    /// flags a boss HP update, and both bosses start a charge backfire.
    /// </summary>
    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
      base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

      if (HasAuthority && attackResult.DidDamage)
      {
        if (CurrentAttack == _standardAttack
          && _bebop != null
          && _bebop.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
        {
          StartTeamUpRequest(255, _bebop, (byte)BossHenchmanAction.StandardAttack, TeamUpWaitForPartnerDuration, 255);
        }
        else if (IsInChargeAttack && attackResult.Victim is BossHenchman otherBoss && otherBoss.IsInChargeAttack)
        { // Clashing with another charging boss
          Hurt(_currentAttackDamageInfo);
          SendUpdateBossHPMessage |= true;
          StartChargeBackfire();
          otherBoss.StartChargeBackfire();
        }
      }
    }

    /// <summary>
    /// BebopRocksteadyCharge and StandardAttack go through this class's StartAction so the target
    /// adoption above runs; other requests go to the base.
    /// </summary>
    public override void StartTeamAssist(byte action)
    {
      if (action == (byte)RocksteadyAction.BebopRocksteadyCharge || action == (byte)BossHenchmanAction.StandardAttack)
      {
        StartAction(action);
      }
      else
      {
        base.StartTeamAssist(action);
      }
    }

    /// <summary>
    /// With a living Bebop, the side is chosen from Bebop's hop destination, or its position if it
    /// is not hopping, and preventCorneringByPlayer is ignored. The result is true when Bebop is
    /// nearer the right side, e.g. left 0, right 100 and Bebop at X 80 gives 80 &gt; 20, true.
    /// </summary>
    protected override bool GetChargeAttackSide(float attackSideLeft, float attackSideRight, bool preventCorneringByPlayer)
    {
      if (_bebop is not null && !_bebop.IsDead)
      {
        Vector3 victimPos = _bebop.HopDestination != null ? _bebop.HopDestination.GetValueOrDefault() : _bebop.Position;
        return Math.Abs(victimPos.X - attackSideLeft) > Math.Abs(victimPos.X - attackSideRight);
      }

      return base.GetChargeAttackSide(attackSideLeft, attackSideRight, preventCorneringByPlayer);
    }


    /// <summary>
    /// Returns true when a grudge reaction took over, so callers must stop their own handling. The
    /// gun is holstered because the blast sweep is abandoned.
    /// </summary>
    private    bool TryHandleGrudgeReaction()
    {
      if (HasAuthority && IsGrudgeReactionAvailable)
      {
        _roamer.AttackReady = false; // Prevent restarting attack
        StartGrudgeReaction();
        ApplyInterruptedAttackCooldown();
        _gunDrawn = false;
        return true;
      }

      return false;
    }

    /// <summary>
    /// After each blast shot, a grudge reaction gets first chance to interrupt. Otherwise the step
    /// advances, and while steps remain Rocksteady hops to the next point with the gun drawn and
    /// skips the base end-of-attack handling. Only after the last step does control reach
    /// base.OnAttackEnd.
    /// </summary>
    protected override void OnAttackEnd()
    {
      if (HasAuthority)
      {
        if (CurrentEnemyAttack == _blastFirstAttack || CurrentEnemyAttack == _blastMidAttack || CurrentEnemyAttack == _blastLastAttack)
        {
          if (TryHandleGrudgeReaction())
          {
            return;
          }
          _blastIndex++;
          if (_blastIndex < BLAST_STEP_COUNT)
          {
            _gunDrawn = true;
            ContinueHopToBlast();
            return;
          }
          _gunDrawn = false;
        }
      }

      base.OnAttackEnd();
    }

    /// <summary>
    /// Starts a sweep with the grudge counters cleared. Bit 0 of the corner picks the right side
    /// and bit 1 the top. When Bebop is alive, the side is forced opposite Bebop relative to the
    /// camera centre; e.g. a roll of 2 with Bebop left of centre becomes 3. Each named corner is
    /// where the sweep ends, and the start is the other corner on the same side.
    /// </summary>
    private void StartHopToBlast()
    {
      if (!HasAuthority)
        return;

      _grudgeHitReceivedCount = 0;
      _grudgeTimer = 0f;
      _blastIndex = 0;

      const int CORNER_BOTTOM_LEFT = 0;
      const int CORNER_BOTTOM_RIGHT = 1;
      const int CORNER_TOP_LEFT = 2;
      const int CORNER_TOP_RIGHT = 3;

      int startCorner = ParisMath.GetRandom(CORNER_BOTTOM_LEFT, CORNER_TOP_RIGHT); // Each 2 bit is for X and Y axis respectively

      if (_bebop is not null && !_bebop.IsDead)
      {
        Vector3 victimPos = _bebop.HopDestination != null ? _bebop.HopDestination.GetValueOrDefault() : _bebop.Position;
        Vector2 cameraPos = Scene2d.Active.CurrentCamera.CenterPos;

        if ((startCorner & 1) == 0)
        {
          if (victimPos.X < cameraPos.X)
          {
            startCorner |= 1;
          } // else procedural generated is fine
        }
        else
        {
          if (victimPos.X > cameraPos.X)
          {
            startCorner &= ~1;
          } // else procedural generated is fine
        }
      }

      switch (startCorner)
      {
        case CORNER_BOTTOM_LEFT:
          _blastStartCorner = AttackPositionTopLeft;
          _blastEndCorner = AttackPositionBottomLeft;
          break;
        case CORNER_BOTTOM_RIGHT:
          _blastStartCorner = AttackPositionTopRight;
          _blastEndCorner = AttackPositionBottomRight;
          break;
        case CORNER_TOP_LEFT:
          _blastStartCorner = AttackPositionBottomLeft;
          _blastEndCorner = AttackPositionTopLeft;
          break;
        case CORNER_TOP_RIGHT:
          _blastStartCorner = AttackPositionBottomRight;
          _blastEndCorner = AttackPositionTopRight;
          break;
      }

      StartHop((byte)RocksteadyAction.Blast, _blastStartCorner);
    }

    /// <summary>
    /// Lerp factor is _blastIndex / (BLAST_STEP_COUNT - 1): with 3 steps, index 1 lands at the
    /// midpoint and index 2 at the end corner. Index 0 is the hop made by StartHopToBlast.
    /// </summary>
    private void ContinueHopToBlast()
    {
      if (!HasAuthority)
        return;

      Vector2 victimTarget = ParisMath.Lerp(_blastStartCorner, _blastEndCorner, ParisMath.Clamp((float)_blastIndex / (BLAST_STEP_COUNT - 1), 0f, 1f));

      StartHop((byte)RocksteadyAction.Blast, victimTarget);
    }

    /// <summary>
    /// Hop destination is a random point in GrenadeRainRandomArea placed around
    /// AttackPositionCenter.
    /// </summary>
    private void StartHopToGrenadeRain()
    {
      if (!HasAuthority)
        return;

      Vector2 victimTarget = ParisMath.GetRandom(GrenadeRainRandomArea.OffsetExt(AttackPositionCenter));
      
      StartHop((byte)RocksteadyAction.GrenadeRain, victimTarget);
    }


    /// <summary>
    /// StartHop records the action in _hopNextAction; on landing, the matching special state is
    /// entered before the base landing logic runs.
    /// </summary>
    protected override void OnHopEnd()
    {
      if (HasAuthority)
      {
        switch (_hopNextAction)
        {
          case (byte)RocksteadyAction.Blast:
            _fsm.ChangeState((int)RocksteadyState.Blast);
            break;
          case (byte)RocksteadyAction.GrenadeRain:
            _fsm.ChangeState((int)RocksteadyState.GrenadeRain);
            break;
        }
      }

      base.OnHopEnd();
    }

    /// <summary>
    /// Only the first blast attack and grenade rain are custom; the mid and last blast shots go
    /// through the base. Both custom paths return default instead of a projectile.
    /// </summary>
    protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
    {
      if (attack == _blastFirstAttack.ProjectileAttack)
      {
        Vector3 spawnPos = GetProjectileSpawnPosition(attack);
        Vector3 spawnVeloc = GetProjectileSpawnDirection(attack);
        float angle = ParisMath.Angle(spawnVeloc);

        Projectile.Spawn(this, attack, spawnPos, spawnVeloc, DefaultProjectileObjectsToIgnore);

        // Side shots alternate sides at growing multiples of BlastSpreadAngle, each keeping the
        // original Z velocity. i = 0, 1, 2, 3 gives -1, +1, -2, +2 angles, so a count of 4 gives
        // one uneven extra shot at -40 degrees.
        for (int i = 0; i < BlastSpreadCount - 1; i++)
        { // Shoot left and right pairs
          Projectile.Spawn(this, attack, spawnPos, ParisMath.Vector3FromAngle(angle + (i / 2 + 1) * (i % 2 == 0 ? -1 : 1) * ParisMath.DegreeToRadian(BlastSpreadAngle)).WithZ(spawnVeloc.Z), DefaultProjectileObjectsToIgnore);
        }

        return default;
      }

      if (attack == _grenadeRainAttack.ProjectileAttack)
      {
        Vector3 spawnPos = GetProjectileSpawnPosition(attack);
        // Grenades fan out from a random start angle, each stepping 45 to 90 degrees further, with
        // speed and Z scaled by 0.8 to 1.2; e.g. 4 grenades span 135 to 270 degrees in total.
        int grenadeCount = GrenadeRainGrenadeCount.GetRandomInt();

        float startAngle = ParisMath.GetRandom(0f, MathF.PI * 2);
        for (int i = 0; i < grenadeCount; i++)
        {
          float randomSpeedMagnitude = ParisMath.GetRandom(0.8f, 1.2f);
          float randomZ = ParisMath.GetRandom(0.8f, 1.2f);
          Vector3 spawnVeloc = ParisMath.Vector3FromAngle(startAngle) * randomSpeedMagnitude;
          spawnVeloc = spawnVeloc.WithZ(randomZ);
          Projectile.Spawn(this, attack, spawnPos, spawnVeloc, DefaultProjectileObjectsToIgnore);
    
    
          startAngle += ParisMath.GetRandom(MathF.PI / 4, MathF.PI / 2);
        }

        return default;
      }

      return base.ShootProjectileAttack(attack);
    }

    /// <summary>
    /// The gun variants for idle, jump and land apply only while _gunDrawn is set, which is between
    /// blast steps.
    /// </summary>
    public override string GetIdleAnim()
    {
      if (_gunDrawn)
        return GunIdleAnim.ID;

      return base.GetIdleAnim();
    }

    protected override string GetJumpUpAnim()
    {
      if (_gunDrawn)
        return GunHopAnim.ID;

      return base.GetJumpUpAnim();
    }
    protected override string GetLandAnim()
    {
      if (_gunDrawn)
        return GunLandAnim.ID;

      return base.GetLandAnim();
    }

    /// <summary>
    /// Gun flag then step byte are written before the base data; ReadPacketInternal must read them
    /// in the same order. The step is at most 3, so it fits in a byte.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
      packetWriter.Write((bool)_gunDrawn);
      packetWriter.Write((byte)_blastIndex);

      base.WritePacketInternal(packetWriter, forGameSync);
    }
    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
      _gunDrawn = packetReader.ReadBoolean();
      _blastIndex = packetReader.ReadByte();

      base.ReadPacketInternal(packetReader, forGameSync);
    }


    /// <summary>
    /// Entered once per blast step. The constructor chooses first, mid or last stats from
    /// _blastIndex, primes the loop timer from the loop animation, and faces away from the camera
    /// centre's side. A grudge reaction during Tick returns before BaseStateAttack runs for that
    /// tick.
    /// </summary>
    public void StateBlast(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          if (_blastIndex == 0) { CurrentEnemyAttack = _blastFirstAttack; }
          else if (_blastIndex == BLAST_STEP_COUNT - 1) { CurrentEnemyAttack = _blastLastAttack; }
          else { CurrentEnemyAttack = _blastMidAttack; }

          _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(CurrentEnemyAttack.AnimLoop));
          
          HorizontalFlipped = Position.X > Scene.CurrentCamera.CenterPos.X;
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
          _stateTimeElapsed = 0;
          break;

        case FSM.StateStep.Tick:
          _stateTimeElapsed += deltaTime;

          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);

          if (TryHandleGrudgeReaction())
          {
            return;
          }

          break;

        case FSM.StateStep.Destructor:
          SetAnimationSpeed(1);
          StopAction();
          break;
      }

      BaseStateAttack(stateStep, deltaTime);
    }
    
    /// <summary>
    /// Same shape as StateBlast with fixed stats, but it has no grudge interruption and no facing
    /// change, so the grenade rain always runs its full animation.
    /// </summary>
    public void StateGrenadeRain(FSM.StateStep stateStep, float deltaTime)
    {
      switch (stateStep)
      {
        case FSM.StateStep.Constructor:
          CurrentEnemyAttack = _grenadeRainAttack;

          _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_grenadeRainAttack.AnimLoop));
          
          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);
          _stateTimeElapsed = 0;
          break;

        case FSM.StateStep.Tick:
          _stateTimeElapsed += deltaTime;

          SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1);

          break;

        case FSM.StateStep.Destructor:
          SetAnimationSpeed(1);
          StopAction();
          break;
      }

      BaseStateAttack(stateStep, deltaTime);
    }
  }
}
