using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    public enum ETargetType
    {
        Character,
        Boss,
        Prop,
    }

    /// <summary>
    /// What an attack can hit: a unit, the boss or a prop.
    /// </summary>
    public class Target
    {
        private readonly Node _propNode;

        public Target(CharacterInstance character) => Character = character;

        public Target(BossInstance boss) => Boss = boss;

        public Target(Node node, Props.PropModule prop)
        {
            _propNode = node;
            Prop = prop;
        }

        public CharacterInstance Character { get; }
        public BossInstance Boss { get; }
        public Props.PropModule Prop { get; }

        public ETargetType TargetType => Prop.IsNotNull() ? ETargetType.Prop : Boss.IsNotNull() ? ETargetType.Boss : ETargetType.Character;

        public Node GetNode() => Character.IsNotNull() ? Character.CurrentNode : Boss.IsNotNull() ? Boss.CurrentNode : _propNode;

        public bool IsPlayer() => Character.IsNotNull() && Character.IsPlayer();

        public bool TryGetTransform(ref UnityEngine.Transform transform)
        {
            UnityEngine.Component component = Character.IsNotNull() ? Character : Boss.IsNotNull() ? Boss : Prop;
            if (component.IsNull())
            {
                return false;
            }
            transform = component.transform;
            return true;
        }

        /// <summary>
        /// There are no vehicles in this module: a target is never one.
        /// </summary>
        public bool TryGetVehicleTarget(ref VehicleInstance vehicle) => false;

        public bool TryGetCharacterTarget(ref CharacterInstance character)
        {
            if (Character.IsNull())
            {
                return false;
            }
            character = Character;
            return true;
        }

        public IEnumerator TakeDamage(int damage, AttackContext attack)
        {
            if (Character.IsNotNull())
            {
                Character.TakeDamage(damage);
            }
            else if (Boss.IsNotNull())
            {
                yield return Boss.TakeDamage(damage, attack.Direction, attack.Weapon != null ? attack.Weapon.name : "");
            }
        }

        public override string ToString() => Character.IsNotNull() ? Character.name : Boss.IsNotNull() ? Boss.name : Prop.name;
    }

    public static class TargetExtensions
    {
        /// <summary>
        /// The unit the target is, if it is a unit.
        /// </summary>
        public static bool TryGetCharacterTarget(this Target target, out CharacterInstance character)
        {
            character = null;
            return target.TryGetCharacterTarget(ref character);
        }
    }

    /// <summary>
    /// One hit of an attack: its targets and the damage each takes.
    /// </summary>
    public class HitContext
    {
        public List<Target> Targets { get; } = new();
        public Dictionary<Target, int> Damages { get; } = new();
    }

    /// <summary>
    /// The nodes an attack covers.
    /// </summary>
    public class AoeContext
    {
        public List<Node> Nodes { get; } = new();

        public bool Contains(Node node) => Nodes.Contains(node);
    }

    /// <summary>
    /// The targets of an attack, read from its hits, so a target taken out of every hit is gone.
    /// </summary>
    public class TargetsContext
    {
        /// <summary>
        /// Which targets a list holds: units and bosses by default, or props.
        /// </summary>
        public enum ETargetFilter
        {
            Default = 0,
            Prop,
        }

        private readonly List<HitContext> _hits;

        public TargetsContext(List<HitContext> hits) => _hits = hits;

        public bool TryGetTarget(BossInstance boss, out Target target)
        {
            foreach (var hit in _hits)
            {
                target = hit.Targets.Find(t => t.Boss == boss && boss != null);
                if (target != null)
                {
                    return true;
                }
            }
            target = null;
            return false;
        }

        public int GetTargetsCount()
        {
            using var targets = GetPoolableTargetList();
            return targets.Count;
        }

        /// <summary>
        /// Every unit and boss target of every hit once; dispose the list when done.
        /// </summary>
        public TargetList GetPoolableTargetList() => GetPoolableTargetList(ETargetFilter.Default);

        /// <summary>
        /// Every target of every hit that passes the filter, once; dispose the list when done.
        /// </summary>
        public TargetList GetPoolableTargetList(ETargetFilter filter)
        {
            var list = new TargetList(PoolableList<Target>.Pool(out var targets), targets);
            foreach (var hit in _hits)
            {
                foreach (var target in hit.Targets)
                {
                    if (!targets.Contains(target) && (target.TargetType == ETargetType.Prop) == (filter == ETargetFilter.Prop))
                    {
                        targets.Add(target);
                    }
                }
            }
            return list;
        }
    }

    /// <summary>
    /// A pooled list of targets.
    /// </summary>
    public sealed class TargetList : IEnumerable<Target>, IDisposable
    {
        private readonly PoolableList<Target> _poolable;
        private readonly List<Target> _targets;

        public TargetList(PoolableList<Target> poolable, List<Target> targets)
        {
            _poolable = poolable;
            _targets = targets;
        }

        public int Count => _targets.Count;

        public IEnumerator<Target> GetEnumerator() => _targets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static explicit operator List<Target>(TargetList list) => list._targets;

        public void Dispose() => _poolable.Dispose();
    }
}
