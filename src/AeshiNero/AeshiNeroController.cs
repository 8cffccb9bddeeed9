/*
 * Boss controller asset that runs the boss on a three-turn cycle by delegating to its room
 * spawner, sand and attack components. Init builds a shared context from the boss instance and
 * gives it to all three components, so Init must run before any turn or accessor that uses
 * Context. TurnStart picks a turn from the flow's turn counter. Turn 3 fires the laser, swaps the
 * room and prepares the next attack, which restarts the cycle. Save and Restore carry the chosen
 * weapon, the two weights and the laser-charging flag through AeshiNeroData.
 */
using System.Collections;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [CreateAssetMenu(fileName = "AeshiNeroController", menuName = "MetalSlug/Bosses/AeshiNero/AeshiNeroController")]
    public class AeshiNeroController : BaseBossController
    {
        [SerializeField] private BossModuleSheet _mainModule;
        [SerializeField] private BossContextProvider _contextProvider;
        [SerializeField] private AnRoomSpawner _roomSpawner;
        [SerializeField] private AnSand _sand;
        [SerializeField] private AnAttack _attack;

        private AnContext Context { get; set; }

        /// <summary>
        /// Null until Init has created the context.
        /// </summary>
        public AeshiNeroInstance Instance => Context?.instance;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            var aeshiNero = boss as AeshiNeroInstance;
            // The boss argument is cast with as, so a boss of another type reaches the provider as
            // null.
            Context = _contextProvider.GetContext<AnContext, AeshiNeroInstance, AeshiNeroController, AeshiNeroData>(
                aeshiNero, this, _mainModule);

            _roomSpawner.context = Context;
            _sand.context = Context;
            _attack.context = Context;
            // Called after all three contexts are assigned, so the attack component can already
            // read the shared context.
            _attack.Init();

            yield break;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            // Only the attack component restores anything here; the laser flag is restored
            // separately by the instance in its OnRestore.
            return _attack.Restore(data.aeshiNero);
        }

        internal override IEnumerator Prepare()
        {
            return null;
        }

        internal override IEnumerator Turn0()
        {
            yield return _attack.Turn0_PickAttackAndPrepare();
        }

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            // Example: Turns 1, 2, 3 and 4 give remainders 1, 2, 0 and 1, so the fourth turn
            // starts the cycle again with Turn1. A negative count gives a negative remainder and
            // falls to default, which starts no routine.
            switch (Context.flow.Turns % 3)
            {
                case 1:
                    return Turn1();
                case 2:
                    return Turn2();
                case 0:
                    return Turn3();
                default:
                    return null;
            }
        }

        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            return null;
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            var aeshiNero = boss as AeshiNeroInstance;
            // The chosen weapon and both weights come from the attack component, while
            // chargingLaser is read from the instance, so boss must be an AeshiNeroInstance here.
            _attack.GetSaveData(out var chosenWeapon, out var biteWeight, out var missilesWeight);

            return new BossData(boss)
            {
                aeshiNero = new AeshiNeroData
                {
                    chosenWeapon = chosenWeapon,
                    biteWeight = biteWeight,
                    missilesWeight = missilesWeight,
                    chargingLaser = aeshiNero.ChargingLaser
                }
            };
        }

        internal IEnumerator Turn1()
        {
            yield return _attack.Turn1_PerformAttack_PickAttackAndPrepare();
        }

        internal IEnumerator Turn2()
        {
            yield return _attack.Turn2_PerformAttack_PrepareLaser();
        }

        internal IEnumerator Turn3()
        {
            yield return _attack.Turn3_PerformLaser();
            yield return _roomSpawner.Turn3_ReplaceRoom();
            // Ends with the same step as Turn0, so the next Turn1 has an attack picked and
            // prepared for it to perform.
            yield return _attack.Turn0_PickAttackAndPrepare();
        }

        private IEnumerator UTS(TacticMapGraph tacticMap, AeshiNeroInstance aeshiNero)
        {
            if (!aeshiNero.InSand)
            {
                yield return aeshiNero.DiveInSand(tacticMap, true);
            }
        }

        internal DummyCharacterInstance GetDummy(WeaponSheet weapon)
        {
            // Returns null when the context's dummy for this weapon is not a
            // DummyCharacterInstance.
            return Context.GetDummy(weapon) as DummyCharacterInstance;
        }

        public AnRoomSpawner RoomSpawner => _roomSpawner;
        internal AnSand Sand => _sand;
        internal AnAttack Attack => _attack;
    }
}
