using System;

namespace Values
{
    /// <summary>
    /// A range of whole numbers, both bounds included.
    /// </summary>
    [Serializable]
    public struct IntRange
    {
        public int min;
        public int max;

        public int Random() => UnityEngine.Random.Range(min, max + 1);
    }

    [Serializable]
    public class IntRangeValueRef : ValueRef<IntRange>
    {
        public IntRangeValueRef()
        {
        }

        public IntRangeValueRef(IntRange value) : base(value)
        {
        }
    }
}
