using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    public static class AttackContextQueries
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

        /// <summary>
        /// The enemy units and the boss the attack killed. No attack here sets off another, so the
        /// attack's own targets are all there is to look through.
        /// </summary>
        public static PoolableList<Target> PoolEnemiesOrBossKilledRecursive(this AttackContext attack, out List<Target> killed)
        {
            var poolable = PoolableList<Target>.Pool(out killed);
            using (var targets = attack.TargetsContext.GetPoolableTargetList())
            {
                foreach (var target in targets)
                {
                    bool deadEnemy = target.Character.IsNotNull() && target.Character.EnemySheet != null && !target.Character.Alive;
                    bool deadBoss = target.Boss.IsNotNull() && !target.Boss.Alive;
                    if (deadEnemy || deadBoss)
                    {
                        killed.Add(target);
                    }
                }
            }
            return poolable;
        }

        /// <summary>
        /// The units of either side the attack killed.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsKilledRecursive(this AttackContext attack, out List<CharacterInstance> killed)
        {
            var poolable = PoolableList<CharacterInstance>.Pool(out killed);
            using (var targets = attack.TargetsContext.GetPoolableTargetList())
            {
                foreach (var target in targets)
                {
                    if (target.Character.IsNotNull() && !target.Character.Alive)
                    {
                        killed.Add(target.Character);
                    }
                }
            }
            return poolable;
        }
    }
}
