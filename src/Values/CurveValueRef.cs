/*
 * Reads a serialized curve reference as an AnimationCurve; a null reference converts to null.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class CurveValueRef : ValueRef<AnimationCurve>
    {
        public static implicit operator AnimationCurve(CurveValueRef reference) => reference.SafeGetOrDefault();
    }
}
