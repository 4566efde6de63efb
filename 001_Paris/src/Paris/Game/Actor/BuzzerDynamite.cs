/*
 * A Buzzer variant that, outside editor mode, takes its default attack from the shared attack list
 * by name. On every reset it sizes its reach rectangle from a configurable trigger range and the
 * fly height. Its projectiles spawn heading along negative Z.
 */
using Engine = CalteRia;
using CalteRia.Context;
using Paris.Game.System;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace Paris.Game.Actor;

public class BuzzerDynamite : Buzzer
{
    [CategoryAttribute("Class - Buzzer")]
    [DescriptionAttribute("")]
    [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
    public float AttackTriggerRange { get; set; } = 32; 

    public BuzzerDynamite()
    {
    }

    public override void Init()
    {
        base.Init();
		if(ContextManager.Singleton.EditorMode == false)
		{
            _defaultAttack = AttackList.Singleton.GetAttack("BuzzerDynamiteAttack") as EnemyAttackStats;
        }
    }

    public override void Reset()
    {
        base.Reset();
        // The width is the trigger range truncated to an int, so the default 32 gives a 32-wide
        // reach that is FlyHeight tall.
        _reach = new Rectangle(0, 0, (int)AttackTriggerRange, (int)FlyHeight);
    }

    public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
    {
        // The direction is fixed and ignores the attack stats passed in.
        return - Vector3.UnitZ;
    }

}
