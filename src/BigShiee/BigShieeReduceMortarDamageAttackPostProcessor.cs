/*
 * Attack post-processor that, when Big Shiee is present on the attack's graph, hands back the
 * controller's uber cannon cancel check as the coroutine to run; otherwise it reports that there
 * is nothing to run.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    [CreateAssetMenu(fileName = "BigShieeReduceMortarDamageAttackPostProcessor", menuName = "ValleLia/Bosses/Big Shiee/BigShieeReduceMortarDamageAttackPostProcessor")]
    internal class BigShieeReduceMortarDamageAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private BossSheet _bigShiee;
        [SerializeField] private BigShieeController _controller;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!attack.Graph.TryGetBoss(_bigShiee, out _))
            {
                postProcess = null;
                return false;
            }
            
            // The cancel check decides from the damage taken whether anything is actually
            // cancelled.
            postProcess = _controller.Attack.TryCancelUberCannon();
            return true;
        }
    }
}
