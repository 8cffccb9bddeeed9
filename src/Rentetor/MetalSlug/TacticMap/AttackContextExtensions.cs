using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    public static class AttackContextExtensions
    {
        /// <summary>
        /// The pivot of each attack, once.
        /// </summary>
        public static PoolableList<Node> PoolPivots(this List<AttackContext> attacks, ref List<Node> pivots)
        {
            var poolable = PoolableList<Node>.Pool(out pivots);
            foreach (var attack in attacks)
            {
                if (attack.Pivot != null && !pivots.Contains(attack.Pivot))
                {
                    pivots.Add(attack.Pivot);
                }
            }
            return poolable;
        }
    }
}
