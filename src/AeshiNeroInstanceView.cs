/*
 * A boss view whose hit reaction is only a short blink, and whose sprite flip and front side
 * depend on the facing direction.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using System.Collections;

namespace Rentetor.MetalSlug.Bosses
{
    public class AeshiNeroInstanceView : BossInstanceView
    {
        public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            return HitBlink(0.3f);
        }

        protected override bool GetFlipLocal(EDirection direction)
        {
            // Only the two left-facing directions flip the sprite; every other direction,
            // DOWN_RIGHT included, leaves it unflipped.
            if (direction == EDirection.LEFT || direction == EDirection.DOWN_LEFT)
                return true;
            return false;
        }
        protected override bool IsFrontLocal(EDirection direction)
        {
            // Only the two downward diagonals show the front side.
            if (direction == EDirection.DOWN_LEFT || direction == EDirection.DOWN_RIGHT)
                return true;
            return false;
        }
    }
}
