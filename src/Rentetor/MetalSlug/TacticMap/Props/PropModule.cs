using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A part of a prop standing on a node; the map finds props by their modules.
    /// </summary>
    public abstract class PropModule : MonoBehaviour
    {
        /// <summary>
        /// The node the prop stands on, once the map has placed it.
        /// </summary>
        public Rentetor.MetalSlug.Pathfinding.Node Node { get; internal set; }
    }

    /// <summary>
    /// A hole in the floor: nothing stands on it and attacks leave it out.
    /// </summary>
    public class Hole : PropModule
    {
    }

    /// <summary>
    /// A prop that attacks can break; bosses avoid wasting hits on it.
    /// </summary>
    public class Destructible : PropModule
    {
    }

    /// <summary>
    /// Settings of the prop modules; the bosses hand it on and never read it.
    /// </summary>
    public class PropModuleConfigTable : ScriptableObject
    {
    }
}
