/*
 * A minimal boss context: the tactic map graph, plus building a weapon's delayed hit at a pivot
 * node.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;

namespace Rentetor.MetalSlug.Bosses
{
    public interface IBossContext
    {
        TacticMapGraph Graph { get; }
        DelayedHit GetDelayedHit(WeaponSheet weapon, Node pivot);
    }
}
