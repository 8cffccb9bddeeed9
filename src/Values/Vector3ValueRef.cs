/*
 * Vector3 reference that converts implicitly to Vector3; a null reference gives the default
 * vector, (0, 0, 0).
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class Vector3ValueRef : ValueRef<Vector3>
    {
        public Vector3ValueRef()
        {
        }

        public Vector3ValueRef(Vector3 value) : base(value)
        {
        }

        public static implicit operator Vector3(Vector3ValueRef reference) => reference.SafeGetOrDefault();
    }
}
