using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>
    /// An effect played by a unit on a node, sorted with the map. A named placeholder: it plays as
    /// done at once.
    /// </summary>
    [CreateAssetMenu(fileName = "FxSortHandle", menuName = "MetalSlug/Fx/FxSortHandle")]
    public class FxSortHandle : ScriptableObject
    {
        public IEnumerator Play(TacticMapGraph graph, CharacterInstance user, Node node, bool wait = true)
        {
            yield break;
        }
    }
}
