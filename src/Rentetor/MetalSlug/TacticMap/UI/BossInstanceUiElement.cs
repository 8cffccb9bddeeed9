using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// A part of the boss HUD that shows the boss on the map: it is set up with the boss, and again
    /// each time the boss's state changes or hits are announced or cleared.
    /// </summary>
    public abstract class BossInstanceUiElement : MonoBehaviour
    {
        [SerializeField] private DelayedHitsListValue _delayedHits;

        public BossInstance Current { get; private set; }

        /// <summary>
        /// Shows the boss (none when null) and follows its changes, no longer those of the previous one.
        /// </summary>
        public void SetBoss(BossInstance boss)
        {
            if (Current.IsNotNull())
            {
                Current.RegisterUpdateCallback(OnBossUpdate, false);
                _delayedHits.RegisterUpdateCallback(OnBossUpdate, false);
            }
            Current = boss;
            if (boss.IsNotNull())
            {
                boss.RegisterUpdateCallback(OnBossUpdate, true);
                _delayedHits.RegisterUpdateCallback(OnBossUpdate, true);
            }
            SetUp(boss);
        }

        private void OnBossUpdate() => SetUp(Current);

        protected abstract void SetUp(BossInstance instance);
    }
}
