/*
 * A controller base for bosses played by an ordinary enemy character behind a
 * BossInstanceCharacterProxy. Init spawns that enemy at the room's boss spawn point, hides it and
 * calls the per-unit Init hook. TurnStart focuses the AI on the living unit and runs the Run hook
 * inside an execution context. Save and Restore pass through to per-unit overloads. When the unit
 * cannot be found yet, Restore subscribes to the proxy's new-character event and restores once an
 * instance with this controller's enemy sheet appears.
 */
using System;
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public abstract class BaseCharacterProxyBossController : BaseBossController
    {

        [SerializeField]
        BossSheet _bossSheet;
        protected BossSheet BossSheet => _bossSheet;

        [SerializeField]
        protected BossContextProvider _contextProvider;

        [SerializeField]
        protected TacticMapFactory _tacticMapFactory;

        [SerializeField]
        EnemySheet _sheet;
        internal EnemySheet Sheet => _sheet;

        /// <summary>
        /// Holds the one pending subscription on the proxy so that it can be removed later. At most
        /// one is kept at a time.
        /// </summary>
        Action<CharacterInstance> _onNewCharacterCallback;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            // Setup only goes ahead for proxy bosses whose room has a spawn point for this boss
            // sheet with a non-null boss entry. Otherwise the coroutine ends without spawning.
            if (boss is BossInstanceCharacterProxy
                && room.TryGetBossSpawnPoints(_bossSheet, out var bossSpawn, out var bossDirection)
                && bossSpawn.boss != null
            )
            {

                Node node = tacticMap.GetNode(bossSpawn.position);
                // A spawn position that has no node in the graph ends setup without spawning.
                if (node == null)
                    yield break;

                yield return InitSpawnEnemy(
                    tacticMap, room,
                    node, bossDirection,
                    boss);
            }
        }

        internal IEnumerator InitSpawnEnemy(
            TacticMapGraph tacticMap, TacticMapRoom room,
            Node node, EDirection direction,
            BossInstance boss)
        {
            yield return SpawnEnemy(boss, tacticMap, _sheet, node, direction, false);
            // The unit is looked up through the proxy after spawning. If it cannot be found there,
            // the per-unit Init hook is never called.
            if (!TryGetCharacterInstance(boss, out var unit))
                yield break;

            unit.Hide();
            yield return Init(tacticMap, room, boss, unit);
        }

        internal override IEnumerator Prepare() => null;
        internal override IEnumerator Turn0() => null;

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (TryGetCharacterInstance(boss, out var unit))
            {
                // A dead unit ends the turn before the AI focuses on it.
                if (!unit.Alive)
                    yield break;

                yield return _aiController.FocusBoss(unit);
                // The using block disposes the execution context once Run finishes or the iterator
                // is disposed.
                using (var context = _aiController.GetExecutionContext(unit))
                {
                    yield return Run(context);
                }
            }
        }
        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss) => null;

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            // When the unit is not known yet, restoring is deferred through the new-character
            // subscription. The per-unit Restore below is still called with a null unit, so
            // overrides receive null in that case.
            if (!TryGetCharacterInstance(boss, out var unit))
                RegisterOnNewCharacter(tacticMap, boss, data);
            return Restore(tacticMap, unit, data);
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            if (TryGetCharacterInstance(boss, out var unit))
                return Save(tacticMap, unit, bossData);
            // Without a unit that can be found, the given data is returned unchanged.
            return bossData;
        }

        internal virtual IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss, CharacterInstance unit) => null;
        internal virtual IEnumerator Run(AiExecutionContext context) => null;
        internal virtual IEnumerator Restore(TacticMapGraph tacticMap, CharacterInstance boss, BossData data) => null;
        internal virtual BossData Save(TacticMapGraph tacticMap, CharacterInstance boss, BossData bossData = default) => bossData;

        /// <summary>
        /// A boss that is not a proxy never has a unit.
        /// </summary>
        protected bool TryGetCharacterInstance(BossInstance boss, out CharacterInstance unit)
        {
            if (boss is not BossInstanceCharacterProxy proxy)
            {
                unit = null;
                return false;
            }

            return proxy.TryGetCharacterInstance(_sheet, out unit);
        }


        protected IEnumerator SpawnEnemy(BossInstance boss, TacticMapGraph tacticMap, EnemySheet sheet, Node node, EDirection direction, bool isAssist)
        {
            // Spawning is skipped when the map already has an enemy with this sheet, so repeated
            // setup does not spawn a duplicate. A null coroutine is returned instead.
            if (tacticMap.TryGetEnemyBySheet(sheet, out _))
                return null;

            return _tacticMapFactory.SpawnEnemy(tacticMap, sheet, node, direction, isAssist);
        }

        void RegisterOnNewCharacter(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            if (boss is not BossInstanceCharacterProxy proxy)
                return;

            // Any earlier subscription is removed first, so repeated Restore calls leave only one
            // callback registered.
            if (_onNewCharacterCallback != null)
                ClearRegisterOnNewCharacter(boss);

            // The lambda captures this call's map, boss and data, which OnNewCharacter uses once a
            // matching unit appears.
            _onNewCharacterCallback
                = (unit) => OnNewCharacter(tacticMap, boss, data, unit);
            proxy.RegisterOnNewCharacter(_onNewCharacterCallback, true);
        }
        void ClearRegisterOnNewCharacter(BossInstance boss)
        {
            if (boss is not BossInstanceCharacterProxy proxy)
                return;

            proxy.RegisterOnNewCharacter(_onNewCharacterCallback, false);
            _onNewCharacterCallback = null;
        }

        void OnNewCharacter(TacticMapGraph tacticMap, BossInstance boss, BossData data, CharacterInstance newUnit)
        {
            // Units with other sheets are ignored. The first match unsubscribes before the restore
            // starts, so the restore runs only once. It runs as a separate coroutine because an
            // event handler cannot yield.
            if (newUnit.EnemySheet == _sheet)
            {
                ClearRegisterOnNewCharacter(boss);
                CoroutineHelper.StartCoroutine(Restore(tacticMap, newUnit, data));
            }
        }
    }
}
