using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Drives the enemy units and hands the bosses the camera moves they ask for.
    /// </summary>
    public class AiController : MonoBehaviour
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private DelayedHitsListValue _delayedHits;

        public IEnumerator FocusBoss(CharacterInstance unit) => _flow.FocusUnit(unit);

        public IEnumerator FocusBoss(BossInstance boss) => _flow.Camera.FocusNode(boss.CurrentNode);

        /// <summary>
        /// Puts the hit among the map's announced hits, with the camera on its pivot.
        /// </summary>
        public IEnumerator AnnounceDelayedHit(TacticMapGraph graph, DelayedHit hit)
        {
            yield return _flow.Camera.FocusNode(hit.pivot);
            yield return _delayedHits.AnnounceDelayedHit(hit);
            graph.RedrawView();
        }

        /// <summary>
        /// Announces the hits on the map: they go in the delayed hits the bosses read back.
        /// </summary>
        public IEnumerator AnnounceDelayedHits(TacticMapGraph graph, List<DelayedHit> hits) => _delayedHits.AnnounceDelayedHits(hits);

        public AiExecutionContext GetExecutionContext(CharacterInstance unit) => new(unit);
    }
}
