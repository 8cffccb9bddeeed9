using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.UI
{
    /// <summary>
    /// A part of the boss's interface: set up with the boss on the map when enabled, and again
    /// whenever the boss's state changes.
    /// </summary>
    public abstract class BossInstanceUiElement : MonoBehaviour
    {
        [SerializeField] private TacticMapFlowManager _flow;

        public BossInstance Current { get; private set; }

        private void OnEnable()
        {
            if (_flow.TacticMap != null && _flow.TacticMap.TryGetBoss(out var boss))
            {
                Current = boss;
                Current.RegisterUpdateCallback(Refresh, true);
                Refresh();
            }
        }

        private void OnDisable()
        {
            if (Current.IsNotNull())
            {
                Current.RegisterUpdateCallback(Refresh, false);
            }
            Current = null;
        }

        private void Refresh() => SetUp(Current);

        protected abstract void SetUp(BossInstance boss);
    }
}
