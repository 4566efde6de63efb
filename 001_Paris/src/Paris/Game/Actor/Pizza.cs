/*
 * A box pickup that heals the collecting player when collected. It only accepts living players
 * below max HP; the effect spawns a heal FX linked to the player, flashes them, heals by
 * HealAmount and increments the PizzasEaten stat on their save.
 */
using Engine = CalteRia;
namespace Paris.Game.Actor
{
    public class Pizza : BoxPickup
    {
        /// <summary>
        /// Amount of HP to heal; -1 for full HP.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Amount of HP to heal; -1 for full HP.")]
        [global::System.ComponentModel.Category("Class")]
        public int HealAmount { get; set; } = -1;

        /// <inheritdoc />
        public override bool CanPickup(Player? player)
        {
            // Full-health or dead players are refused, so touching the pizza makes it shake
            // instead of being collected.
            return player is not null && !player.IsDead && player.HP < player.MaxHP;
        }

        /// <inheritdoc />
        protected override void ApplyPickupEffect()
        {
            // Check player
            if (!CanPickup(_targetPlayer))
            {
                return;
            }

            // Spawn heal FX
            Engine.GameObject2d healFX = Engine.Scene.GameObjectPoolManager.Singleton.SpawnObject(
                Data.GameSettings.Singleton.HealFXPath,
                _targetPlayer!.Position + (Microsoft.Xna.Framework.Vector3.UnitY * 0.1f)
                + ((float)(_targetPlayer.Animator.GetCurrentFrameRect().Height / 2) * Microsoft.Xna.Framework.Vector3.UnitZ),
                false, false
            );
            healFX.Link = _targetPlayer;

            // Flash player
            _targetPlayer.StartReviveFlashFX();

            // Heal player
            _targetPlayer.Heal(HealAmount);

            // Increment stats
            if (_targetPlayer.CurrentSave != null)
            {
                // Adds exactly 1 per pizza to the target's current save, only when a save exists.
                Engine.StatsManagerBase.Singleton.IncrementStatForSave(_targetPlayer.CurrentSave, (int)global::Paris.Game.Data.GameStatsID.PizzasEaten, 1f);
            }
        }
    }
}
