using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>
    /// A named number that sheets give a value to: health, damage, movement...
    /// </summary>
    [CreateAssetMenu(fileName = "Characteristic", menuName = "MetalSlug/Characteristic")]
    public class Characteristic : ScriptableObject
    {
    }

    [Serializable]
    public class SCharacteristicValue
    {
        public Characteristic characteristic;
        public int value;
    }

    public static class CharacteristicValues
    {
        /// <summary>
        /// The value that the list gives the characteristic; 0 when it has none.
        /// </summary>
        public static int GetValue(this List<SCharacteristicValue> values, Characteristic characteristic)
        {
            var entry = values.Find(v => v.characteristic == characteristic);
            return entry?.value ?? 0;
        }
    }
}
