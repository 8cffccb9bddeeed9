namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Shows a flag, such as a part shown or hidden.
    /// </summary>
    public class BoolTarget : BaseValueTarget<bool>
    {
    }
}
