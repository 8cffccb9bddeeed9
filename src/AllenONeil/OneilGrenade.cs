/*
 * Runs a boss's delayed grenade attack in three ordered steps. First, hits already queued for the
 * grenade weapon are performed. Next, one living player unit without the marker status is picked
 * at random and marked. Finally, every marked unit gets a fresh delayed hit, and those hits are
 * announced. The marker status is the shared state between the steps: TargetRandom adds it and
 * Prepare reads it back, so marks from earlier rounds are kept. All work goes through the shared
 * Context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [Serializable]
    public class OneilGrenade
    {
        [SerializeField]
        private WeaponSheet _grenade;
        
        [SerializeField]
        private Status _targetStatus;
        
        [SerializeField]
        private BossMargaretReaction _grenadeReaction;
        
        internal OneilContext Context { get; set; }

        public IEnumerator GrenadeReaction(CharacterInstance target)
        {
            return Context.MargaretReaction(_grenadeReaction, target);
        }

        public IEnumerator GrenadeRevenge()
        {
            // Order matters here. Perform must run before Prepare, which clears the queue and
            // rebuilds it from marked units. TargetRandom runs before Prepare so the new mark gets
            // a hit in this same round.
            yield return Perform();
            yield return TargetRandom();
            yield return Prepare();
        }
        
        public void FillChoices(List<SAttackChoice> attacks)
        {
        }
        
        private IEnumerator Prepare()
        {
            Context.ClearDelayedHits(_grenade);

            using (Context.playerParty.PoolUnitsWithStatus(_targetStatus, out var targets))
            using (PoolableList<DelayedHit>.Pool(out var handles))
            {
                foreach (var target in targets)
                {
                    target.AddStatus(null, _targetStatus);
                    
                    var handle = Context.GetDelayedHit(_grenade, target);
                    handles.Add(handle);
                }
                
                yield return Context.AnnounceDelayedHits(handles);
            }
        }

        private IEnumerator Perform()
        {
            using (Context.PoolDelayedHits(_grenade, out var delayedHits))
            {
                foreach (var delayedHit in delayedHits)
                {
                    yield return Context.PerformAttack(delayedHit);
                }
                
                Context.ClearDelayedHits(_grenade, false);
            }
        }
        
        private IEnumerator TargetRandom()
        {
            using (Context.playerParty.PoolActualPlayerUnitsAlive(out var playerUnits))
            using (playerUnits.PoolUnitsWithoutStatus(_targetStatus, out var canTargets)) 
            {
                // When every living player unit is already marked, no new target is added, but
                // Prepare still re-queues hits on the marked ones.
                if (canTargets.IsNullOrEmpty())
                {
                    yield break;
                }
                
                var newTarget = canTargets.Random();
                

                yield return Context.flow.FocusUnit(newTarget);
                    
                // This mark is what Prepare's status query reads, so this unit receives a delayed
                // hit in the same GrenadeRevenge call.
                newTarget.AddStatus(null, _targetStatus, true);
            }
        }
    }
}
