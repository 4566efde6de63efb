/*
 * Adds a PlayerMutationInfo to the player message payload: the player goes to the base
 * constructor, the mutation info is stored here, and both stay settable.
 */
using CalteRia.Messaging;
using Paris.Game.Actor;
using Paris.Game.Data;

namespace Paris
{
    public class PlayerLocalMutationMessageInfo : PlayerLocalMessageExtraInfo
    {
        public PlayerMutationInfo MutationInfo { get; set; }
        public PlayerLocalMutationMessageInfo(Player player, PlayerMutationInfo mutationInfo) : base(player)
        {
            MutationInfo = mutationInfo;
        }
    }
}
