/*
 * Int reference usable wherever an int is expected; a null reference converts to 0 via
 * SafeGetOrDefault.
 */
using System;

namespace Values
{
    [Serializable]
    public class IntValueRef : ValueRef<int>
    {
        public IntValueRef()
        {
        }

        public IntValueRef(int value) : base(value)
        {
        }

        public static implicit operator int(IntValueRef reference) => reference.SafeGetOrDefault();
    }
}
