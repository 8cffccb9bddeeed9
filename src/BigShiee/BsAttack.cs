/*
 * Chooses, prepares and performs Big Shiee's turn attack from three weapon configs: mortar, uber
 * cannon and explosive volley. Prepare first readies any room marked by an earlier uber cannon
 * shot. It then picks an attack by weighted random, using the turn's odd or even weights and
 * excluding the weapon picked last, and announces that attack's delayed hits. The picked weapon's
 * id is kept in context.saveableData, so Perform drops the marked room and then dispatches on that
 * id rather than on a config reference. CleanAttack is the shared reset that every prepare step
 * runs first, and that Repick and the uber cannon cancel reuse.
 */
using System;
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
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    [Serializable]
    public class BsAttack
    {
        #region BigShieeAttackConfigs

        [Serializable]
        public abstract class AttackConfig
        {
            public int evenTurnWeight;

            public int oddTurnWeight;

            public WeaponSheet weapon;
            
            public bool Match(string weaponId) => weapon.IsNotNull() && weapon.UniqueId == weaponId;

            /// <summary>
            /// Any EOddEven value other than Odd or Even falls back to the odd-turn weight: with
            /// oddTurnWeight 3 and evenTurnWeight 1, such a value yields 3.
            /// </summary>
            public int GetWeight(EOddEven oddEven)
            {
                if (oddEven == EOddEven.Odd)
                {
                    return oddTurnWeight;
                }
                if (oddEven == EOddEven.Even)
                {
                    return evenTurnWeight;
                }
                return oddTurnWeight;
            }
        }

        [Serializable]
        public class MortarConfig : AttackConfig
        {
            public Status status;

            public int hitsCount = 2;

            public Vector2Int randomDelay = new Vector2Int(2, 10);
            
            public FxSortHandle impact;
        }
        
        [Serializable]
        public class UberCannonConfig : AttackConfig
        {
            public FxSortHandle impact;

            /// <summary>
            /// TryCancelUberCannon cancels once the boss has lost at least this much health since
            /// hpBeforeMortar was recorded; TryFillUberCannonSteps also uses it as the step size.
            /// </summary>
            public int requiredDamageToCancel = 10;

            public string cancelledAttackFeedback = "Cancelled Attack";
        }
        
        [Serializable]
        public class ExplosiveVolleyConfig : AttackConfig
        {
            public FxSortHandle impact;

            /// <summary>
            /// Hit count requested from BossAttackHelper.FillHits for each zone of every targeted
            /// room.
            /// </summary>
            public int hitsPerPlatform = 2;

            public Vector2Int randomDelay = new Vector2Int(2, 10);
        }
        
        #endregion

        [SerializeField] private MortarConfig _mortar;
        
        [SerializeField] private UberCannonConfig _uberCannon;
        
        [SerializeField] private ExplosiveVolleyConfig _explosiveVolley;
        
        [SerializeField] private AudioEvent _attackSfx;
        
        [SerializeField] private AudioEvent _mortarSfx;
        
        [SerializeField] private AudioEvent _volleySfx;

        /// <summary>
        /// Most methods here dereference this without a null check, so it must be assigned before
        /// Prepare, Perform or Repick runs.
        /// </summary>
        internal BsContext context;
        
        /// <summary>
        /// Turn parity of the last pick, kept so that Repick can pick again for the same turn.
        /// </summary>
        private EOddEven _latest;
        
        public IEnumerator Prepare(EOddEven turn)
        {
            // check if a room will be dropped and prepare it
            if (TryGetUberCannonRoomToDrop(out var room))
            {
                // The room id was saved by an earlier UberCannonPerform; the room is only dropped
                // later, in Perform, which then clears the id.
                yield return context.roomSpawner.PrepareRoomToDrop(room);
            }
            
            // pick a new attack and prepare it
            yield return PickAndPrepare(turn);
        }

        private IEnumerator PickAndPrepare(EOddEven turn)
        {
            // pick the next attack
            _latest = turn;
            var attack = PickAttack(turn);
            // Storing the weapon id rather than the config lets PerformAttack and
            // LastAttackWasUberCannon resolve the pick from saved data, and lets PickAttack
            // exclude it next time.
            context.saveableData.latestWeaponPick = attack.weapon.UniqueId;

            // prepare that attack
            if (attack == _mortar) return MortarPrepare();
            if (attack == _uberCannon) return UberCannonPrepare();
            if (attack == _explosiveVolley) return ExplosiveVolleyPrepare();
            return null;
        }

        public IEnumerator Perform()
        {
            // check if a room will be dropped and drop it
            if (TryGetUberCannonRoomToDrop(out var room))
            {
                yield return context.roomSpawner.Drop(room);
                // Clearing the id after the drop stops later Prepare and Perform calls from
                // handling the same room again.
                context.saveableData.uberCannonTargetRoomToDropId = null;
            }
            
            // perform the latest attack
            yield return PerformAttack();
        }
        
        private IEnumerator PerformAttack()
        {
            // perform the picked attack
            var weaponId = context.saveableData.latestWeaponPick;
            // Dispatch compares the stored id with each config's weapon; an id that matches none
            // of them returns null.
            if (_mortar.Match(weaponId)) return MortarPerform();
            if (_uberCannon.Match(weaponId)) return UberCannonPerform();
            if (_explosiveVolley.Match(weaponId)) return ExplosiveVolleyPerform();
            return null;
        }

        /// <summary>
        /// Example: the latest pick was mortar and four rooms are revealed, so the candidates are
        /// uber cannon and explosive volley, each weighted by its oddTurnWeight on an odd turn.
        /// </summary>
        private AttackConfig PickAttack(EOddEven oddEven)
        {
            var latest = context.saveableData.latestWeaponPick;
            using (PoolableList<AttackConfig>.Pool(out var configs))
            {
                // add each attack unless it was the latest pick
                TryAdd(configs, latest, _mortar);
                // uber requirements: 4 spawned rooms
                if (context.Graph.RevealedRoomsContext.RevealedRooms.Count == 4)
                {
                    // Exactly four revealed rooms are required; with three or five, the uber
                    // cannon is never a candidate. UberCannonPrepare targets index 2 of this same
                    // list.
                    TryAdd(configs, latest, _uberCannon);
                }
                TryAdd(configs, latest, _explosiveVolley);
                
                return configs.Random(c => c.GetWeight(oddEven));
            }
        }

        private void TryAdd(List<AttackConfig> configs, string latest, AttackConfig attack)
        {
            if (!attack.Match(latest))
            {
                configs.Add(attack);
            }
        }

        /// <summary>
        /// latestWeaponPick still holds the pick being replaced, so PickAttack excludes it and a
        /// different weapon is chosen for the same turn parity.
        /// </summary>
        internal IEnumerator Repick()
        {
            yield return CleanAttack();
            yield return Prepare(_latest);
        }

        /// <summary>
        /// Undoes any prepared attack: it clears the pending hits of all three weapons, drops the
        /// mortar weapon modifiers and step count, redraws the graph, and hides the uber cannon if
        /// it is shown. Every prepare step runs this first, so hits from the previous attack do not
        /// stay pending.
        /// </summary>
        internal IEnumerator CleanAttack()
        {
            // mortar delayed hits
            context.ClearDelayedHits(_mortar.weapon, false);
            
            // mortar weapon characteristics
            context.GetDummy(_mortar.weapon).EquippedWeapon.ClearCharacteristicModifiers();
            context.saveableData.mortarDamageReductionStepsApplied = 0;

            // other delayed hits
            context.ClearDelayedHits(_uberCannon.weapon, false);
            context.ClearDelayedHits(_explosiveVolley.weapon, false);

            // graph redraw
            context.Graph.RedrawView();
            
            // now all is clean, fully remove uber cannon and anims if it's out
            if (context.instance.UberCannonOut)
            {
                yield return context.instance.HideUberCannon(context.Graph);
            }

            // clean player's statuses
            foreach (var instance in context.playerParty.Instances)
            {
                instance.AddStatus(null, _mortar.status, false);
            }
        }

        public IEnumerator MortarPrepare()
        {
            yield return CleanAttack();
            // Baseline health for measuring damage taken; UberCannonPrepare sets it too, for the
            // cancel.
            context.saveableData.hpBeforeMortar = context.instance.HealthPoints;
            context.saveableData.mortarDamageReductionStepsApplied = 0;
            // The pooled hit list is disposed when this using ends, so the announcement has to
            // finish inside it.
            using (context.GetStatusHits(_mortar.weapon, _mortar.status, _mortar.hitsCount, out var hits))
            {
                yield return context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        public IEnumerator MortarPerform()
        {
            // remove shield status
            context.RemoveStatus(_mortar.status);
            
            // sfx:
            context.PlayCurrentPosition(_attackSfx);
            
            // start anim
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(context.PlayAnim("attack", null));
            yield return anim;

            // sfx:
            context.PlayCurrentPosition(_mortarSfx);

            // perform hits and repeat anim
            yield return context.PerformDelayedHits(_mortar.weapon, _mortar.randomDelay, _mortar.impact);
            
            // wait for anim
            yield return anim;
        }

        /// <summary>
        /// Stays true from the moment the uber cannon is picked until the next pick, including when
        /// UberCannonPrepare bailed out or the attack was cancelled.
        /// </summary>
        public bool LastAttackWasUberCannon()
        {
            return _uberCannon.Match(context.saveableData.latestWeaponPick);
        }

        public IEnumerator UberCannonPrepare()
        {
            yield return CleanAttack();

            // fetch rooms
            var rooms = context.Graph.RevealedRoomsContext.RevealedRooms;
            // With fewer than four rooms no hit is announced, yet latestWeaponPick already names
            // the uber cannon, so UberCannonPerform later finds no hit and ends early.
            if (rooms.Count < 4)
            {
                Debug.LogError("BigShiee couldn't find a room target for Uber Cannon!", context.controller);
                yield break;
            }
            // the cancel counts the damage taken from now on
            context.saveableData.hpBeforeMortar = context.instance.HealthPoints;
            // fetch the third room
            var room = rooms.SafeGet(2);
            // The nodes of the third revealed room form the target area handed to GetHit.
            using (room.PoolNodes(out var roomNodes))
            {
                // fetch hit
                using (var dh = PoolableWrapper<DelayedHit>.Pool())
                {
                    // GetHit fills the pooled wrapper, whose value is announced below; the wrapper
                    // is released when the using ends.
                    yield return BossAttackHelper.GetHit(context, _uberCannon.weapon, roomNodes, dh);
                    
                    // prepare uber cannon
                    yield return context.instance.PrepareUberCannon(context.Graph);
                    
                    // announce
                    yield return context.AnnounceDelayedHit(dh.value);
                }
            }
        }

        public IEnumerator UberCannonPerform()
        {
            // fetch hit
            if (!context.TryGetFirstHit(_uberCannon.weapon, out var dh))
            {
                yield break;
            }

            // save targeted room (as it will be cleared before attacking completed)
            var room = context.Graph.GetNodeRoom(dh.pivot);
            // Later Prepare and Perform calls look this id up, first to prepare the room and then
            // to drop it.
            context.saveableData.uberCannonTargetRoomToDropId = room.Id;
            
            // make attack from delayed hit
            using (var attack = context.GetAttack(dh))
            {
                // clean delayed hits once the attack is made
                context.ClearDelayedHits(_uberCannon.weapon, true);
                
                // perform uber cannon
                yield return context.instance.PerformUberCannon();

                // focus on target
                attack.IgnoreCameraFocus = true;
                // The attack's own camera focus is switched off because the flow focuses the pivot
                // here.
                yield return context.flow.FocusNode(attack.Pivot);
                
                // play impact
                CoroutineHelper.StartCoroutine(context.Play(_uberCannon.impact, attack.Pivot));
                
                // perform attack
                yield return context.PerformAttack(attack);
                
                // refocus on bs
                yield return context.controller.Focus();
                
                // disable uber cannon
                yield return context.instance.HideUberCannon(context.Graph);
            }
        }

        /// <summary>
        /// Example: hpBeforeMortar 50, current health 38 and requiredDamageToCancel 10 give 12
        /// damage, so CleanAttack clears the uber cannon hits and hides the cannon, and
        /// UberCannonPerform then finds no hit. With health 45 the damage is 5 and nothing changes.
        /// </summary>
        public IEnumerator TryCancelUberCannon()
        {
            // if uber is not going to happen, nothing to do
            if (!context.HasDelayedHits(_uberCannon.weapon))
            {
                yield break;
            }
            
            // calculate how much damage has been done
            var damageDone = context.saveableData.hpBeforeMortar - context.instance.HealthPoints;
            
            // if enough damage done, cancel uber cannon
            if (damageDone >= _uberCannon.requiredDamageToCancel)
            {
                // focus
                yield return context.controller.Focus();
                
                // clean attack
                yield return CleanAttack();
            }
        }

        /// <summary>
        /// Bails out unless the context belongs to this boss, uber cannon hits are pending and the
        /// baseline exceeds requiredDamageToCancel. Example: baseline 40, threshold 10 and max 100
        /// add 40 and then 30; a baseline at the max of 100 adds only 90.
        /// </summary>
        public bool TryFillUberCannonSteps(BossInstance boss, List<int> steps)
        {
            if (context == null || boss.IsNull() || context.instance != boss ||
                !context.HasDelayedHits(_uberCannon.weapon) ||
                context.saveableData.hpBeforeMortar <= _uberCannon.requiredDamageToCancel)
            {
                return false;
            }

            var reduction = 1;
            var threshold = _uberCannon.requiredDamageToCancel;

            var hpAtEventStart = context.saveableData.hpBeforeMortar;
            if (hpAtEventStart < boss.MaxHealthPoints)
                steps.Add(hpAtEventStart);

            for (var i = 1; i <= reduction; i++)
            {
                var hp = hpAtEventStart - i * threshold;
                hp = Mathf.Max(0, hp);

                if (hp <= 0)
                    break;

                steps.Add(hp);
            }

            // This count includes any entries the caller had already put in steps.
            return steps.Count > 0;
        }

        private bool TryGetUberCannonRoomToDrop(out TacticMapRoom room)
        {
            room = null;
            // False when no target id is saved or when TryGetRoom finds no room with that id.
            return !context.saveableData.uberCannonTargetRoomToDropId.IsNullOrEmpty() &&
                   context.Graph.TryGetRoom(context.saveableData.uberCannonTargetRoomToDropId, ref room);
        }
        
        public IEnumerator ExplosiveVolleyPrepare()
        {
            // prepare attack
            yield return CleanAttack();
            
            using (PoolableList<DelayedHit>.Pool(out var hits))
            {
                // FillHits is stepped through ForeachTime with Time.deltaTime, and all collected
                // hits are announced together afterwards.
                yield return FillHits(hits).ForeachTime(Time.deltaTime);

                yield return context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        private IEnumerator FillHits(List<DelayedHit> hits)
        {
            // foreach non dropped room
            var rooms = context.Graph.RevealedRoomsContext.RevealedRooms;
            // Index 0 is skipped, as is the room whose id equals roomToDropId; every other
            // revealed room is targeted.
            for (var i = 1; i < rooms.Count; i++)
            {
                var room = rooms[i];
                if (room.Id == context.saveableData.roomToDropId) continue;
                yield return FillHits(room, hits);
            }
        }

        /// <summary>
        /// Hits are requested zone by zone: a room with 3 zones and hitsPerPlatform 2 asks the
        /// helper for 2 hits in each of the 3 zones.
        /// </summary>
        private IEnumerator FillHits(TacticMapRoom room, List<DelayedHit> hits)
        {
            // pool each zone
            using (room.PoolNodes(out var roomNodes))
            {
                List<PoolableList<Node>> zones = null;
                using (roomNodes.PoolZones(ref zones))
                {
                    foreach (var zone in zones)
                    {
                        yield return BossAttackHelper.FillHits(context, _explosiveVolley.weapon, _explosiveVolley.hitsPerPlatform, zone.List, hits);
                    }
                    // Frees the pooled zone lists before the using block ends.
                    zones.FreeAndClear();
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as MortarPerform, using the volley sound, hit delays and
        /// impact, and without removing a status.
        /// </summary>
        public IEnumerator ExplosiveVolleyPerform()
        {
            // sfx:
            context.PlayCurrentPosition(_attackSfx);

            // start anim
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(context.PlayAnim("attack", null));
            yield return anim;

            // sfx:
            context.PlayCurrentPosition(_volleySfx);

            // perform hits and repeat anim
            yield return context.PerformDelayedHits(
                _explosiveVolley.weapon, _explosiveVolley.randomDelay, _explosiveVolley.impact);
            
            // wait for anim
            yield return anim;
        }
    }
}
