using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// One attack: who attacks with which weapon, from and towards which node, the nodes it covers
    /// and the hits it deals. The weapon is taken when the attack is made, so changing the user's
    /// weapon afterwards does not change the attack.
    /// </summary>
    public class AttackContext : IDisposable
    {
        public AttackContext()
        {
            TargetsContext = new TargetsContext(Hits);
            RangeContext = new RangeContext(this);
        }

        public TacticMapGraph Graph { get; private set; }
        public CharacterInstance User { get; private set; }
        public WeaponSheet Weapon { get; private set; }
        public Node From { get; private set; }
        public Node Origin => From;
        public Node Pivot { get; private set; }
        public EDirection Direction { get; private set; }
        public TacticMapRoom GetPivotRoom() => Graph.GetRoom(Pivot);

        public AoeContext AoeContext { get; } = new();
        public TargetsContext TargetsContext { get; }
        public RangeContext RangeContext { get; }
        public List<HitContext> Hits { get; } = new();
        public bool IgnoreCameraFocus { get; set; }

        internal void Set(TacticMapGraph graph, CharacterInstance user, WeaponSheet weapon, Node from, Node pivot,
            EDirection direction, int cost)
        {
            Graph = graph;
            User = user;
            Weapon = weapon;
            From = from;
            Pivot = pivot;
            Direction = direction;
        }

        public void SetCost(int cost)
        {
        }

        /// <summary>
        /// The bosses mark the attacks they perform as non-dummies; nothing here reads it, so
        /// nothing is kept.
        /// </summary>
        public void SetIsDummy(bool isDummy, bool recompute = false)
        {
        }

        /// <summary>
        /// Takes the boss out of every hit of the attack.
        /// </summary>
        public void RemoveTarget(BossInstance boss)
        {
            foreach (var hit in Hits)
            {
                foreach (var target in hit.Targets.FindAll(t => t.Boss == boss && boss != null))
                {
                    hit.Targets.Remove(target);
                    hit.Damages.Remove(target);
                }
            }
        }

        public void Dispose()
        {
            Set(null, null, null, null, null, EDirection.None, 0);
            IgnoreCameraFocus = false;
            AoeContext.Nodes.Clear();
            Hits.Clear();
            StaticPooler<AttackContext>.Release(this);
        }
    }
}
