using System.Collections.Generic;

namespace Rentetor.MetalSlug.Pathfinding
{
    public static class TilemapGraphComputer
    {
        /// <summary>
        /// The four grid directions a unit can step or face: up, right, down, left.
        /// </summary>
        public static IEnumerable<EDirection> AllDirections
        {
            get
            {
                yield return EDirection.UP;
                yield return EDirection.RIGHT;
                yield return EDirection.DOWN;
                yield return EDirection.LEFT;
            }
        }
    }
}
