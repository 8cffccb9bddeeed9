using System;

namespace Attributes.Drawers
{
    /// <summary>
    /// Marks a field that the inspector draws as an asset nested in its owner; it changes nothing
    /// at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SubassetDrawerAttribute : Attribute
    {
    }
}
