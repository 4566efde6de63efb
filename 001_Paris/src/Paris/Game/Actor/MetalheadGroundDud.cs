/*
 * A breakable ground object plays a spawn animation, then idles while a timer counts toward
 * TimeToDetonate, flashing a tinted blink every half second and looping it during the last second.
 * When the timer runs out, the instance with authority calls Detonate, which marks the dud, flags
 * the detonation for the next packet and kills it; other peers replay it in ReadPacketInternal. If
 * the dud dies without having detonated, StatePreDeath spawns the deflect FX and a projectile
 * aimed at an active, on-screen Metalhead (or in a random direction), then despawns it. Attacks
 * owned by a Metalhead, its missiles or other ground duds are ignored.
 */
using System;
using System.ComponentModel;
using System.IO;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;

public class MetalheadGroundDud : Breakable
{
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation")]
    [Description("Spawn animation.")]
    public AnimationID SpawnAnim { get; set; } = new AnimationID("TurretcloneStart");

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("FX to spawn on knocked back dud")]
    public float TimeToDetonate { get; set; } = 10f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("FX to spawn on knocked back dud")]
    [ActorPath("FX", typeof(FX))]
    public string DeflectFXPath { get; set; } = @"FX\MetalheadDudDeflect";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Breakable")]
    [Description("Projectile attack to spawn on knocked back dud")]
    public string DeflectProjectileAttack { get; set; } = @"MetalheadDeflectedDudProjectile";

    /// <summary>
    /// Static, so every ground dud shares one blink animation; it is rebuilt from GameSettings on
    /// each Init and is null when those settings are not positive.
    /// </summary>
    private static TintedFlashAnimation _blinkAnimation;
    private ProjectileAttackStats _deflectProjectileAttack;
    /// <summary>
    /// Set by Detonate before Kill so StatePreDeath can tell a timed detonation from any other
    /// death.
    /// </summary>
    private bool _wasDetonated;
    /// <summary>
    /// Set only on the authority and cleared after one packet write, so each detonation is sent
    /// once.
    /// </summary>
    private bool _replicateDetonate;
    private float _detonateTimer;

    /// <summary>
    /// Spawn is the id JustSpawned passes to SetState; Count and Custom both equal 7, the next id
    /// after Spawn.
    /// </summary>
    protected enum MetalheadGroundDudState
    {
        Spawn = 6,
        Count = Spawn + 1,
        Custom = Count,
    }

    /// <summary>
    /// Samples alpha every 0.01 s, ramping from 0 to 1 over the fade-in and back to 0 over the
    /// fade-out, then snaps it to stepCount levels; for example, with a fade-in of 0.1, a fade-out
    /// of 0.2 and 4 steps, the sample at 0.13 s gives 1 - 0.03/0.2 = 0.85, and round(3.4)/4 = 0.75.
    /// </summary>
    private static TintedFlashAnimation GenerateBlinkAnimation()
    {
        float timeStep = 0.01f;
        float fadeInTime = GameSettings.Singleton.BossHealthBlinkFastestFadeInDuration;
        float fadeOutTime = GameSettings.Singleton.BossHealthBlinkFastestFadeOutDuration;
        int stepCount = GameSettings.Singleton.BossHealthBlinkOpacityStepCount;
        if (fadeInTime <= 0f || fadeOutTime <= 0f || stepCount <= 0)
            return null;

        float animationTime = fadeInTime + fadeOutTime;
        // Ceiling keeps a final partial step, so the samples cover the whole fade.
        int sampleCount = (int)Math.Ceiling(animationTime / timeStep);
        Color[] colors = new Color[sampleCount];
        Color color = GameSettings.Singleton.BossHealthBlinkColor;

        for (int i = 0; i < sampleCount; i++)
        {
            float time = i * timeStep;

            float alpha;
            if (time < fadeInTime)
                alpha = ParisMath.Clamp(time / fadeInTime, 0f, 1f);
            else
                alpha = ParisMath.Clamp(1f - (time - fadeInTime) / fadeOutTime, 0f, 1f);

            alpha = (float)Math.Round(alpha * GameSettings.Singleton.BossHealthBlinkOpacityStepCount, MidpointRounding.AwayFromZero) /
                    stepCount;
            // Multiplies the configured colour's own alpha, so the blink never exceeds it.
            colors[i] = ColorHelper.WithAlpha(color, color.A / 255f * alpha);
        }

        return new TintedFlashAnimation(TintedFlashMode.Flash, timeStep, colors);
    }

    public override void Init()
    {
        base.Init();

        _blinkAnimation = GenerateBlinkAnimation();

        // Editor mode skips the attack lookup and the FX pool.
        if (!ContextManager.Singleton.EditorMode)
        {
            _deflectProjectileAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(DeflectProjectileAttack);
            GameObjectPoolManager.Singleton.AddPool(DeflectFXPath, 3, true);
        }
    }

    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(new FSM.State(StateSpawn));
    }

    public override void Reset()
    {
        base.Reset();

        _detonateTimer = 0f;
        _replicateDetonate = false;
        _wasDetonated = false;
    }

    public override void JustSpawned()
    {
        base.JustSpawned();

        // Every spawn enters the Spawn state first, so the spawn animation plays before Idle
        // starts the detonation timer.
        _fsm.SetState((byte)MetalheadGroundDudState.Spawn);
    }

    protected override bool ShouldIgnoreAttack(DamageInfo dmg)
    {
        if (dmg.Owner is MetalheadMissile || dmg.Owner is MetalheadGroundDud || dmg.Owner is Metalhead)
            return true;

        return base.ShouldIgnoreAttack(dmg);
    }

    /// <summary>
    /// Writes a detonation flag, followed by CanDoDamage only when the flag is set, ahead of the
    /// base data; ReadPacketInternal reads in the same order.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        packetWriter.Write(_replicateDetonate);
        if (_replicateDetonate)
        {
            packetWriter.Write(CanDoDamage);
            _replicateDetonate = false;
        }

        base.WritePacketInternal(packetWriter, forGameSync);
    }

    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        bool shouldDetonate = packetReader.ReadBoolean();
        if (shouldDetonate)
        {
            bool canDoDamage = packetReader.ReadBoolean();
            Detonate(canDoDamage);
        }

        base.ReadPacketInternal(packetReader, forGameSync);
    }

    /// <summary>
    /// Because _wasDetonated is set before Kill, StatePreDeath takes the base path instead of
    /// spawning a deflected projectile.
    /// </summary>
    public void Detonate(bool canDoDmaage)
    {
        _wasDetonated = true;
        CanDoDamage = canDoDmaage;
        if (HasAuthority)
            _replicateDetonate = true;

        Kill();
    }

    private void SpawnDeflectedDud()
    {
        // Only the authority spawns the FX and the projectile; other instances do nothing here.
        if (!HasAuthority)
            return;

        GameObjectPoolManager.Singleton.SpawnObject(DeflectFXPath, Position, true);
        GameObject2d target = Scene2d.Active.GetGameObjectsOfType<Metalhead>().Find(x => x.Active && x.IsVisibleOnScreen);

        // Aims at the first active, visible Metalhead; with none, it picks a random angle in [0,
        // 2π).
        Vector2 dir = target != null ? (target.Position2D - Position2D).NormalizedOrZero() : ParisMath.Vector2FromAngle(ParisMath.GetRandom(0, MathHelper.TwoPi));
        Vector3 shootDir = ParisMath.WithZ(dir.ToVector3(), 0f);
        // The projectile starts 20 units higher on Z than the dud and flies flat, with a Z
        // direction of 0.
        Vector3 origin = ParisMath.WithZ(Position, Position.Z + 20);
        // Credits the projectile to the instigator of the last hit received, or to null when there
        // is none.
        Projectile.Spawn(_currentHitReceivedResult?.Instigator, _deflectProjectileAttack, origin, shootDir);
    }

    public override CollisionFlag GetVulnerabilityBoxDefaultType()
    {
        return CollisionFlag.ENEMY;
    }

    public void StateSpawn(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                PlayAnimation(SpawnAnim.ID);
                break;
            case FSM.StateStep.Tick:
                if (Animator.Finished)
                    _fsm.ChangeState((byte)BreakableState.Idle);
                break;
        }
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _detonateTimer = 0f;
                break;
            case FSM.StateStep.Tick:
                float previousDetonateTimer = _detonateTimer;
                _detonateTimer += deltaTime;

                // In the last second before detonation it starts a looping blink, unless a flash
                // is active or the looping blink is already set.
                if (_detonateTimer >= TimeToDetonate - 1f)
                {
                    if (!TintedFlashEffect.Active && (TintedFlashEffect.Animation != _blinkAnimation || TintedFlashEffect.LoopSetting != TintedFlashFX.LoopType.Loop))
                        StartTintedFlashEffect(_blinkAnimation, TintedFlashFX.LoopType.Loop);
                }
                else
                {
                    // Blink periods
                    float blinkPeriod = 0.5f;
                    // A smaller remainder means the timer crossed a multiple of 0.5 s this tick;
                    // for example, 0.48 % 0.5 = 0.48 and 0.52 % 0.5 = 0.02 trigger one blink.
                    if (_detonateTimer % blinkPeriod < previousDetonateTimer % blinkPeriod)
                    {
                        if (!TintedFlashEffect.Active)
                            StartTintedFlashEffect(_blinkAnimation, TintedFlashFX.LoopType.PlayOnce);
                    }
                }

                // Skips detonation if the state machine already changed state this tick.
                if (HasAuthority && !_fsm.HasChanged && _detonateTimer >= TimeToDetonate)
                {
                    Detonate(true);
                }

                break;
            case FSM.StateStep.Destructor:
                // Stops the flash only when it is this blink, leaving other flashes running.
                if (TintedFlashEffect.Active && TintedFlashEffect.Animation == _blinkAnimation)
                    TintedFlashEffect.Stop();
                break;
        }
    }

    protected override void StatePreDeath(FSM.StateStep stateStep, float deltaTime)
    {
        // On entry without a detonation, the whole base pre-death entry is replaced; the authority
        // turns the dud into a deflected projectile and despawns it.
        if (stateStep == FSM.StateStep.Constructor && !_wasDetonated)
        {
            if (HasAuthority)
            {
                SpawnDeflectedDud();
                Despawn();
            }
        }
        else
        {
            base.StatePreDeath(stateStep, deltaTime);
        }
    }
}
