namespace Rentetor.Tools.Asset
{
    /// <summary>
    /// Helpers on assets.
    /// </summary>
    public static class AssetExtensions
    {
    }
}
