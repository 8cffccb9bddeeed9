/*
 * Attack post-processor that, while sound detection is active, makes the first valid prop hit by
 * an attack the boss's new point of interest. Props that carry an obstacle but no destructible
 * part are skipped.
 */
using System.Collections;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [CreateAssetMenu(fileName = "AeshiNeroSoundDetectionAttackPostProcessor",
        menuName = "MetalSlug/Bosses/AeshiNero/AeshiNeroSoundDetectionAttackPostProcessor")]
    internal class AeshiNeroSoundDetectionAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private AeshiNeroSoundDetection _soundDetection;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            if (!_soundDetection.IsActive(attack.Graph))
            {
                return false;
            }

            // The pooled target list is returned when the block ends, including on the early
            // return inside the loop.
            using (var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Prop))
            {
                foreach (var target in targets)
                {
                    if (target.TargetType != ETargetType.Prop)
                    {
                        continue;
                    }

                    if (!_soundDetection.IsValidTarget(attack.Graph, target.GetNode()))
                    {
                        continue;
                    }

                    // Only the first valid prop is used, and the push happens when the caller runs
                    // the returned routine, not here.
                    postProcess = _soundDetection.SetCurrentPointOfInterest(attack.Graph, target.GetNode());

                    return true;
                }
            }

            return false;
        }
    }
}
