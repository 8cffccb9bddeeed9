/*
 * Attack post-processor that lets O'Neil react when an attack kills one of his supporters. It does
 * nothing unless an enemy with O'Neil's sheet is on the current map. If it is, and the units
 * killed by the attack, as gathered recursively by the attack context, include any enemy of a
 * supporter sheet, it returns the controller's OnSupporterKilled routine.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [CreateAssetMenu(fileName = "ONeilSupporterDeathVengenceAttackPostProcessor",
        menuName = "MetalSlug/Bosses/Abul and Allen/ONeilSupporterDeathVengenceAttackPostProcessor")]
    internal class ONeilSupporterDeathVengenceAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AllenONeilController _oneil;
        [SerializeField] private EnemySheet _oneilSheet;
        [SerializeField] private List<EnemySheet> _supporters;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!_flow.TacticMap.TryGetEnemyBySheet(_oneilSheet, out _))
            {
                postProcess = null;

                return false;
            }

            // Both pooled lists are returned when the block ends, on either return path.
            using (attack.PoolEnemiesOrBossKilledRecursive(out var targets))
            using (targets.PoolUnits(out var units))
            {
                // One killed supporter is enough, and several killed in one attack still produce a
                // single routine.
                if (units.CountEnemiesMatchingSheet(_supporters) > 0)
                {
                    postProcess = _oneil.OnSupporterKilled(attack);

                    return true;
                }

                postProcess = null;

                return false;
            }
        }
    }
}
