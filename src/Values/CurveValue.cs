using UnityEngine;

namespace Values
{
    /// <summary>
    /// A curve kept in an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "CurveValue", menuName = "Values/CurveValue")]
    public class CurveValue : ScriptableObject
    {
        [SerializeField] private AnimationCurve _value = new();

        public AnimationCurve GetValue => _value;
    }
}
