/*
 * Float reference that converts implicitly to float; through SafeGetOrDefault a null reference
 * reads as 0.
 */
using System;

namespace Values
{
    [Serializable]
    public class FloatValueRef : ValueRef<float>
    {
        public FloatValueRef()
        {
        }

        public FloatValueRef(float value) : base(value)
        {
        }

        public static implicit operator float(FloatValueRef reference) => reference.SafeGetOrDefault();
    }
}
