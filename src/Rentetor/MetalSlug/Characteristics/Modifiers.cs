using System;
using System.Collections.Generic;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>
    /// Changes a unit carries on top of its sheet: each value is added to its characteristic.
    /// </summary>
    [Serializable]
    public class Modifiers
    {
        public List<SCharacteristicValue> values = new();

        public override string ToString() => string.Join(" ", values.ConvertAll(v => $"{v.characteristic?.name}{v.value:+0;-0}"));
    }

    /// <summary>
    /// How long modifiers last: for good, or until what gave them from outside takes them back.
    /// </summary>
    public enum EChargeType
    {
        PERMANENT,
        EXTERNAL,
    }
}
