using System.Collections.Generic;

namespace Rentetor.MetalSlug.Pathfinding
{
    public static class TilemapGraphComputer
    {
        /// <summary>
        /// The four grid directions an attack can be turned to.
        /// </summary>
        public static IEnumerable<EDirection> AllDirections { get; } = new[]
        {
            EDirection.UP, EDirection.RIGHT, EDirection.DOWN, EDirection.LEFT,
        };
    }
}
