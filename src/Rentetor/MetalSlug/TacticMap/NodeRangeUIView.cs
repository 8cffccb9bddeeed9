using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The view of one node range; set up again whenever the range changes.
    /// </summary>
    public abstract class NodeRangeUIView : MonoBehaviour
    {
        public NodeRange Current { get; private set; }

        public void Set(NodeRange range)
        {
            Current?.RegisterUpdateCallback(SetUp, false);
            Current = range;
            Current?.RegisterUpdateCallback(SetUp, true);
            if (range != null)
            {
                SetUp(range);
            }
        }

        protected abstract void SetUp(NodeRange instance);
    }
}
