/*
 * Attack post-processor that, when the graph holds any listed Jupiter King boss, hands back the
 * controller's TryCancelNuke routine to run after the attack.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [CreateAssetMenu(menuName = "MetalSlug/Bosses/Jupiter King/JupiterKingCancelNukeAttackPostProcessor",
        fileName = "JupiterKingCancelNukeAttackPostProcessor")]
    internal class JupiterKingCancelNukeAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private List<BossSheet> _jupiterKings;
        [SerializeField] private JupiterKingController _controller;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // Without a listed boss it returns false with a null routine, so nothing runs.
            if (!attack.Graph.HasAnyBoss(_jupiterKings))
            {
                postProcess = null;
                return false;
            }

            postProcess = _controller.TryCancelNuke();
            return true;
        }
    }
}
