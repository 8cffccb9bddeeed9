/*
 * Helpers that return a copy of a vector or colour with one part changed or added; e.g. (1, 2,
 * 3).AddY(0.5f) gives (1, 2.5, 3).
 */
using UnityEngine;

namespace Rentetor
{
    public static class VectorExtensions
    {
        public static Vector3Int Convert3D(this Vector2Int vector) => new(vector.x, vector.y, 0);

        public static Vector3 AddY(this Vector3 vector, float y) => new(vector.x, vector.y + y, vector.z);

        public static Color SetAlpha(this Color color, float alpha) => new(color.r, color.g, color.b, alpha);

        public static Vector3Int SetZ(this Vector3Int vector, int z) => new(vector.x, vector.y, z);
    }
}
