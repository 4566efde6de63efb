/*
 * Message payload pairing a Projectile with an AttackResult, both taken from the constructor and
 * writable afterwards.
 */
using CalteRia.Damage;
using CalteRia.Messaging;
using Paris.Game.Actor;

namespace Paris
{
    public class ProjectileHitMessageInfo : MessageExtraInfo
    {
        public Projectile Projectile { get; set; }

        public AttackResult Result { get; set; }

        public ProjectileHitMessageInfo(Projectile projectile, AttackResult result)
        {
            Projectile = projectile;
            Result = result;
        }
    }
}
