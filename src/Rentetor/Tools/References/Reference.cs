using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// An asset through which code reaches an object of the scene that registers itself in it.
    /// </summary>
    public abstract class Reference<T> : ScriptableObject where T : Object
    {
        internal T Value { get; set; }
    }
}
