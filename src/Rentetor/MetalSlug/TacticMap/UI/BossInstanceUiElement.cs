using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// A UI element showing something of the current boss; SetUp is called with the boss when it
    /// is shown and again when the boss's state changes.
    /// </summary>
    public abstract class BossInstanceUiElement : MonoBehaviour
    {
        public BossInstance Current { get; private set; }

        public void Show(BossInstance boss)
        {
            Current = boss;
            SetUp(boss);
        }

        protected abstract void SetUp(BossInstance boss);
    }
}
