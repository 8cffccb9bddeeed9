/*
 * Adds Paqar's turn count and its totems to the generic boss context, and plays an animation after
 * the camera has focused on the boss.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Rendering;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.Bosses.Paqar
{
    internal class PaqarContext : BossContext<PaqarInstance, PaqarController, PaqarData>
    {
        /// <summary>
        /// The saved turnOffset is added to the flow's count, so turns forced from the debug window
        /// are counted too.
        /// </summary>
        internal int Turn => flow.Turns + saveableData.turnOffset;
        internal PaqarTotems Totems { get; set; }

        internal IEnumerator Focus() => controller.Focus();

        internal IEnumerator FocusAndPlayAnim(string anim, string loop = null)
        {
            yield return Focus();
            yield return PlayAnim(anim, loop);
        }
    }
}
