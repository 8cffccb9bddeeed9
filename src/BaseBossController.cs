/*
 * An abstract base for boss behaviour assets. It holds an AI controller that is set from outside
 * and declares coroutine hooks for setup, turns, saving and restoring. Run plays one boss turn as
 * TurnStart and then TurnEnd, yielding each in that order.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;

namespace Rentetor.MetalSlug.Bosses
{
    public abstract class BaseBossController : RentetorScriptableObject
    {
        protected AiController _aiController;
        internal AiController AIController => _aiController;
        /// <summary>
        /// Subclass turn code reads _aiController directly, so the controller must be set before
        /// those hooks run.
        /// </summary>
        internal void SetAiController(AiController controller)
        {
            _aiController = controller;
        }
        internal abstract IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss);
        internal IEnumerator Run(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return TurnStart(tacticMap, boss);
            yield return TurnEnd(tacticMap, boss);
        }
        internal abstract IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data);


        internal abstract IEnumerator Prepare();
        internal abstract IEnumerator Turn0();
        internal abstract IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss);
        internal abstract IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss);
        /// <summary>
        /// An existing BossData can be passed in for the implementation to fill or return; when
        /// omitted, it is the type's default value.
        /// </summary>
        internal abstract BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default);
    }
}
