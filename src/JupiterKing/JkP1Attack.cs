/*
 * Runs the boss's phase-one attacks. Each turn, Prepare picks one of four configured attacks,
 * records its weapon id in saved data and announces delayed hits on the map. A later Perform call
 * reads that saved id back and plays the matching attack. Crush and nuke are tied to turns 1 and 3
 * of every four, while missiles and laser are drawn at random with a limit on repeats. Pending
 * delayed hits, the nuke's starting health and two statuses are shared state that CleanDelayedHits
 * resets at the start of each prepare and during each perform. If the boss takes enough damage
 * between prepare and perform, the nuke can be turned into a crush.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using Rentetor.CollectionsExtension;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using Node = Rentetor.MetalSlug.Pathfinding.Node;

namespace Rentetor.MetalSlug.Bosses.JupiterKing {
    [Serializable]
    public class JkP1Attack : JkAttack {
        /// <summary>
        /// Selects which revealed rooms PoolRooms keeps: every room, only the room holding the node
        /// directly left of the boss, or all the others.
        /// </summary>
        public enum ERoomFilter {
            AllTargettable, InFrontOfJK, NotInFrontOfJK
        }

        [Serializable]
        public abstract class AttackConfig {
            public WeaponSheet weapon;
            /// <summary>
            /// A config with no weapon never matches, so Perform passes over it.
            /// </summary>
            public bool Match(string weaponId) => weapon.IsNotNull() && weapon.UniqueId == weaponId;
        }
        /// <summary>
        /// Cap on the saved pick history. TryAdd trims the history to this many ids and leaves out
        /// a candidate only when every kept id is that candidate's weapon.
        /// </summary>
        [SerializeField] private int _maxIdenticalConsecutiveRandomPicks = 2;

        [Serializable]
        public class CrushConfig : AttackConfig {
            public string anim = "attackGrid";
            /// <summary>
            /// Frames between starting the crush animation and starting the lava effect and room
            /// drop.
            /// </summary>
            public int dropDelay;
            public FxSortHandle lavaRoomFx;
            public AudioEvent sfx;
        }

        [Serializable]
        public class NukeConfig : AttackConfig {
            [Header("Status attack")]
            public WeaponSheet statusWeapon;
            public Status status;
            /// <summary>
            /// Range of frame delays drawn between launching each nuke attack.
            /// </summary>
            public Vector2Int randomAttackDelay;
            public AudioEvent beginSfx;
            public AudioEvent attackSfx;

            public WeaponSheet destroyRoomWeapon;
            /// <summary>
            /// Number of explosion hits asked for in each room other than the nuked one.
            /// </summary>
            public int hitsPerRoom = 2;

            /// <summary>
            /// Damage the boss must take after the nuke is announced for the nuke to be cancelled;
            /// zero or less disables cancelling.
            /// </summary>
            public int requiredDamageToCancel = 10;
            public string cancelledFeedback = "Cancelled attack";
            public int statusHitsCount = 1;

            [Header("Anims")]
            public int framesBeforeFire = 25;
            public string beginAnim = "attackTorsoBegin";
            public string loopAnim = "attackTorsoLoop";
            public string cancelAnim = "attackTorsoDamage";
            public string attackAnim = "attackTorsoExplose";
        }

        [Serializable]
        public class MissilesConfig : AttackConfig {
            public Status status;

            public AudioEvent beginSfx;
            public AudioEvent attackSfx;
            public AudioEvent endSfx;
            /// <summary>
            /// Range of frame delays drawn before each missile impact, counted after all launch
            /// animations.
            /// </summary>
            public Vector2Int randomAttackDelay;

            /// <summary>
            /// Launch effects. Each one is used once, in random order, before the set is refilled.
            /// </summary>
            public List<FxHandle> fxs;
            public string sortingLayer;

            private SAContext _saContext;
            /// <summary>
            /// Created on first use and then reused; MissilesPerform sets its user and map before
            /// each launch sequence.
            /// </summary>
            public SAContext Context => _saContext ?? (_saContext = new SAContext());

            private IEnumerable<string> GetLayers() {
                foreach(var tag in SortingLayer.layers) {
                    yield return tag.name;
                }
            }

            public int statusHitsCount = 1;
            public int hitsPerRoom = 3;

            [Header("Anims")]
            public string beginAnim = "attackMissileBegin";
            public string attackAnim = "attackMissile";
            public string endAnim = "attackMissileEnd";
            public int framesBeforeFire = 6;

            public int sortingOrder = 10;
        }

        [Serializable]
        public class LaserConfig : AttackConfig {
            /// <summary>
            /// Range of distances to the left of the boss from which the laser column is chosen.
            /// </summary>
            public Vector2Int range = new Vector2Int(1, 3);
            /// <summary>
            /// Shared node list that is filled with the announced area while the laser fires and
            /// cleared right after.
            /// </summary>
            public NodeListValue overrideAoeNodes;

            [Header("Anims")]
            public string anim = "attackLaser";
            public int framesBeforeFire = 12;
            public AudioEvent sfx;
            public Vector2Int randomFxDelay;
            public FxSortHandle fx;
            /// <summary>
            /// Upper bound on the number of impact effects played along the far column.
            /// </summary>
            public int fxsCount = 10;
        }

        [SerializeField] private CrushConfig _crush;
        [SerializeField] private NukeConfig _nuke;
        [SerializeField] private MissilesConfig _missiles;
        [SerializeField] private LaserConfig _laser;

        /// <summary>
        /// Makes sure the map has its rooms before picking. It then saves the pick so that a later
        /// Perform, even one running after saved data is reloaded, can find the attack by weapon
        /// id.
        /// </summary>
        public override IEnumerator Prepare() {
            yield return Context.jkP1Controller.MoveModule.TrySpawnMissingRoom();
            var attack = PickAttack();
            Pick(attack);
            yield return Prepare(attack);
        }

        private IEnumerator Prepare(AttackConfig attack) {
            // Dispatches by reference. A config that is not one of the four yields null.
            if(attack == _crush) return CrushPrepare();
            if(attack == _nuke) return NukePrepare();
            if(attack == _missiles) return MissilesPrepare();
            if(attack == _laser) return LaserPrepare();
            return null;
        }

        /// <summary>
        /// Dispatches by the saved weapon id rather than by the config object, so it works from
        /// saved data. With no saved pick, or an unknown id, it returns null.
        /// </summary>
        public override IEnumerator Perform() {
            var weaponId = Context.saveableData.latestWeaponPick;
            if(_crush.Match(weaponId)) return CrushPerform();
            if(_nuke.Match(weaponId)) return NukePerform();
            if(_missiles.Match(weaponId)) return MissilesPerform();
            if(_laser.Match(weaponId)) return LaserPerform();
            return null;
        }

        /// <summary>
        /// Only the nuke needs restoring: its loop animation is replayed while nuke hits are still
        /// pending.
        /// </summary>
        public IEnumerator Restore() {
            if(Context.HasDelayedHits(_nuke.weapon)) Context.LoopAnim(_nuke.loopAnim);
            yield break;
        }

        /// <summary>
        /// For example, turn 5 gives 5 % 4 = 1, which picks crush, and turn 7 gives 3, which picks
        /// nuke. Remainders 0 and 2 draw missiles or laser from the candidates that TryAdd allows.
        /// </summary>
        private AttackConfig PickAttack() {
            int turn = Context.Turn % 4;
            if(turn == 1) return _crush;
            if(turn == 3) return _nuke;
            // The pooled list goes back to its pool when the using block ends, after Random has
            // made its choice.
            using(PoolableList<AttackConfig>.Pool(out var candidates)) {
                TryAdd(_missiles, candidates);
                TryAdd(_laser, candidates);
                return candidates.Random();
            }
        }

        private void Pick(AttackConfig pick) {
            var id = pick.weapon.UniqueId;
            // Every pick goes into the history, crush and nuke included, so they also count when
            // TryAdd checks for repeats.
            Context.saveableData.p1Attack.randomPicks.Add(id);
            Context.saveableData.latestWeaponPick = id;
        }

        private void TryAdd(AttackConfig config, List<AttackConfig> candidates) {
            // Only the newest ids are kept. With a cap of 2, the history [laser, missiles,
            // missiles] becomes [missiles, missiles].
            var picks = Context.saveableData.p1Attack.randomPicks;
            while(picks.Count > _maxIdenticalConsecutiveRandomPicks) picks.RemoveAt(0);
            // With no history yet, every config is allowed.
            if(picks.Count == 0) {
                candidates.Add(config);
                return;
            }
            // A config is added as soon as one kept id differs from it. It is left out only when
            // every kept id is its own, so [missiles, missiles] excludes missiles but keeps laser.
            foreach(var id in picks) {
                if(!config.Match(id)) {
                    candidates.Add(config);
                    return;
                }
            }
        }

        /// <summary>
        /// Drops the pending pick and its hits, then prepares again, which records one more pick in
        /// the history.
        /// </summary>
        public override IEnumerator Repick() {
            yield return CleanAttack();
            yield return Prepare();
        }

        public override IEnumerator CleanAttack() {
            // Without a saved pick, Perform returns null until the next Prepare.
            Context.saveableData.latestWeaponPick = null;
            yield return CleanDelayedHits();
        }

        private IEnumerator CleanDelayedHits() {
            Context.ClearDelayedHits();
            // Resetting this to 0 makes TryGetNukeCancelThreshold report no threshold while
            // cancelling is enabled.
            Context.saveableData.p1Attack.hpBeforeNuke = 0;
            Context.RemoveStatus(_missiles.status);
            Context.RemoveStatus(_nuke.status);
            // Redraws so that the cleared hits disappear from the map view.
            Context.Graph.RedrawView();
            yield return null;
        }

        /// <summary>
        /// Lists the four attacks under display names with their prepare and perform routines.
        /// These pairs bypass PickAttack, Pick and the saved pick.
        /// </summary>
        public override void FillAttacks(List<SAttackChoice> attacks) {
            attacks.Add(new SAttackChoice("Crush", CrushPrepare, CrushPerform));
            attacks.Add(new SAttackChoice("Nuke", NukePrepare, NukePerform));
            attacks.Add(new SAttackChoice("Missiles", MissilesPrepare, MissilesPerform));
            attacks.Add(new SAttackChoice("Laser", LaserPrepare, LaserPerform));
        }

        /// <summary>
        /// The caller owns the returned pool handle and must dispose it, which gives the room list
        /// back; the list is valid only until then.
        /// </summary>
        private PoolableList<TacticMapRoom> PoolRooms(ERoomFilter filter, out List<TacticMapRoom> rooms) {
            var pool = PoolableList<TacticMapRoom>.Pool(out rooms);
            var roomsContext = Context.Graph.RevealedRoomsContext.RevealedRooms;
            // Indexing starts at 3, so the first three revealed rooms are never candidates,
            // whatever the filter.
            for(int i = 3; i < roomsContext.Count; i++) {
                var room = roomsContext[i];
                if(Match(room, filter)) rooms.Add(room);
            }
            return pool;
        }

        private bool Match(TacticMapRoom room, ERoomFilter filter) {
            switch(filter) {
                case ERoomFilter.InFrontOfJK: return InFrontOfJK(room);
                case ERoomFilter.NotInFrontOfJK: return !InFrontOfJK(room);
                default: return true;
            }
        }

        /// <summary>
        /// A room counts as in front when its nodes include the boss's closest neighbour to the
        /// left.
        /// </summary>
        private bool InFrontOfJK(TacticMapRoom room) {
            using(room.PoolNodes(out var nodes)) {
                var nextNode = Context.GetClosestNeighbour(EDirection.Left);
                return nodes.Contains(nextNode);
            }
        }

        /// <summary>
        /// Fills hits one room at a time and appends each room's hits to the caller's list; entries
        /// already in that list are kept.
        /// </summary>
        private IEnumerator FillHitsOnRooms(ERoomFilter filter, int hitsPerRoom, WeaponSheet weapon, List<DelayedHit> hits) {
            using(PoolRooms(filter, out var rooms)) {
                foreach(var room in rooms) {
                    using(PoolableList<DelayedHit>.Pool(out var roomHits)) {
                        yield return FillHits(weapon, hitsPerRoom, room, roomHits).ForeachTime(Time.deltaTime);
                        hits.AddRangeNotNullNoDuplicate(roomHits);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the filter overload, but over all targettable rooms minus one; NukePrepare
        /// passes the nuked room here.
        /// </summary>
        private IEnumerator FillHitsOnRooms(TacticMapRoom exclude, int hitsPerRoom, WeaponSheet weapon, List<DelayedHit> hits) {
            using(PoolRooms(ERoomFilter.AllTargettable, out var rooms)) {
                rooms.Remove(exclude);
                foreach(var room in rooms) {
                    using(PoolableList<DelayedHit>.Pool(out var roomHits)) {
                        yield return FillHits(weapon, hitsPerRoom, room, roomHits).ForeachTime(Time.deltaTime);
                        hits.AddRangeNotNullNoDuplicate(roomHits);
                    }
                }
            }
        }

        /// <summary>
        /// Passes the room's nodes to BossAttackHelper.FillHits, asking for hitsPerRoom hits of the
        /// weapon, which are written into hits.
        /// </summary>
        private IEnumerator FillHits(WeaponSheet weapon, int hitsPerRoom, TacticMapRoom room, List<DelayedHit> hits) {
            using(room.PoolNodes(out var nodes)) {
                using(PoolableList<DelayedHit>.Pool(out var poolHits)) {
                    using(nodes.Pool(out var candidates)) {
                        yield return BossAttackHelper.FillHits(Context, weapon, hitsPerRoom, nodes, hits);
                    }
                }
            }
        }

        /// <summary>
        /// Stores in saved data the id of the room that holds the boss's current node.
        /// </summary>
        private void SaveRoomToDropFrom() {
            var room = Context.Graph.GetNodeRoom(Context.CurrentNode);
            Context.saveableData.p1Attack.roomToDropFromId = room.Id;
        }

        public IEnumerator CrushPrepare() {
            yield return CleanDelayedHits();
            // The crush target is never the room in front of the boss. CrushPerform drops the
            // pivot room into lava, so the announced room is the one that falls.
            var target = GetCrushTarget(out var targetRoom);
            // A single crush hit is announced after the view tilts toward the target room.
            var hit = Context.GetDelayedHit(_crush.weapon, target);
            yield return Context.flow.Tilt(targetRoom);
            yield return Context.delayedHits.AnnounceDelayedHit(hit);
            var reaction = Context.margaretReactions.Crush;
            yield return Context.MargaretReaction(reaction);
        }

        public IEnumerator CrushPerform() {
            using(Context.PoolDelayedHits(_crush.weapon, out var hits)) {
                using(PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
                    // The first pending crush hit's pivot names the room to drop. It must be read
                    // before CleanDelayedHits removes the hits.
                    var pivot = hits.SafeGet(0).pivot;
                    var crushedRoom = Context.Graph.GetNodeRoom(pivot);
                    yield return CleanDelayedHits();
                    yield return Context.controller.P1Move.MoveInFrontOf(crushedRoom);
                    // The room the boss stands in is saved after the move in front of the
                    // crushed room, so that later code can tell which room to drop from.
                    SaveRoomToDropFrom();
                    Context.PlayCurrentPosition(_crush.sfx);
                    // The animation and the lava effect run as parallel routines while the drop
                    // proceeds; WaitForRoutines then waits for both to finish.
                    Context.PlayAnim(_crush.anim).StartAndAddRoutine(routines);
                    yield return Tick.WaitForFrames(_crush.dropDelay);
                    Context.Play(_crush.lavaRoomFx).StartAndAddRoutine(routines);
                    yield return Context.jkP2Controller.MoveModule.DropRoomInLava(crushedRoom, true);
                    yield return routines.WaitForRoutines();
                    // Set after every crush, just as NukePrepare sets it when the nuke is
                    // announced.
                    Context.saveableData.p1Move.cancelled = true;
                }
            }
        }

        /// <summary>
        /// Draws a random room from those not in front of the boss and returns that room's focus
        /// node as the hit target.
        /// </summary>
        private Node GetCrushTarget(out TacticMapRoom room) {
            using(PoolRooms(ERoomFilter.NotInFrontOfJK, out var candidates)) {
                room = candidates.Random();
                return room.GetFocusNode(Context.Graph);
            }
        }

        public IEnumerator NukePrepare() {
            yield return CleanDelayedHits();
            // The nuked room is chosen the same way as a crush target. TryCancelNuke relies on
            // this when it re-announces the pivot as a crush.
            var roomNode = GetCrushTarget(out var nukedRoom);
            var nuke = Context.GetDelayedHit(_nuke.destroyRoomWeapon, roomNode);
            Context.saveableData.p1Move.cancelled = true;
            // Health at announce time. TryCancelNuke and TryGetNukeCancelThreshold measure damage
            // taken from this value.
            Context.saveableData.p1Attack.hpBeforeNuke = Context.instance.HealthPoints;
            Context.PlayCurrentPosition(_nuke.beginSfx);
            yield return Context.PlayAnim(_nuke.beginAnim, _nuke.loopAnim);
            yield return Context.flow.Tilt(nukedRoom);
            using(PoolableList<DelayedHit>.Pool(out var hits)) {
                using(Context.GetStatusHits(_nuke.statusWeapon,
                                            _nuke.status,
                                            _nuke.statusHitsCount,
                                            out var statusHits)) {
                    // The destroy hit goes in first, then the status hits, then explosion hits on
                    // every other room; all are announced together.
                    hits.Add(nuke);
                    hits.AddRange(statusHits);
                    yield return FillHitsOnRooms(nukedRoom, _nuke.hitsPerRoom, _nuke.weapon, hits);
                    yield return Context.delayedHits.AnnounceDelayedHits(hits);
                }
            }
            Context.instance.TryCallUpdateCallbackOrDelay();
            var reaction = Context.margaretReactions.Nuke;
            yield return Context.MargaretReaction(reaction);
        }

        public IEnumerator NukePerform() {
            // With no pending nuke hits, for example after a cancel, there is nothing to perform.
            if(!Context.HasDelayedHits(_nuke.weapon)) yield break;
            using(PoolNukes(out var attacks)) {
                using(PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
                    using(attacks.PoolAoeNodes(out var aoe)) {
                        // PoolNukes puts destroy attacks first, so the first attack's pivot room
                        // is the nuked room.
                        var origin = attacks.SafeGet(0).GetPivotRoom();
                        using(origin.PoolNodes(out var originNodes)) {
                            using(Context.Graph.PoolUnitsOnNodes(originNodes, out _)) {
                                // The attacks and the area were read into the pools above, so
                                // clearing the delayed hits here does not lose them.
                                yield return CleanDelayedHits();
                                yield return Context.controller.P1Move.MoveInFrontOf(origin);
                                Context.PlayCurrentPosition(_nuke.attackSfx);
                                var attackAnim = Context.PlayAnim(_nuke.attackAnim, "idle").StartCoroutine();
                                yield return Tick.WaitForFrames(_nuke.framesBeforeFire);
                                Context.flow.Camera.Focus(aoe.Barycentre(), true);
                                // The lava kill effect on the nuked room and each attack run as
                                // parallel routines, with a random frame delay between launches.
                                Context.jkP2Controller.MoveModule.RoomLavaFxKillAll(origin, true).StartAndAddRoutine(routines);
                                foreach(var attack in attacks) {
                                    attack.IgnoreCameraFocus = true;
                                    Context.attackManager.Attack(attack).StartAndAddRoutine(routines);
                                    yield return Tick.WaitForFrames(RandomHelper.RandomRange(_nuke.randomAttackDelay, true));
                                }
                                yield return routines.WaitForRoutines();
                                // Post-processing starts only after every attack routine has
                                // finished.
                                foreach(var attack in attacks) {
                                    yield return Context.attackPostProcess.PostProcess(attack);
                                }
                                yield return attackAnim;
                                attacks.FreeAndClear();
                                // Records the room the boss now stands in, after its move in front
                                // of the nuked room. The bodies in the nuked room are then
                                // replaced and the room is removed.
                                SaveRoomToDropFrom();
                                yield return BossAttackHelper.ReplaceBodies(Context, originNodes);
                                Context.flow.RemoveRoom(origin, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels once the damage taken since NukePrepare reaches the requirement. With
        /// hpBeforeNuke 50 and 10 required, health 42 gives 8 and the method returns; health 40
        /// gives 10 and the nuke is cancelled.
        /// </summary>
        public IEnumerator TryCancelNuke() {
            if(!Context.HasDelayedHits(_nuke.weapon)
               || _nuke.requiredDamageToCancel <= 0) yield break;
            if(Context.saveableData.p1Attack.hpBeforeNuke - Context.instance.HealthPoints
                < _nuke.requiredDamageToCancel) yield break;
            // The pivot is read before CleanAttack clears the delayed hits.
            Context.TryGetFirstHitPivot(_nuke.destroyRoomWeapon, out var pivot);
            yield return Context.Focus();
            yield return Context.PlayAnim(_nuke.cancelAnim, "idle");
            yield return CleanAttack();
            if(pivot == null) yield break;
            // Restore crush attack
            Context.saveableData.latestWeaponPick = _crush.weapon.UniqueId;
            var crush = Context.GetDelayedHit(_crush.weapon, pivot);
            yield return Context.delayedHits.AnnounceDelayedHit(crush);
        }

        /// <summary>
        /// Gives the health at or below which the nuke cancels, e.g. hpBeforeNuke 50 with 10
        /// required gives 40. It returns false with -1 for another boss, with no pending nuke, with
        /// cancelling disabled, or when hpBeforeNuke is not above the requirement, e.g. 10 with 10
        /// required.
        /// </summary>
        public bool TryGetNukeCancelThreshold(BossInstance boss, out int threshold) {
            if(Context == null || boss.IsNull() || Context.instance != boss
               || !Context.HasDelayedHits(_nuke.weapon)
               || _nuke.requiredDamageToCancel <= 0
               || Context.saveableData.p1Attack.hpBeforeNuke <= _nuke.requiredDamageToCancel) {
                threshold = -1;
                return false;
            }
            int hpCost = _nuke.requiredDamageToCancel;
            int hp = Context.saveableData.p1Attack.hpBeforeNuke;
            threshold = hp - hpCost;
            return true;
        }

        /// <summary>
        /// Collects the pending attacks for the three nuke weapons into one list: destroy first,
        /// then explosions, then status. The caller disposes the returned handle.
        /// </summary>
        private PoolableList<AttackContext> PoolNukes(out List<AttackContext> attacks) {
            var pool = PoolableList<AttackContext>.Pool(out attacks);
            using(Context.PoolAttacks(_nuke.destroyRoomWeapon, out var destroy)) {
                using(Context.PoolAttacks(_nuke.weapon, out var explosion)) {
                    using(Context.PoolAttacks(_nuke.statusWeapon, out var status)) {
                        attacks.AddRange(destroy);
                        attacks.AddRange(explosion);
                        attacks.AddRange(status);
                    }
                }
            }
            return pool;
        }

        /// <summary>
        /// Status hits and missile hits on all targettable rooms share one list and are announced
        /// together.
        /// </summary>
        public IEnumerator MissilesPrepare() {
            yield return CleanDelayedHits();
            using(Context.GetStatusHits(_missiles.weapon,
                                        _missiles.status,
                                        _missiles.statusHitsCount,
                                        out var statusHits)) {
                yield return FillHitsOnRooms(ERoomFilter.AllTargettable, _missiles.hitsPerRoom, _missiles.weapon, statusHits);
                yield return Context.delayedHits.AnnounceDelayedHits(statusHits);
            }
        }

        private void PlayMissilesEndSfx() {
            Context.PlayCurrentPosition(_missiles.endSfx);
        }

        public IEnumerator MissilesPerform() {
            using(Context.PoolAttacks(_missiles.weapon, out var attacks)) {
                using(PoolableExtensions.Pool(_missiles.fxs, out var fxsPool)) {
                    using(PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
                        // The shared context gets the boss's dummy character as user and the
                        // current map before any launch.
                        _missiles.Context.SetUser(Context.instance.DummyCharacter);
                        _missiles.Context.tacticMap = Context.Graph;
                        yield return CleanDelayedHits();
                        Context.instance.JkView.CancelLoop();
                        Context.PlayCurrentPosition(_missiles.beginSfx);
                        yield return Context.PlayAnim(_missiles.beginAnim);
                        WaitForRentetorCoroutine launchAnimRoutine = null;
                        foreach(var attack in attacks) {
                            // Refilling only when empty means each effect is used once, in random
                            // order, before any repeats.
                            if(fxsPool.IsNullOrEmpty()) fxsPool.AddRange(_missiles.fxs);
                            var fxHandle = fxsPool.PopRandom();
                            using(var fx = Context.GetFx(fxHandle)) {
                                fx.sortingLayer = _missiles.sortingLayer;
                                fx.sortingOrder = _missiles.sortingOrder;
                                attack.IgnoreCameraFocus = true;
                                FxPlayer.Play(fx).StartCoroutine();
                                // Each launch stops the previous launch animation and starts it
                                // again, so it replays once per missile.
                                launchAnimRoutine.SafeStopIfRunning();
                                Context.PlayCurrentPosition(_missiles.attackSfx);
                                launchAnimRoutine = Context.PlayAnim(_missiles.attackAnim).StartCoroutine();
                                yield return Tick.WaitForFrames(_missiles.framesBeforeFire);
                            }
                        }
                        // The end sound and end animation are chained after the final launch
                        // animation and run alongside the impacts.
                        launchAnimRoutine.Append(new Action(PlayMissilesEndSfx))
                                         .Append(Context.PlayAnim(_missiles.endAnim, "idle"))
                                         .StartAndAddRoutine(routines);
                        // Impacts start only after every launch, each one after its own random
                        // frame delay.
                        foreach(var attack in attacks) {
                            var time = RandomHelper.RandomRange(_missiles.randomAttackDelay, true);
                            yield return Tick.WaitForFrames(time);
                            Context.attackManager.Attack(attack).StartAndAddRoutine(routines);
                        }
                        yield return routines.WaitForRoutines();
                        foreach(var attack in attacks) {
                            yield return Context.attackPostProcess.PostProcess(attack);
                        }
                        attacks.FreeAndClear();
                    }
                }
            }
        }

        public IEnumerator LaserPrepare() {
            yield return CleanDelayedHits();
            int randomRange = RandomHelper.RandomRange(_laser.range, true);
            Node aoeNode = Context.GetNeighbour(EDirection.Left, randomRange);
            // The hit is anchored at the farthest node upward from the chosen node. If there is no
            // such node, nothing is announced and LaserPerform ends at once.
            if(Context.Graph.GetFarthestAlignedNode(aoeNode, EDirection.Up, out Node aoeTop)) {
                DelayedHit hit = Context.GetDelayedHit(_laser.weapon, aoeTop);
                using(hit.nodes.Pool(out var nodes)) {
                    foreach(Node node in nodes) {
                        // Nodes holding an enemy-party unit are taken out of the announced area.
                        if(Context.enemyParty.ContainsNode(node, out _)) {
                            hit.nodes.Remove(node);
                        }
                    }
                }
                yield return Context.delayedHits.AnnounceDelayedHit(hit);
            }
        }

        public IEnumerator LaserPerform() {
            using(PoolableList<Node>.Pool(out var aoe)) {
                Node origin;
                using(Context.PoolDelayedHits(_laser.weapon, out var hits)) {
                    if(hits.IsNullOrEmpty()) yield break;
                    DelayedHit hit = hits.SafeGet(0);
                    // The area and pivot are copied out before the pool is released and before
                    // CleanDelayedHits clears the hits.
                    aoe.AddRange(hit.nodes);
                    origin = hit.pivot;
                }
                yield return CleanDelayedHits();
                // Fills the shared override list with the announced area for the duration of the
                // attack.
                _laser.overrideAoeNodes.GetValue.Synchronize(aoe);

                using(var attack = Context.GetAttack(_laser.weapon, origin)) {
                    attack.IgnoreCameraFocus = true;
                    var anim = Context.PlayAnim(_laser.anim).StartCoroutine();
                    Context.PlayCurrentPosition(_laser.sfx);
                    yield return Tick.WaitForFrames(_laser.framesBeforeFire);
                    Context.flow.Camera.Focus(attack.AoeContext.Nodes.Barycentre(), true);
                    // The effects run alongside the attack and are not awaited.
                    LaserFXs(aoe).StartCoroutine();
                    yield return Context.PerformAttack(attack);
                    _laser.overrideAoeNodes.GetValue.Clear();
                    yield return anim;
                }
            }
        }

        private IEnumerator LaserFXs(List<Node> aoe) {
            // Only the rightmost column of the area's bounds, xMax, gets effects. With 14 nodes in
            // that column and fxsCount 10, four random nodes are dropped.
            var bounds = aoe.GetBounds(false);
            var xMax = bounds.xMax;
            using(Context.Graph.ReadOnlyNodes().PoolNodesAt(SnapAxis.X, new Vector3Int(xMax, 0), out var nodesAt)) {
                using(PoolableList<WaitForRentetorCoroutine>.Pool(out var fxRoutines)) {
                    while(nodesAt.Count > _laser.fxsCount) nodesAt.PopRandom();
                    foreach(var node in nodesAt) {
                        // Each effect waits its own random frame delay, so the effects start
                        // staggered.
                        Tick.WaitForFrames(RandomHelper.RandomRange(_laser.randomFxDelay, true))
                            .Append(_laser.fx.Play(Context.Graph,
                                Context.instance.DummyCharacter,
                                node, false)).StartAndAddRoutine(fxRoutines);
                    }
                    yield return fxRoutines.WaitForRoutines();
                }
            }
        }
    }
}
