namespace Rentetor.Tools
{
    /// <summary>
    /// The transform helpers of the tools, which the boss instances import; SetPosition is
    /// Rentetor.TransformExtensions'.
    /// </summary>
    public static class TransformExtensions
    {
    }
}
