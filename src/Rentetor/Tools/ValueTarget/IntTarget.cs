using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// A number shown by the interface.
    /// </summary>
    public class IntTarget : MonoBehaviour
    {
        public int Value { get; private set; }

        public void SafeSetValueIfChange(int value)
        {
            if (this.IsNotNull() && Value != value)
            {
                Value = value;
            }
        }
    }
}
