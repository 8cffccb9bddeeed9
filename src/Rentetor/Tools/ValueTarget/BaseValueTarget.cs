using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// A part of the HUD that shows the value it is given.
    /// </summary>
    public abstract class BaseValueTarget<T> : MonoBehaviour
    {
        public T Value { get; private set; }

        public void SetValue(T value) => Value = value;
    }
}
