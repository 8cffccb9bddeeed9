namespace Rentetor.Tools
{
    /// <summary>
    /// Extensions on game objects.
    /// </summary>
    public static class GameObjectExtension
    {
    }
}
