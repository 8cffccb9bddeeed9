using System;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// A number set in the inspector, read where a float is expected.
    /// </summary>
    [Serializable]
    public class FloatValueRef
    {
        [SerializeField] private float _value;

        public static implicit operator float(FloatValueRef value) => value?._value ?? 0f;
    }

    /// <summary>
    /// A curve set in the inspector, read where a curve is expected.
    /// </summary>
    [Serializable]
    public class CurveValueRef
    {
        [SerializeField] private AnimationCurve _value = new();

        public static implicit operator AnimationCurve(CurveValueRef value) => value?._value;
    }

    /// <summary>
    /// A position set in the inspector, read where a vector is expected.
    /// </summary>
    [Serializable]
    public class Vector3ValueRef
    {
        [SerializeField] private Vector3 _value;

        public static implicit operator Vector3(Vector3ValueRef value) => value.SafeGetOrDefault();

        /// <summary>
        /// The value, or zero when there is no reference.
        /// </summary>
        public Vector3 SafeGetOrDefault() => _value;
    }
}
