using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A pooled group of nodes shown together on the map (a warned zone); its views are told when
    /// it changes.
    /// </summary>
    public class NodeRange : List<Node>, IDisposable
    {
        private Action<NodeRange> _onUpdate;

        public static NodeRange Get() => StaticPooler<NodeRange>.Get();

        public void RegisterUpdateCallback(Action<NodeRange> callback, bool register)
        {
            if (register)
            {
                _onUpdate += callback;
            }
            else
            {
                _onUpdate -= callback;
            }
        }

        public void CallUpdateCallback() => _onUpdate?.Invoke(this);

        public void Dispose()
        {
            Clear();
            _onUpdate = null;
            StaticPooler<NodeRange>.Release(this);
        }
    }

    /// <summary>
    /// An asset holding node ranges at run time, shared by the code that fills it and the views
    /// that show it.
    /// </summary>
    [CreateAssetMenu(fileName = "NodeRangeList", menuName = "MetalSlug/Values/NodeRangeList")]
    public class NodeRangeList : ScriptableObject
    {
        private readonly List<NodeRange> _value = new();
        private Action _onUpdate;

        public List<NodeRange> GetValue => _value;

        public void RegisterUpdateCallback(Action callback, bool register) => EntityExtensions.RegisterCallback(ref _onUpdate, callback, register);

        /// <summary>
        /// Tells the views that the list changed.
        /// </summary>
        public void ForceUpdate() => _onUpdate?.Invoke();
    }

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
            Refresh();
        }

        private void OnDisable() => _ranges.RegisterUpdateCallback(Refresh, false);

        private void Refresh()
        {
            var ranges = _ranges.GetValue;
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
