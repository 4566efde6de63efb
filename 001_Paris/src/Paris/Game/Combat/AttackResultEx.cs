/*
 * Extends the engine's attack result with game-specific result types. It widens which results
 * count as damage, spawns the hit or block visual effect at a random point of the hit overlap,
 * names the extended result codes, and turns a hit-direction reaction into a horizontal direction.
 * SpawnHitFX and the instance GetHitDirection both read state that the base class fills in from
 * the constructor arguments or from a binary reader, such as Result, Overlap, Normal, Victim,
 * Instigator and DamageInfo. The static GetHitDirection works without a result. The instance
 * overload feeds it the attack's configured reaction and the sign of the contact normal's X.
 */
using CalteRia;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Scene;
using Paris.Game.Data;
using Paris.Game.Damage;
using Paris.Game.Actor;
using System;
using System.IO;
using System.Linq;
using Paris.Game.System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Combat
{
    public class AttackResultEx : AttackResult
    {
        /// <summary>
        /// Starts from the base answer and forces true for the listed extended results, so a
        /// knockdown, slip, freeze, juggle and the like count as damage even when the base result
        /// says otherwise. It never turns a base true into false.
        /// </summary>
        public override bool DidDamage
        {
            get
            {
                bool ret = base.DidDamage;

                if ( Result == (int)AttackResultTypeEx.FallInHole ||
                     Result == (int)AttackResultTypeEx.Knockdown ||
                     Result == (int)AttackResultTypeEx.Slipped ||
                     Result == (int)AttackResultTypeEx.Burnt ||
                     Result == (int)AttackResultTypeEx.Frozen ||
                     Result == (int)AttackResultTypeEx.Electrocuted || 
                     Result == (int)AttackResultTypeEx.Juggle ||
                     Result == (int)AttackResultTypeEx.Dizzy || 
                     Result == (int)AttackResultTypeEx.Squished ||
                     Result == (int)AttackResultTypeEx.PokeHurt)
                {
                    ret = true;
                }

                return ret;
            }
        }

        public AttackResultEx(GameObject2d victim, DamageInfoEx dmg) : base(victim, dmg) { }
        /// <summary>
        /// The reader form rebuilds a result from a binary stream, giving it the same fields that
        /// the effect code below reads.
        /// </summary>
        public AttackResultEx(BinaryReader reader) : base(reader) { }

        const float HIT_FX_NORMAL_OFFSET = 8.0f;
        /// <summary>
        /// Does nothing when the overlap rectangle is empty or the victim is null. The effect's
        /// world position comes from a random point inside the overlap, after its vertical span is
        /// re-expressed relative to the victim.
        /// </summary>
        public void SpawnHitFX()
        {
            if (Overlap.IsEmpty == false)
            {
                switch (Result)
                {
                    // Armored hits and falls into holes spawn no effect at all.
                    case (int)AttackResultTypeEx.Armored:
                    case (int)AttackResultTypeEx.FallInHole:
                        break;
                    case (int)AttackResultTypeEx.Blocked:
                        {
                            if (Victim != null)
                            {
                                Rectangle box = Overlap;
                                // Narrows the overlap to a one-unit-wide column so the block spark
                                // sits on an edge. It uses the left edge by default, or the right
                                // edge (Right - 1) when the normal is mostly horizontal and points
                                // left.
                                if (Normal != Vector3.Zero && Math.Abs(Normal.X) > Math.Abs(Normal.Y) && Normal.X < 0.0f)
                                {
                                    box.X = box.Right - 1;
                                }

                                box.Width = 1;
                                // For example, victim Position.Y 100, box.Y 20 and Height 10 give
                                // box.Y 70. The sampled point's Y then becomes the effect's Z
                                // below.
                                box.Y = (int)Victim.Position.Y - box.Y - box.Height; // flip y

                                Vector2 pos = ParisMath.GetRandom(box);
                                // The sampled 2D point supplies world X and Z, and the victim's Y
                                // supplies world Y, with small 0.1 offsets on Y and Z.
                                Vector3 fxPos = new Vector3(pos.X, Victim.Position.Y + 0.1f, pos.Y - 0.1f);

                                bool usedMutagenBlock = false;
                                // Only a Character can report a mutagen block; any other victim
                                // gets the ordinary block animation.
                                if (Victim is Character chara)
                                {
                                    usedMutagenBlock = chara.IsBlockingWithMutagen;
                                }

                                // The pooled spawn result is cast to FX, so HitVFXPath has to name
                                // an object of that type or the cast throws.
                                FX vfx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, fxPos, false, false, true);

                                if (usedMutagenBlock)
                                {
                                    vfx.PlayAnimation("Superblocked");
                                }
                                else
                                {
                                    vfx.PlayAnimation("Hitblocked");
                                }

                                // The block effect flips when the normal is mostly horizontal and
                                // points right. A zero or mostly vertical normal leaves the flag
                                // untouched.
                                if (Normal != Vector3.Zero && Math.Abs(Normal.X) > Math.Abs(Normal.Y))
                                {
                                    vfx.HorizontalFlipped = Normal.X > 0;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            if (Victim != null)
                            {
                                // Either cast may give null. The enemy only affects the KO effect
                                // choice, and the player only affects the mutation effect.
                                Enemy enemy = Victim as Enemy;
                                Player player = Victim as Player;

                                Rectangle box = Overlap;
                                box.Y = (int)Victim.Position.Y - box.Y - box.Height; // flip y

                                Vector2 pos = ParisMath.GetRandom(box);
                                Vector3 fxPos = new Vector3(pos.X, Victim.Position.Y + 0.1f, pos.Y - 0.1f);

                                bool isHeavy = false;

                                // A plain DamageInfo leaves isHeavy false and skips the mutation
                                // effect.
                                if (DamageInfo is DamageInfoEx dmgEx)
                                {
                                    isHeavy = dmgEx.Attack.IsHeavyHit;

                                    // Spawn mutation effect if needed
                                    if (player != null && player.IsMutationApplied)
                                    {
                                        // Only the two freeze damage types spawn the frozen-end
                                        // effect. It appears at the player's position raised by
                                        // 0.1 and faces the player's way, and the crystal variant
                                        // plays for the paradox-crystal freeze.
                                        if (dmgEx.DamageType == DamageType.Freeze ||
                                            dmgEx.DamageType == DamageType.ParadoxCrystalFreeze)
                                        {
                                            FX mutationVFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitstunFrozenVFXPath, player.Position.WithY(player.Position.Y + 0.1f), false, false, true);

                                            mutationVFX.Animator.CurrentAnimationName = dmgEx.DamageType == DamageType.ParadoxCrystalFreeze ? "HitstunFrozenCrystalEndVfx" : "HitstunFrozenEndVfx";
                                            mutationVFX.HorizontalFlipped = player.HorizontalFlipped;
                                        }
                                    }
                                }

                                // Victims that are not enemies fall back to true, so they can
                                // always get the KO effect; an enemy can opt out through
                                // CanUseKOHitVFX.
                                bool canUseKOHitVFX = enemy?.CanUseKOHitVFX ?? true;
                                // The priority is KO, then heavy, then light. A killing blow uses
                                // the KO set when allowed, otherwise the attack's heavy flag
                                // decides. Each set goes through SelectRandomizedFX to pick one
                                // path.
                                string hitFXPath = canUseKOHitVFX && VictimHasJustDied ? GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleKOVFXPath) :
                                    isHeavy ? GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath) :
                                    GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitLightVFXPath);
                                GameObject2d particle = GameObjectPoolManager.Singleton.SpawnObject(hitFXPath, fxPos, false, false, true);

                                if (Normal != Vector3.Zero && Math.Abs(Normal.X) > Math.Abs(Normal.Y))
                                {
                                    // This uses the opposite convention from the block effect: the
                                    // hit particle flips when the normal points left.
                                    particle.HorizontalFlipped = Normal.X < 0.0f;
                                }
                            }
                            break;
                        }
                }
            }
        }

        public override string GetResultName(int result)
        {
            // Codes from Knockdown up to but not including Custom are named from the extended
            // enum. Anything below Knockdown, or at Custom and above, falls back to the base
            // naming.
            if (result >= (int)AttackResultTypeEx.Knockdown && result < (int)AttackResultTypeEx.Custom)
            {
                return Enum.GetName(typeof(AttackResultTypeEx), result);
            }
            else
            {
                return base.GetResultName(result);
            }
        }

        /// <summary>
        /// Returns a horizontal direction for a hit reaction. normalDirection is the fallback
        /// whenever the object a reaction needs is null.
        /// </summary>
        public static int GetHitDirection(HitDirectionReaction reaction, GameObject2d instigator, GameObject2d victim, int normalDirection)
        {
            switch (reaction)
            {
                case HitDirectionReaction.FacingDir:
                    {
                        return instigator?.HorizontalValue ?? normalDirection;
                    }
                case HitDirectionReaction.InvFacingDir:
                    {
                        return -(instigator?.HorizontalValue ?? normalDirection);
                    }
                case HitDirectionReaction.RelativeToPivot:
                    {
                        // Takes the sign of the X gap from the instigator to the victim, so victim
                        // X 50 and instigator X 30 give 1. Equal X gives 0, which falls back to
                        // the instigator's facing.
                        int val = (instigator == null || victim == null) ? normalDirection : Math.Sign(victim.Position.X - instigator.Position.X );
                        return (val == 0) ? GetHitDirection(HitDirectionReaction.FacingDir, instigator, victim, normalDirection) : val;
                    }
                case HitDirectionReaction.DisplacementDirection:
                    {
                        // Uses the sign of the instigator's X speed when it is an Actor2d,
                        // otherwise the sign of normalDirection. A standing actor (speed 0) falls
                        // back to FacingDir.
                        int val = Math.Sign(instigator is Actor2d actor ? actor.BodyComponent.Displacement.Speed.X : normalDirection);
                        return (val == 0) ? GetHitDirection(HitDirectionReaction.FacingDir, instigator, victim, normalDirection) : val;
                    }
                case HitDirectionReaction.VictimBackwards:
                    {
                        return -(victim?.HorizontalValue ?? normalDirection);
                    }
                case HitDirectionReaction.AlwaysLeft:
                    {
                        return -1;
                    }
                case HitDirectionReaction.AlwaysRight:
                    {
                        return 1;
                    }
                default:
                    // An unlisted reaction gives 0, meaning no horizontal direction.
                    return 0;
            }
        }

        public int GetHitDirection(HitDirectionReaction? overrideReaction = null)
        {
            // Without an extended damage info or attack, RelativeToPivot is the default. An
            // explicit override always wins, and the normal's X sign serves as the fallback
            // direction.
            HitDirectionReaction reaction = (DamageInfo as DamageInfoEx)?.Attack?.HitDirectionType ?? HitDirectionReaction.RelativeToPivot;
            if (overrideReaction.HasValue)
            {
                reaction = overrideReaction.Value;
            }

            return GetHitDirection(reaction, Instigator, Victim, Math.Sign(Normal.X));
        }
    }
}
