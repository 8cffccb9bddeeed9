/*
 * Defines what each Maya Totem strategy gives the controller: a turn routine when the strategy is
 * ready, and saving and restoring of its own data and of the in-progress state while it is the
 * current strategy.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    internal abstract class MayaTotemStrategy : RentetorScriptableObject
    {
        /// <summary>
        /// Returning false keeps the controller's index in place, so the same strategy is asked
        /// again at the next turn end.
        /// </summary>
        internal abstract bool TryGetRoutine(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, out IEnumerator routine);
        internal abstract IEnumerator Restore(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData);
        internal abstract IEnumerator RestoreCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData);
        internal abstract BossData SaveCurrentState(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData);
        internal abstract BossData Save(TacticMapGraph tacticMap, MayaTotemController controller, MayaTotemInstance boss, BossData bossData);
    }
}
