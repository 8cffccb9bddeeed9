/*
 * Runs a boss whirlwind attack in two phases. Prepare builds one candidate delayed hit for each
 * map direction around the current node, weighs each candidate by its malus and announces at most
 * _attacksCount of them. Perform then fires the announced attacks for the same weapon, with the
 * attack animation, a wait before firing and a tornado sound. Context must be set first.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    [System.Serializable]
    public class AbulWhirlwind
    {
        [SerializeField] private AoEPatron _pivots;
        [SerializeField] private int _attacksCount = 2;
        [SerializeField] private SMalusWeights _malusWeights = new SMalusWeights(1, 2);
        [SerializeField] private WeaponSheet _weapon;
        /// <summary>
        /// Frames waited after the animation starts before the attacks fire.
        /// </summary>
        [SerializeField] private int _framesBeforeFire = 10;
        [SerializeField] private Vector2Int _randomDelay = new Vector2Int(4, 4);
        [SerializeField] private string _anim;
        [SerializeField] private FxSortHandle _impact;
        [SerializeField] private AudioEvent _attackSfx;
        [SerializeField] private AudioEvent _tornadoSfx;

        internal AbulContext Context { get; set; }

        public IEnumerator Prepare()
        {
            Context.ClearDelayedHits(_weapon, false);
            using (PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits))
            using (PoolableDictionary<DelayedHit, int>.Pool(out Dictionary<DelayedHit, int> weights))
            {
                foreach (EDirection direction in TilemapGraphComputer.AllDirections)
                    yield return GetHit(direction, hits);

                foreach (DelayedHit hit in hits)
                {
                    weights[hit] = BossAttackHelper.GetMalus(Context, hit, _malusWeights);
                }

                hits.Shuffle();
                // Shuffling first stops candidates that the sort does not separate from keeping
                // the fixed direction order.
                hits.Sort(weights);

                int max = Mathf.Min(_attacksCount, hits.Count);
                // Removes entries from the front, so the last ones after sorting survive; e.g.
                // five hits with _attacksCount 2 free three and announce two. If there are fewer
                // hits than _attacksCount, all of them are kept.
                while (hits.Count > max)
                {
                    hits.RemoveAtAndGet(0).Free();
                }

                yield return Context.AnnounceDelayedHits(hits);
            }
        }

        public IEnumerator Perform()
        {
            using (Context.PoolAttacks(_weapon, out var attacks))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                Context.ClearDelayedHits(_weapon, true);
                yield return Context.Focus();
                Context.PlayCurrentPosition(_attackSfx);
                // The animation is started without waiting for it, and its routine is only
                // collected into routines.
                CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_anim), routines);
                yield return Tick.WaitForFrames(_framesBeforeFire);
                var sfx = Context.PlayCurrentPosition(_tornadoSfx);
                yield return Context.PerformAndFreeAttacks(attacks, _randomDelay, _impact);
                sfx.Stop();
            }
        }

        private IEnumerator GetHit(EDirection direction, List<DelayedHit> delayedHits)
        {
            using (PoolableWrapper<DelayedHit> delayedHit = PoolableWrapper<DelayedHit>.Pool())
            using (Context.Graph.PoolAoeNodes(_pivots, Context.CurrentNode, direction, out var nodes))
            {
                yield return BossAttackHelper.GetHit(Context, _weapon, _malusWeights, nodes, delayedHit);
                // The hit is copied out before the wrapper returns to the pool, and a null hit is
                // skipped.
                delayedHits.AddNotNullNoDuplicate(delayedHit.value);
            }
        }
    }
}
