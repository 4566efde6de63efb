/*
 * Actor contracts: IHealthBlink drives a tinted flash at a blink rate, IHeldItem lets a bodied
 * object be held by an owner and then thrown, and ISpecialGrabInstigator replays special grabs and
 * handles a victim's interrupt.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Physic;
using Paris.Game.Effects;

namespace Paris.Game.Actor;

public interface IHealthBlink
{
    int CurrentHealthBlinkRate { get; }

    TintedFlashFX TintedFlashEffect { get; }

    void StartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting = TintedFlashFX.LoopType.PlayOnce);

    void StopTintedFlashEffect();
}

public interface IHeldItem : IGameObject, IObjectWithBodyComponent
{
    void HoldItem(GameObject2d owner);

    void ThrowItem(Vector3 acceleration, Vector3 speed, Vector3 maxSpeed);
}

internal interface ISpecialGrabInstigator : IGameObject
{
    void ReplicateStartSpecialGrab(Character.GrabType type, Character victim);

    void OnSpecialGrabVictimInterrupt(Character victim);
}

/// <summary>
/// NoReward is 2, not 0, so an unset RewardType field reads as InstigatorOnly.
/// </summary>
public enum RewardType
{
    InstigatorOnly = 0,
    AllPlayers = 1,
    NoReward = 2,
}
