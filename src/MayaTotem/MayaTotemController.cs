/*
 * Cycles the Maya Totem boss through a serialized list of strategies and keeps its place in the
 * boss's StrategyIndex. Init sets the index to -1, so the first TurnEnd picks index 0. Each later
 * TurnEnd takes the next index, wrapping at the end of the list, and asks that strategy for a
 * routine. Only when a routine is given is it wrapped in RunStrategy, which records the new index.
 * TryGetStrategyRoutine lets a caller start a given strategy only when it is next in line. Save
 * and Restore let every strategy store and reload its own data, and then the current strategy
 * handles its in-progress state, with the index kept in BossData.state.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.MayaTotem
{
    [CreateAssetMenu(fileName = "MayaTotemController", menuName = "MetalSlug/Bosses/MayaTotem/MayaTotemController")]
    internal class MayaTotemController : BaseBossController
    {
        [SerializeField] private List<MayaTotemStrategy> _strategies;

        internal bool TryGetStrategyRoutine(TacticMapGraph tacticMap, MayaTotemInstance boss, MayaTotemStrategy strategy, out IEnumerator routine)
        {
            // Rejects any strategy other than the next one, so strategies run only in list order;
            // with three strategies and StrategyIndex 1, only the strategy at index 2 is accepted.
            if (!TryGetNextStrategy(boss, out var nextStrategy, out var nextStrategyIndex) || strategy != nextStrategy)
            {
                routine = null;
                return false;
            }

            // If the strategy declines, the method returns false with whatever routine the
            // strategy set, and StrategyIndex is left unchanged.
            if (nextStrategy.TryGetRoutine(tacticMap, this, boss, out routine))
            {
                routine = RunStrategy(tacticMap, boss, nextStrategyIndex, routine);
                // RunStrategy has not started yet here, so boss.StrategyIndex still shows the
                // previous index.
                Debug.Log($"The boss {boss} change strategy from {boss.StrategyIndex} to {strategy}", boss);
                return true;
            }

            return false;
        }
        internal AiController GetAiController() => _aiController;
        internal IEnumerator FocusBoss(MayaTotemInstance boss) => _aiController.FocusBoss(boss);

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            if (boss is MayaTotemInstance mayaTotem)
            {
                // Any negative index makes TryGetNextStrategy choose index 0, so -1 marks that no
                // strategy has run.
                mayaTotem.StrategyIndex = -1;
            }
            else
            {
                Debug.LogError($"The boss instance {boss} must be a {nameof(MayaTotemInstance)}", boss);
            }

            return null;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            if (boss is MayaTotemInstance mayaTotem)
            {
                foreach (var strategy in _strategies)
                {
                    // Every strategy restores its own data before the index is restored, and only
                    // after that does the current strategy reload its in-progress state.
                    yield return strategy.Restore(tacticMap, this, mayaTotem, data);
                }

                mayaTotem.StrategyIndex = data.state;
                var strategyToRestore = GetCurrentStrategy(mayaTotem, out _);
                // With three strategies, a saved state of -1 restores the state of the strategy at
                // index 2.
                yield return strategyToRestore.RestoreCurrentState(tacticMap, this, mayaTotem, data);
            }
            else
            {
                Debug.LogError($"The boss instance {boss} must be a {nameof(MayaTotemInstance)}", boss);
            }
        }

        internal override IEnumerator Prepare()
        {
            return null;
        }
        internal override IEnumerator Turn0()
        {
            return null;
        }
        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            return null;
        }
        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            // If the list is empty or the next strategy gives no routine, null is returned and the
            // index stays as it was, so the same strategy is tried at the next turn end.
            if (boss is MayaTotemInstance mayaTotem
              && TryGetNextStrategy(mayaTotem, out var nextStrategy, out var nextStrategyIndex)
              && nextStrategy.TryGetRoutine(tacticMap, this, mayaTotem, out var strategyRoutine))
            {
                return RunStrategy(tacticMap, mayaTotem, nextStrategyIndex, strategyRoutine);
            }

            return null;
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            // A boss of another type is saved with only the base data.
            if (boss is not MayaTotemInstance mayaTotem)
            {
                return new BossData(boss);
            }

            bossData = new BossData(boss)
            {
                state = mayaTotem.StrategyIndex
            };

            foreach (var strategy in _strategies)
            {
                // Each strategy receives the BossData returned by the previous one, so their
                // writes build on each other.
                bossData = strategy.Save(tacticMap, this, mayaTotem, bossData);
            }

            // The -1 saved before the first strategy maps to the last strategy, as in Restore.
            var currentStrategy = GetCurrentStrategy(mayaTotem, out _);

            return currentStrategy.SaveCurrentState(tacticMap, this, mayaTotem, bossData);
        }

        private IEnumerator RunStrategy(TacticMapGraph tacticMap, MayaTotemInstance boss, int strategyIndex, IEnumerator strategyRoutine)
        {
            // RunStrategy is an iterator, so the index changes when the routine is first advanced,
            // not when it is created.
            boss.StrategyIndex = strategyIndex;
            yield return strategyRoutine;
        }

        private MayaTotemStrategy GetCurrentStrategy(MayaTotemInstance boss, out int strategyIndex)
        {
            strategyIndex = boss.StrategyIndex;

            // PositiveModulo keeps the index in range: with three strategies, 4 maps to 1 and -1
            // maps to 2.
            return _strategies.SafeGet(strategyIndex.PositiveModulo(_strategies.Count));
        }

        private bool TryGetNextStrategy(MayaTotemInstance boss,
            out MayaTotemStrategy nextStrategy, out int nextStrategyIndex)
        {
            var currentStrategyIndex = boss.StrategyIndex;
            // With three strategies, index 2 wraps to 0, and any negative index starts at 0.
            nextStrategyIndex = currentStrategyIndex < 0 ? 0 : (currentStrategyIndex + 1).PositiveModulo(_strategies.SafeCount());

            // An index the list cannot provide falls back to the first strategy, so this returns
            // false only when no strategy is found.
            return (nextStrategy = _strategies.SafeGetWithDefault(nextStrategyIndex, _strategies.SafeGet(0))) != null;
        }
    }
}
