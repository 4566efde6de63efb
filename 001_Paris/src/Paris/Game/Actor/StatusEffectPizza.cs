/*
 * Defines a box pickup that, when collected by a living player, gives that player a status effect
 * for a set time. CanPickup rejects null or dead players. ApplyPickupEffect checks the same
 * condition again for the current target before calling AddStatusEffect with the class-configured
 * type and duration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Localisation;
using Paris.System.FSM;
using Paris.System.FSM;
using System.ComponentModel;
using Paris.Game.Data;
using Paris.Game.Actor;
using Paris;

namespace Paris.Game.Actor
{
    /// <summary>
    /// A pickup that applies a status effect when gathered.
    /// </summary>
    public class StatusEffectPizza : BoxPickup
    {
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Class")]
        [DescriptionAttribute("Status effect to apply.")]
        public Player.StatusEffectTypes StatusEffectType { get; set; } = Player.StatusEffectTypes.Count;
        //----------------------------------------------------------------------------------------------
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [CategoryAttribute("Class")]
        [DescriptionAttribute("Time duration to apply effect.")]
        public float StatusEffectDuration { get; set; } = 5;
        //----------------------------------------------------------------------------------------------
        public override bool CanPickup(Player player)
        {
            if (player == null || (player as Player).IsDead)
            {
                return false;
            }
            return true;
        }
        //----------------------------------------------------------------------------------------------
        protected override void ApplyPickupEffect()
        {
            // Re-checking here means a target that is null or has died by the time the effect
            // applies gets nothing.
            if (CanPickup(_targetPlayer) == true)
            {
                _targetPlayer.AddStatusEffect(StatusEffectType, StatusEffectDuration);
            }
        }
        //----------------------------------------------------------------------------------------------
    }
}
