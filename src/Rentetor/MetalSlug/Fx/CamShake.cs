using System.Collections;

namespace Rentetor.MetalSlug.Fx
{
    /// <summary>
    /// Shakes the map's camera. A plain placeholder for the rendering camera: it ends at once.
    /// </summary>
    public static class CamShake
    {
        public static IEnumerator Shake(float intensity, float duration, bool x = true, bool y = true)
        {
            yield break;
        }
    }
}
