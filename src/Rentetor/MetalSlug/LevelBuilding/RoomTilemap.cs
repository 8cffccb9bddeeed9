using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// One tilemap of a room (floor, borders, breakable parts), a child object of the room known by
    /// its name; it shows while its object is active.
    /// </summary>
    public class RoomTilemap : MonoBehaviour
    {
    }
}
