namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// Directions on the grid: UP is +y and RIGHT is +x. The other names are the same directions
    /// under the names the game's code uses.
    /// </summary>
    public enum EDirection
    {
        UP,
        RIGHT,
        DOWN,
        LEFT,
        UP_RIGHT,
        DOWN_RIGHT,
        DOWN_LEFT,
        UP_LEFT,
        MAX,
        None,
        OMNI,
        All,

        Up = UP,
        Top = UP,
        North = UP,
        NORTH = UP,
        Right = RIGHT,
        East = RIGHT,
        LeftToRight = RIGHT,
        Bottom = DOWN,
        South = DOWN,
        SOUTH = DOWN,
        Front = DOWN,
        Left = LEFT,
        West = LEFT,
        WEST = LEFT,
        NE = UP_RIGHT,
        NONE = None,
        Undefined = None,
    }

    public static class EDirectionExtensions
    {
        private static readonly UnityEngine.Vector2Int[] _offsets =
        {
            new(0, 1), new(1, 0), new(0, -1), new(-1, 0),
            new(1, 1), new(1, -1), new(-1, -1), new(-1, 1),
        };

        /// <summary>
        /// The grid step of the direction; zero for the values that are no direction.
        /// </summary>
        public static UnityEngine.Vector2Int ToOffset(this EDirection direction)
            => direction < EDirection.MAX ? _offsets[(int)direction] : UnityEngine.Vector2Int.zero;

        /// <summary>
        /// A quarter turn the other way from the clock, map north up: UP, LEFT, DOWN, RIGHT.
        /// </summary>
        public static EDirection RotateCounterClockwise(this EDirection direction) => direction switch
        {
            EDirection.UP => EDirection.LEFT,
            EDirection.LEFT => EDirection.DOWN,
            EDirection.DOWN => EDirection.RIGHT,
            EDirection.RIGHT => EDirection.UP,
            _ => direction,
        };

        /// <summary>
        /// A quarter turn with the clock, map north up: UP, RIGHT, DOWN, LEFT.
        /// </summary>
        public static EDirection RotateClockwise(this EDirection direction) => direction switch
        {
            EDirection.UP => EDirection.RIGHT,
            EDirection.RIGHT => EDirection.DOWN,
            EDirection.DOWN => EDirection.LEFT,
            EDirection.LEFT => EDirection.UP,
            _ => direction,
        };

        public static EDirection Reverse(this EDirection direction) => direction switch
        {
            EDirection.UP => EDirection.DOWN,
            EDirection.RIGHT => EDirection.LEFT,
            EDirection.DOWN => EDirection.UP,
            EDirection.LEFT => EDirection.RIGHT,
            EDirection.UP_RIGHT => EDirection.DOWN_LEFT,
            EDirection.DOWN_RIGHT => EDirection.UP_LEFT,
            EDirection.DOWN_LEFT => EDirection.UP_RIGHT,
            EDirection.UP_LEFT => EDirection.DOWN_RIGHT,
            _ => direction,
        };
    }
}
