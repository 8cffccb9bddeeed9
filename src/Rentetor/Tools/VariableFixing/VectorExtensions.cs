namespace Rentetor.Tools.VariableFixing
{
    /// <summary>
    /// Conversions between vector types.
    /// </summary>
    public static class VectorExtensions
    {
    }
}
