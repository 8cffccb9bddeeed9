namespace Rentetor.Tools
{
    public static class IntExtensions
    {
        /// <summary>
        /// The remainder of value by divisor, from 0 to divisor - 1 even for a negative value.
        /// </summary>
        public static int PositiveModulo(this int value, int divisor) => (value % divisor + divisor) % divisor;
    }
}
