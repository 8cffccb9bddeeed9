namespace Rentetor.Tools
{
    /// <summary>
    /// Extensions on game objects.
    /// </summary>
    public static class GameObjectExtension
    {
        public static bool IsNotNull(UnityEngine.Object value) => value != null;
    }
}
