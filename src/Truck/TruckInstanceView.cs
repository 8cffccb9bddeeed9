/*
 * Truck boss view whose flip override defers entirely to the base BossInstanceView rule.
 */
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.Bosses.Truck
{
    internal class TruckInstanceView : BossInstanceView
    {
        protected override bool GetFlipLocal(EDirection direction)
        {
            return base.GetFlipLocal(direction);
        }
    }
}
