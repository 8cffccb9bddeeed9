namespace Rentetor.Tools.ValueTarget
{
    public static class ValueTargetExtensions
    {
        /// <summary>
        /// Sets the value, unless there is no target.
        /// </summary>
        public static void SafeSetValue<T>(this BaseValueTarget<T> target, T value)
        {
            if (target.IsNotNull())
            {
                target.SetValue(value);
            }
        }
    }
}
