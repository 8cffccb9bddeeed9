/*
 * Presents the Dragon Nosuke boss: it never flips and always faces front, and it looks up
 * animation clips in the Front orientation, falling back to names built from the turret and
 * flamethrower directions. Taking damage shows a short blink and nothing else.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    public class DragonNosukeInstanceView : BossInstanceView
    {
        private bool _withGatling = false;

        /// <summary>
        /// Set by the boss instance after each turn step and read when building fallback clip
        /// names.
        /// </summary>
        public EDirection turretDirection = EDirection.West;
        public EDirection flamethrowerDirection = EDirection.West;

        public void SetTurretDirection(EDirection direction)
        {
            this.turretDirection = direction;
        }

        protected override bool GetFlipLocal(EDirection direction)
        {
            return false;
        }
        protected override bool IsFrontLocal(EDirection direction)
        {
            return true;
        }

        /// <summary>
        /// The weapon, vehicle and direction arguments play no part here; returns null when no name
        /// yields a clip.
        /// </summary>
        protected override OrientedMsAnimation GetAnimLocal(CharacterAnimationsTable table, string requestedAnim, string equippedWeapon, string attackerWeapon, string vehicle, string direction, bool onlyAuthorizedFallbacks = false)
        {
            if (table == null)
                return null;

            // The exact name is tried first with no fallback, so a clip of that name always wins
            // over direction-specific ones.
            OrientedMsAnimation anim = table.GetAnimNoFallback(requestedAnim)?.GetOrientedAnim("Front");
            if (anim == null)
            {
                // For example, "idle" with both directions West and no gatling tries
                // "idleWestWest", then "idleWest" twice, then "idle".
                foreach (string animName in DragonNosukeFallbackAnims(table, requestedAnim, this.turretDirection, this.flamethrowerDirection, _withGatling))
                {
                    anim = table.GetAnim(animName)?.GetOrientedAnim("Front");
                    if (anim != null)
                        break;
                }
            }

            return anim;
        }

        /// <summary>
        /// The names to try, in order, when the table has no clip of the requested name: the clip
        /// for the turret's and flamethrower's directions (with the gatling out if it is), then the
        /// turret's direction alone, then the name as it is in any case.
        /// </summary>
        private static IEnumerable<string> DragonNosukeFallbackAnims(CharacterAnimationsTable table, string requestedAnim,
            EDirection turretDirection, EDirection flamethrowerDirection, bool withGatling)
        {
            string gatling = withGatling ? "Gatling" : "";
            yield return requestedAnim + turretDirection + flamethrowerDirection + gatling;
            yield return requestedAnim + turretDirection + gatling;
            yield return requestedAnim + turretDirection;
            yield return requestedAnim;
        }

        public override IEnumerator Die(EDirection direction, string attackerWeapon)
        {
            return base.Die(direction, attackerWeapon);
        }

        public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            // Ignores the hit direction and weapon and always blinks for 0.3.
            return HitBlink(0.3f);
        }
    }
}
