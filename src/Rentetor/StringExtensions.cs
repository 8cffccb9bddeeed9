/*
 * Checks whether a string is null, empty or only whitespace, as an extension call.
 */
namespace Rentetor
{
    public static class StringExtensions
    {
        /// <summary>
        /// A null receiver gives true rather than throwing, so "  " and null both count as blank.
        /// </summary>
        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);
    }
}
