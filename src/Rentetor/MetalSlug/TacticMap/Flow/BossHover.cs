using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Shows the units that stand behind a boss through it while the boss is hovered. A plain
    /// stand-in for that rendering: there is nothing to see through in the console.
    /// </summary>
    public class BossHover : MonoBehaviour
    {
        public static BossHover Instance { get; private set; }

        private void OnEnable() => Instance = this;

        private void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Checks again which units the boss hides.
        /// </summary>
        public void CheckAllUnits()
        {
        }
    }
}
