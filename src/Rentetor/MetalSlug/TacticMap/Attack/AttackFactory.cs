/*
 * Builds a ready attack from a user, an origin node and a pivot. A pooled context is set with the
 * direction, then its area is filled, then one hit is built from that area. The hit step reads the
 * area nodes, so the area must be filled first. Damage comes from the serialized characteristic
 * and the cost from the serialized field.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Makes attacks: the user's weapon area laid from the pivot in the attack's direction, and one
    /// hit on every living unit, prop and the boss in it (the boss not by its own dummy), each taking the weapon's damage
    /// plus the user's damage modifiers.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackFactory", menuName = "MetalSlug/Attack/AttackFactory")]
    public class AttackFactory : ScriptableObject
    {
        [SerializeField] private Characteristic _damage;
        [SerializeField] private int _cost = 1;

        public AttackContext CreateAttack(TacticMapGraph graph, CharacterInstance user, Node from, Node pivot)
        {
            var attack = StaticPooler<AttackContext>.Get();
            var weapon = user.EquippedWeapon?.Sheet;
            // From (2,3) to a pivot at (5,4) gives dx 3 and dy 1, so RIGHT; a tie goes to the x
            // axis. With either node missing, or both the same, the user's facing is used.
            var direction = from != null && pivot != null && from != pivot ? NodeExtensions.DirectionTo(from, pivot) : user.CurrentDirection;
            attack.Set(graph, user, weapon, from, pivot, direction, _cost);
            FillAoe(attack);
            FillHits(attack);
            return attack;
        }

        /// <summary>
        /// The range is not read; this only forwards to the overload above.
        /// </summary>
        public AttackContext CreateAttack(AttackRangeContext range, TacticMapGraph graph, CharacterInstance user, Node from, Node pivot)
            => CreateAttack(graph, user, from, pivot);

        private static void FillAoe(AttackContext attack)
        {
            var nodes = attack.AoeContext.Nodes;
            if (attack.Weapon == null)
            {
                return;
            }
            // An override area replaces the laid shape whole, needs no pivot and skips the
            // forbidden check.
            if (attack.Weapon.Aoe.TryGetOverride(out var overrideNodes))
            {
                nodes.AddRange(overrideNodes);
                return;
            }
            if (attack.Pivot == null)
            {
                return;
            }
            using (PoolableList<Vector2Int>.Pool(out var cells))
            {
                attack.Weapon.Aoe.FillCells(attack.Pivot.Cell, attack.Direction, cells);
                foreach (var cell in cells)
                {
                    // Cells are looked up at height zero; cells without a node, or forbidden by
                    // the weapon, are dropped.
                    var node = attack.Graph.GetNode(new Vector3Int(cell.x, cell.y, 0));
                    if (node != null && !attack.Weapon.Aoe.IsForbidden(node))
                    {
                        nodes.Add(node);
                    }
                }
            }
        }

        private void FillHits(AttackContext attack)
        {
            var hit = new HitContext();
            // Damage is worked out once and shared by every target: a weapon value of 4 and
            // modifiers of 2 give 6 to each; without a weapon, only the modifiers count.
            int damage = (attack.User.EquippedWeapon?.GetValue(_damage) ?? 0) + attack.User.GetModifiersValue(_damage);
            List<CharacterInstance> units = default;
            using (attack.Graph.PoolUnitsOnNodes(attack.AoeContext.Nodes, ref units))
            {
                foreach (var unit in units)
                {
                    // Dead units and the attacker itself are left out.
                    if (unit.Alive && unit != attack.User)
                    {
                        AddTarget(hit, new Target(unit), damage);
                    }
                }
            }
            // The boss counts as one target however many of its nodes the area covers.
            if (attack.Graph.TryGetBoss(out var boss) && attack.User != boss.DummyCharacter)
            {
                using var bossNodes = boss.GetNodes(attack.Graph);
                if (bossNodes.ContainsAny(attack.AoeContext.Nodes))
                {
                    AddTarget(hit, new Target(boss), damage);
                }
            }
            foreach (var node in attack.AoeContext.Nodes)
            {
                if (attack.Graph.TryFindPropModule<Props.PropModule>(node, out var prop))
                {
                    AddTarget(hit, new Target(node, prop), damage);
                }
            }
            attack.Hits.Add(hit);
        }

        private static void AddTarget(HitContext hit, Target target, int damage)
        {
            hit.Targets.Add(target);
            hit.Damages[target] = damage;
        }
    }

    /// <summary>
    /// The range a unit attacks within this turn; the attacks made with it are made as any other.
    /// </summary>
    public class AttackRangeContext
    {
    }
}
