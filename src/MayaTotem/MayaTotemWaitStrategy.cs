/*
 * Placeholder Maya Totem strategy: its routine logs the configured message and finishes in the
 * same step. Saving returns BossData unchanged, and restoring does nothing. RestoreCurrentState
 * returns null rather than an empty routine, so callers get no enumerator from it.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    internal class MayaTotemWaitStrategy : MayaTotemStrategy
    {
        [SerializeField][TextArea(0, 10)] private string _debugMessage = "Wait";

        /// <summary>
        /// Always succeeds; the log happens only once the caller iterates the routine.
        /// </summary>
        internal override bool TryGetRoutine(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, out IEnumerator routine)
        {
            routine = Run(tacticMap, boss);
            return true;
        }
        
        internal override IEnumerator Restore(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            yield break;
        }
        internal override BossData Save(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            return bossData;
        }
        
        internal override IEnumerator RestoreCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData)
        {
            return null;
        }
        internal override BossData SaveCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss,  BossData bossData)
        {
            return bossData;
        }

        private IEnumerator Run(TacticMapGraph tacticMap, MayaTotemInstance boss)
        {
            Debug.Log(_debugMessage, this);
            using (PoolableList.Pool(out List<Node> nodes))
            {
                boss.FillNodes(tacticMap, nodes);
            }
            yield break;
        }
    }
}
