namespace Rentetor.Tools.ModuleSystem
{
    /// <summary>
    /// Helpers for modules.
    /// </summary>
    public static class ModuleExtensions
    {
    }
}
