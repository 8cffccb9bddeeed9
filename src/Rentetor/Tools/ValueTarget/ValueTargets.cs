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

    public static class ValueTargetExtensions
    {
        /// <summary>
        /// Sets the value, unless there is no target.
        /// </summary>
        public static void SafeSetValue<T>(this BaseValueTarget<T> target, T value)
        {
            if (target.IsNotNull())
            {
                target.SetValue(value);
            }
        }
    }

    /// <summary>
    /// Shows a flag, such as a part shown or hidden.
    /// </summary>
    public class BoolTarget : BaseValueTarget<bool>
    {
    }

    /// <summary>
    /// Shows a picture.
    /// </summary>
    public class SpriteTarget : BaseValueTarget<Sprite>
    {
    }
}
