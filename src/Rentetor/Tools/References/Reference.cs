using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// An asset that holds a reference to an object set at run time, so that the assets that
    /// share it all see the same object.
    /// </summary>
    public abstract class Reference<T> : ScriptableObject where T : class
    {
        [SerializeField] private T _object;

        public T Object => _object;

        public void SafeSetObject(T value) => _object = value;
    }
}
