/*
 * Keeps one view per range of the shared list in step with it: while enabled it listens to the
 * list's update callback and rebuilds on each call, making views from the prefab under this object
 * as needed.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Shows every range of the list, one view made from the prefab per range.
    /// </summary>
    public class NodeRangeListView : MonoBehaviour
    {
        [SerializeField] private NodeRangeList _ranges;
        [SerializeField] private NodeRangeUIView _prefab;

        private readonly List<NodeRangeUIView> _views = new();

        private void OnEnable()
        {
            _ranges.RegisterUpdateCallback(Refresh, true);
            // Refreshing at once covers ranges added while this was disabled, since no callback
            // was heard then.
            Refresh();
        }

        private void OnDisable() => _ranges.RegisterUpdateCallback(Refresh, false);

        private void Refresh()
        {
            var ranges = _ranges.GetValue;
            // Views are only ever added, never destroyed: with 5 views and 3 ranges all 5 stay and
            // the last 2 are hidden.
            while (_views.Count < ranges.Count)
            {
                _views.Add(Instantiate(_prefab, transform));
            }
            for (int i = 0; i < _views.Count; i++)
            {
                _views[i].gameObject.SetActive(i < ranges.Count);
                _views[i].Set(ranges.SafeGet(i));
            }
        }
    }
}
