using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The directions an attack reaches from the node it is made from.
    /// </summary>
    public class RangeContext
    {
        private readonly AttackContext _attack;

        public RangeContext(AttackContext attack) => _attack = attack;

        /// <summary>
        /// Keeps the attack to the one direction: the nodes of its area that do not lie that way
        /// from the node it is made from are dropped, and so are the targets no longer covered.
        /// </summary>
        public void ClearOtherDirections(EDirection direction)
        {
            var from = _attack.From;
            if (from == null)
            {
                return;
            }
            var offset = direction.ToOffset();
            _attack.AoeContext.Nodes.RemoveAll(node => !LiesTowards(from, node, offset));
            foreach (var hit in _attack.Hits)
            {
                for (int i = hit.Targets.Count - 1; i >= 0; i--)
                {
                    var target = hit.Targets[i];
                    if (!IsCovered(target))
                    {
                        hit.Targets.RemoveAt(i);
                        hit.Damages.Remove(target);
                    }
                }
            }
        }

        private static bool LiesTowards(Node from, Node node, Vector2Int offset)
        {
            var delta = node.Cell - from.Cell;
            int steps = offset.x != 0 ? delta.x / offset.x : offset.y != 0 ? delta.y / offset.y : 0;
            return steps > 0 && offset * steps == delta;
        }

        private bool IsCovered(Target target)
        {
            if (target.Boss.IsNotNull())
            {
                using var bossNodes = target.Boss.GetNodes(_attack.Graph);
                return bossNodes.ContainsAny(_attack.AoeContext.Nodes);
            }
            return _attack.AoeContext.Contains(target.GetNode());
        }
    }

    public static class AttackContextExtensions
    {
        /// <summary>
        /// The player units among the attack's targets.
        /// </summary>
        public static int CountPlayersHit(this AttackContext attack)
        {
            int count = 0;
            using (var targets = attack.TargetsContext.GetPoolableTargetList())
            {
                foreach (var target in targets)
                {
                    if (target.IsPlayer())
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// The enemy units and the boss among the attack's targets.
        /// </summary>
        public static int CountEnemiesOrBossHit(this AttackContext attack)
        {
            int count = 0;
            using (var targets = attack.TargetsContext.GetPoolableTargetList())
            {
                foreach (var target in targets)
                {
                    if (target.Boss.IsNotNull() || target.Character.IsNotNull() && target.Character.EnemySheet != null)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Every target of the attack, units, boss and props.
        /// </summary>
        public static PoolableList<Target> PoolAllTargets(this AttackContext attack, ref List<Target> targets)
        {
            var poolable = PoolableList<Target>.Pool(out targets);
            using (var units = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Default))
            using (var props = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Prop))
            {
                targets.AddRange(units);
                targets.AddRange(props);
            }
            return poolable;
        }

        /// <summary>
        /// True when the two attacks' areas share a node.
        /// </summary>
        public static bool AoesOverlap(this AttackContext attack, AttackContext other)
            => attack.AoeContext.Nodes.ContainsAny(other.AoeContext.Nodes);

        /// <summary>
        /// True when the target is dead once the attack is dealt.
        /// </summary>
        public static bool Killed(this AttackContext attack, Target target)
            => target.Character.IsNotNull() ? !target.Character.Alive : target.Boss.IsNotNull() && !target.Boss.Alive;

        /// <summary>
        /// The units and boss the attack hits.
        /// </summary>
        public static PoolableList<Target> PoolTargetsHit(this AttackContext attack, out List<Target> targets)
        {
            using var list = attack.TargetsContext.GetPoolableTargetList();
            return list.Pool(out targets);
        }
    }
}
