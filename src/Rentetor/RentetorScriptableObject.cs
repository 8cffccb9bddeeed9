using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Base of the studio's ScriptableObject assets.
    /// </summary>
    public abstract class RentetorScriptableObject : ScriptableObject
    {
    }
}
