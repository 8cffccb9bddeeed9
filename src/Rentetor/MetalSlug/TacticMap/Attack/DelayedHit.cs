using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// A hit announced now and dealt later: the weapon, the user, the pivot and the nodes it will
    /// cover. A hit made on a unit follows it: its pivot is where the unit stands.
    /// </summary>
    public class DelayedHit : IDisposable
    {
        public WeaponSheet weaponSheet;
        public List<Node> nodes = new();
        public Node origin;
        public EDirection direction = EDirection.None;
        private Node _pivot;

        public CharacterInstance User { get; private set; }
        public CharacterInstance Target { get; private set; }

        public Node pivot
        {
            get => Target.IsNotNull() ? Target.CurrentNode : _pivot;
            set => _pivot = value;
        }

        /// <summary>
        /// A hit on the attack's pivot and nodes, with the attack's weapon.
        /// </summary>
        public static DelayedHit Pool(AttackContext attack)
        {
            var hit = StaticPooler<DelayedHit>.Get();
            hit.User = attack.User;
            hit.weaponSheet = attack.Weapon;
            hit.pivot = attack.Pivot;
            hit.nodes.AddRange(attack.AoeContext.Nodes);
            return hit;
        }

        /// <summary>
        /// A hit of the weapon from the origin on the pivot, turned to the direction, over the nodes.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance user, Node origin, Node pivot, EDirection direction, List<Node> nodes,
            WeaponSheet weapon)
        {
            var hit = StaticPooler<DelayedHit>.Get();
            hit.User = user;
            hit.origin = origin;
            hit.pivot = pivot;
            hit.direction = direction;
            hit.weaponSheet = weapon;
            hit.nodes.AddRange(nodes);
            return hit;
        }

        /// <summary>
        /// A hit that follows the target unit.
        /// </summary>
        public static DelayedHit Pool(CharacterInstance user, CharacterInstance target, WeaponSheet weapon)
        {
            var hit = StaticPooler<DelayedHit>.Get();
            hit.User = user;
            hit.Target = target;
            hit.weaponSheet = weapon;
            hit.nodes.Add(target.CurrentNode);
            return hit;
        }

        public void Free() => Dispose();

        public void Dispose()
        {
            weaponSheet = null;
            nodes.Clear();
            _pivot = null;
            origin = null;
            direction = EDirection.None;
            User = null;
            Target = null;
            StaticPooler<DelayedHit>.Release(this);
        }
    }

    public static class DelayedHitExtensions
    {
        /// <summary>
        /// Every node that one of the hits covers, once.
        /// </summary>
        public static PoolableList<Node> PoolMergedAoe(this List<DelayedHit> hits, out List<Node> nodes)
        {
            var poolable = PoolableList<Node>.Pool(out nodes);
            foreach (var hit in hits)
            {
                foreach (var node in hit.nodes)
                {
                    if (!nodes.Contains(node))
                    {
                        nodes.Add(node);
                    }
                }
            }
            return poolable;
        }
    }
}
