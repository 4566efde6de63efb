/*
 * A Buzzer variant that turns one attack into a timed burst of projectiles. Its
 * ShootProjectileAttack override spawns nothing and only arms a timer at zero. Tick then fires
 * each time the timer runs out: it spawns a projectile and plays ShootSound, then rearms by
 * ProjectileDelay until ProjectileCount shots have gone out. Entering the attack state zeroes the
 * counter, and leaving it disarms the timer, which cuts a burst short. Reset clears both.
 */
using Engine = CalteRia;
using CalteRia.Context;
using CalteRia.Audio;
using Paris.Game.System;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class BuzzerLaser : Buzzer
{
    protected int _projectileCounter;
    /// <summary>
    /// Null means no burst is in progress.
    /// </summary>
    protected float? _projectileTimer;

    [CategoryAttribute("Class - Buzzer")]
    [DescriptionAttribute("")]
    [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
    public float ProjectileDelay { get; set; } = 0.2f;

    [CategoryAttribute("Class - Buzzer")]
    [DescriptionAttribute("")]
    [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
    public int ProjectileCount { get; set; } = 3;

    [CategoryAttribute("Class - Sound")]
    [DescriptionAttribute("")]
    [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
    public SoundID ShootSound { get; set; } = new SoundID();

    public BuzzerLaser()
    {
    }

    public override void Init()
    {
        base.Init();
		if(ContextManager.Singleton.EditorMode == false)
		{
            _defaultAttack = AttackList.Singleton.GetAttack("BuzzerLaserAttack") as EnemyAttackStats;
        }
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        
        if(_projectileTimer.HasValue)
        {
            _projectileTimer -= deltaTime;

            if(_projectileTimer.Value <= 0)
            {
                // The shot travels sideways by HorizontalValue while moving along negative Z.
                Projectile.Spawn(this, _defaultAttack.ProjectileAttack,
                    GetProjectileSpawnPosition(_defaultAttack.ProjectileAttack), new Vector3(HorizontalValue, 0, -1));

                AudioManager.Singleton.PlaySound(ShootSound);

                _projectileCounter++;

                // The check comes after the increment, so at least one shot fires even when
                // ProjectileCount is zero or negative. With the default of 3, the timer is cleared
                // after the third shot.
                if(_projectileCounter >= ProjectileCount)
                {
                    _projectileTimer = null;
                    return;
                }

                // Adding to a possibly negative timer keeps the cadence. With a 0.2 delay and a
                // 0.25 frame, the timer reaches -0.25, a shot fires, and the timer becomes -0.05,
                // so the next Tick fires again.
                _projectileTimer += ProjectileDelay;
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        // The reach width is 80% of the fly height, truncated.
        _reach = new Rectangle(0, 0, (int)(FlyHeight * 0.8f), (int)FlyHeight);
        _projectileTimer = null;
        _projectileCounter = 0;
    }

    protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
    {
        // Returning null is expected here, because the real projectiles are spawned later by Tick.
        _projectileTimer = 0;
        return(null);
    }

    protected override void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateAttackDefault(stateStep, deltaTime);

        switch(stateStep)
        {
            case FSM.StateStep.Constructor:
                _projectileCounter = 0;
                break;
            case FSM.StateStep.Tick:
                break;
            case FSM.StateStep.Destructor:
                _projectileTimer = null;
                break;
        }
    }
}
