using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    /// <summary>
    /// Brings the target unit back to life on its node with a share of its maximum health.
    /// </summary>
    [CreateAssetMenu(fileName = "ReviveEffect", menuName = "MetalSlug/SpecialActions/ReviveEffect")]
    public class ReviveEffect : ScriptableObject
    {
        [SerializeField] private float _hpRatio = 0.5f;

        public IEnumerator Prepare(SAContext context)
        {
            yield break;
        }

        public IEnumerator Run(SAContext context)
        {
            var unit = context.characterTarget;
            if (unit != null && !unit.Alive)
            {
                unit.Revive(Mathf.Max(1, Mathf.CeilToInt(unit.MaxHP * _hpRatio)));
                unit.SetNode(context.targetNode);
            }
            yield break;
        }

        public IEnumerator CleanPrepare(SAContext context)
        {
            yield break;
        }
    }
}
