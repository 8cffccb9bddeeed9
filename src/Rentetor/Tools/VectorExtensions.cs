using UnityEngine;

namespace Rentetor.Tools
{
    public static class VectorExtensions
    {
        public static Vector3 AddY(this Vector3 vector, float y) => new(vector.x, vector.y + y, vector.z);

        public static Vector3Int SetZ(this Vector3Int vector, int z) => new(vector.x, vector.y, z);
    }
}
