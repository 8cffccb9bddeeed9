using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Narration
{
    /// <summary>
    /// A line the companion says when something happens in a fight.
    /// </summary>
    public abstract class MargaretReaction : ScriptableObject
    {
        [SerializeField] private string _line;

        public bool TryGetLine(out string line)
        {
            line = _line;
            return !string.IsNullOrEmpty(line);
        }
    }
}
