namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Shows a number.
    /// </summary>
    public class IntTarget : BaseValueTarget<int>
    {
    }

    public static class IntTargetExtensions
    {
        /// <summary>
        /// Sets the number when it differs, unless there is no target.
        /// </summary>
        public static void SafeSetValueIfChange(this IntTarget target, int value)
        {
            if (target.IsNotNull() && target.Value != value)
            {
                target.SetValue(value);
            }
        }
    }
}
