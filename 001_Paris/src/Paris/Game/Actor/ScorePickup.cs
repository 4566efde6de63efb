/*
 * A box pickup that adds ScoreReward to the collecting player's score. Any living player can
 * collect it.
 */
using Engine = CalteRia;
namespace Paris.Game.Actor
{
    public class ScorePickup : BoxPickup
    {
        /// <summary>
        /// Score given to the player(s) as reward when picked up.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Score given to the player(s) as reward when picked up.")]
        [global::System.ComponentModel.Category("Class")]
        public int ScoreReward { get; set; } = 10;

        /// <inheritdoc />
        public override bool CanPickup(Player? player)
        {
            return player is not null && !player.IsDead;
        }

        /// <inheritdoc />
        protected override void ApplyPickupEffect()
        {
            // Score changes only on the peer where the target player has authority, and anonymous
            // pickups award nothing because there is no target.
            if (CanPickup(_targetPlayer) && _targetPlayer!.HasAuthority)
            {
                _targetPlayer.IncrementScore(ScoreReward);
            }
        }
    }
}
