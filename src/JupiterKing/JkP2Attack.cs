/*
 * Runs the boss's second-phase attack cycle, in which one of four attacks is chosen, its delayed
 * hits are announced in a prepare step and then resolved in a perform step. Prepare picks by
 * config reference and stores the chosen weapon's id in the saveable data, and Perform later finds
 * the attack again by matching that stored id. Turns divisible by three force the nuke. Other
 * turns pick laser, lava kick or missiles at random, weighted by per-attack pick counters. Every
 * prepare and perform first clears the delayed hits and statuses of all four attacks, and the nuke
 * can be cancelled by damaging the boss enough between its prepare and perform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Rendering;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [Serializable]
    public class JkP2Attack : JkAttack
    {
        [SerializeField] private LavaKickConfig _lavaKick;
        [SerializeField] private NukeConfig     _nuke;
        [SerializeField] private MissilesConfig _missiles;
        [SerializeField] private LaserConfig    _laser;
        /// <summary>
        /// Base weight of each randomly picked attack; each earlier pick of that attack subtracts
        /// _pickWeightModifier from it. With 10 and 5, an attack picked 0, 1 or 2 times weighs 10,
        /// 5 or 0.
        /// </summary>
        [SerializeField] private int _attackWeight         = 10;
        [SerializeField] private int _pickWeightModifier   = 5;

        /// <summary>
        /// The pick is written to the saveable data before its prepare runs, so Perform,
        /// CleanAttack and Repick work from that id rather than from a field. The move module's
        /// delayed-hit setup runs only after the attack's own announcements.
        /// </summary>
        public override IEnumerator Prepare()
        {
            AttackConfig attack = PickAttack();
            Context.saveableData.latestWeaponPick = attack.weapon.UniqueId;
            yield return Prepare(attack);
            yield return Context.jkP2Controller.MoveModule.TrySetupDelayedHit();
        }

        /// <summary>
        /// Not an iterator, so the matching branch runs as soon as it is called and the chosen
        /// prepare iterator is returned unwrapped. Configs are compared by reference, and a config
        /// that matches none of the four gives null.
        /// </summary>
        private IEnumerator Prepare(AttackConfig attack)
        {
            if(attack == _lavaKick)
            {
                return LavaKickPrepare();
            }

            if(attack == _nuke)
            {
                return NukePrepare();
            }

            if(attack == _missiles)
            {
                return MissilesPrepare();
            }

            if(attack == _laser)
            {
                return LaserPrepare();
            }

            return null;
        }

        public override IEnumerator Perform()
        {
            yield return PerformAttack();
            yield return Context.jkP2Controller.MoveModule.TryMoveAttack();
        }

        /// <summary>
        /// Matches the stored weapon id against each config in a fixed order, so the first config
        /// whose weapon has that id wins. After CleanAttack the id is null and no config matches,
        /// so null is returned and nothing is performed.
        /// </summary>
        private IEnumerator PerformAttack()
        {
            string pick = Context.saveableData.latestWeaponPick;
            if(_lavaKick.Match(pick))
            {
                return LavaKickPerform();
            }

            if(_nuke.Match(pick))
            {
                return NukePerform();
            }

            if(_missiles.Match(pick))
            {
                return MissilesPerform();
            }

            if(_laser.Match(pick))
            {
                return LaserPerform();
            }

            return null;
        }

        private AttackConfig PickAttack()
        {
            // Turn 3 or 6 returns the nuke without touching the pick counters. Turn 0 also passes
            // this test.
            if(Context.Turn % 3 == 0)
            {
                return _nuke;
            }

            // Both pooled collections go back to their pools when the block ends. The returned
            // choice is one of the config fields, so it stays valid afterwards.
            using(PoolableList<AttackConfig>.Pool(out List<AttackConfig> choices))
            using(PoolWeights(out var weights))
            {
                choices.Add(_laser);
                choices.Add(_lavaKick);
                choices.Add(_missiles);

                // The weights have already been computed by PoolWeights, including any counter
                // reset, before this pick increments a counter. Example: counters laser 1, lava
                // kick 0, missiles 0 give weights 5, 10 and 10.
                AttackConfig choice = choices.Random(config => weights[config]);
                Rentetor.MetalSlug.TacticMap.JkP2Attack pickData = Context.saveableData.p2Attack;
                
                if(choice == _laser)
                {
                    ++pickData.laserPicks;
                }
                else if(choice == _lavaKick)
                {
                    ++pickData.lavaKickPicks;
                }
                else if(choice == _missiles)
                {
                    ++pickData.missilesPicks;
                }

                return choice;
            }
        }

        /// <summary>
        /// Clears the current pick and every pending hit, then runs the whole Prepare again. That
        /// includes a fresh random pick, which can return the same attack, and the move module
        /// setup.
        /// </summary>
        public override IEnumerator Repick()
        { 
            yield return CleanAttack();
            yield return Prepare();
        }

        /// <summary>
        /// Nulling the stored pick makes a later Perform match no attack.
        /// </summary>
        public override IEnumerator CleanAttack()
        {
            Context.saveableData.latestWeaponPick = null;
            yield return CleanDelayedHits();
        }

        /// <summary>
        /// Clears the hits of every attack's weapons, not only the active one, so any prepare
        /// starts from an empty board. Resetting hpBeforeNuke to 0 makes TryGetNukeCancelThreshold
        /// return false whenever requiredDamageToCancel is positive.
        /// </summary>
        private IEnumerator CleanDelayedHits()
        { 
            Context.ClearDelayedHits(_lavaKick.weapon);
            Context.ClearDelayedHits(_nuke.weapon);
            Context.ClearDelayedHits(_missiles.weapon);
            Context.ClearDelayedHits(_laser.weapon);
            Context.ClearDelayedHits(_laser.statusWeapon);
            Context.saveableData.p2Attack.hpBeforeNuke = 0;
            Context.RemoveStatus(_nuke.status);
            Context.RemoveStatus(_laser.status);
            Context.Graph.RedrawView();
            yield return null;
        }

        /// <summary>
        /// The caller owns the returned pool handle and must dispose it. The counters reset only
        /// once all three attacks have been picked at least once. For example, counts 2, 1, 1 reset
        /// to 0, 0, 0, so all three weights become _attackWeight again.
        /// </summary>
        private PoolableDictionary<AttackConfig, float> PoolWeights(out Dictionary<AttackConfig, float> weights)
        {
            PoolableDictionary<AttackConfig, float> pool = PoolableDictionary<AttackConfig, float>.Pool(out weights);
            Rentetor.MetalSlug.TacticMap.JkP2Attack pickData = Context.saveableData.p2Attack;
            if(pickData.laserPicks > 0 && pickData.lavaKickPicks > 0 && pickData.missilesPicks > 0)
            {
                pickData.laserPicks = 0;
                pickData.lavaKickPicks = 0;
                pickData.missilesPicks = 0;
            }

            weights[_laser] = _attackWeight - pickData.laserPicks * _pickWeightModifier;
            weights[_lavaKick] = _attackWeight - pickData.lavaKickPicks * _pickWeightModifier;
            weights[_missiles] = _attackWeight - pickData.missilesPicks * _pickWeightModifier;
            return pool;
        }

        /// <summary>
        /// Exposes each attack's prepare and perform pair by name, bypassing PickAttack and the
        /// stored pick. Each perform exits early if no hits of its weapon are pending.
        /// </summary>
        public override void FillAttacks(List<SAttackChoice> attacks)
        {
            attacks.Add(new SAttackChoice("Lava Kick", LavaKickPrepare, LavaKickPerform));
            attacks.Add(new SAttackChoice("Nuke",  NukePrepare, NukePerform));
            attacks.Add(new SAttackChoice("Missiles",  MissilesPrepare, MissilesPerform));
            attacks.Add(new SAttackChoice("Laser", LaserPrepare, LaserPerform));
        }
        
        /// <summary>
        /// Hits from every revealed room that is not lava are added to the same list, so the caller
        /// gets one combined list to announce. Rooms are read by index with SafeGet while the loop
        /// yields between rooms.
        /// </summary>
        private IEnumerator FillHits(WeaponSheet weapon, int hitsPerLine, List<DelayedHit> hits)
        {
            List<TacticMapRoom> rooms = Context.Graph.RevealedRoomsContext.RevealedRooms;
            for(int i = 0; i < rooms.Count; ++i)
            {
                TacticMapRoom room = rooms.SafeGet(i);
                if(Context.jkP2Controller.MoveModule.IsLava(room))
                {
                    continue;
                }

                using(room.PoolNodes(out var nodes))
                {
                    yield return BossAttackHelper.FillHits(Context,
                    weapon, 
                    hitsPerLine, 
                    nodes,
                    hits).ForeachTime(Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// The hits are announced inside the using block, before the pooled list goes back to its
        /// pool.
        /// </summary>
        public IEnumerator LavaKickPrepare()
        {
            yield return CleanDelayedHits();
            
            using(PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits))
            {
                yield return FillHits(_lavaKick.weapon, _lavaKick.hitsPerLine, hits);
                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        /// <summary>
        /// The attack contexts are built from the pending delayed hits, so PoolAttacks has to run
        /// before CleanDelayedHits clears them. Attacks start one after another, separated by a
        /// delay drawn from randomAttackDelay, and run concurrently. Post-processing starts only
        /// after every attack routine has finished, then it waits for the stomp animation and frees
        /// the contexts.
        /// </summary>
        public IEnumerator LavaKickPerform()
        {
            if(!Context.HasDelayedHits(_lavaKick.weapon))
            {
                yield break;
            }

            using(Context.PoolAttacks(_lavaKick.weapon, out List<AttackContext> attacks))
            using(PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> coroutines))
            using(attacks.PoolAoeNodes(out List<Node> nodes))
            {
                yield return CleanDelayedHits();
                Context.PlayCurrentPosition(_lavaKick.sfx);
                // Runs alongside the attacks rather than being awaited here; it is awaited near
                // the end.
                WaitForRentetorCoroutine attackAnim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_lavaKick.attackAnim, "idle"));

                yield return Tick.WaitForFrames(_lavaKick.framesBeforeFire);

                Context.flow.Camera.Focus(nodes.Barycentre(), true);
                foreach(AttackContext attack in attacks)
                { 
                    // The camera is focused once on the barycentre of all area nodes, so each
                    // individual attack skips its own focus.
                    attack.IgnoreCameraFocus = true;
                    CoroutineHelper.StartAndAddRoutine(Context.attackManager.Attack(attack), coroutines);
                    int delay = RandomHelper.RandomRange(_lavaKick.randomAttackDelay, true);
                    yield return Tick.WaitForFrames(delay);
                }

                yield return CoroutineHelper.WaitForRoutines(coroutines);

                foreach(AttackContext attack in attacks)
                { 
                    yield return Context.attackPostProcess.PostProcess(attack);
                }

                yield return attackAnim;
                attacks.FreeAndClear();
            }
        }

        /// <summary>
        /// CleanDelayedHits zeroes hpBeforeNuke, so the boss's current HP is recorded after it.
        /// That recorded HP is the reference that TryCancelNuke and TryGetNukeCancelThreshold
        /// measure damage against. The begin animation hands over to the loop animation, which
        /// keeps playing until the perform or a cancel.
        /// </summary>
        public IEnumerator NukePrepare()
        {
            yield return CleanDelayedHits();

            using(Context.GetStatusHits(_nuke.weapon, _nuke.status, _nuke.statusHitsCount, out List<DelayedHit> hits))
            {
                Context.saveableData.p2Attack.hpBeforeNuke = Context.jkP2.HealthPoints;
                Context.PlayCurrentPosition(_nuke.beginSfx);
                yield return Context.PlayAnim(_nuke.beginAnim, _nuke.loopAnim);
                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }

            Context.jkP2.TryCallUpdateCallbackOrDelay();

            BossMargaretReaction reaction = Context.margaretReactions.Nuke;
            yield return Context.MargaretReaction(reaction);
        }

        /// <summary>
        /// Unlike the lava kick, the nuke's attacks are performed one at a time, each awaited
        /// before the next starts.
        /// </summary>
        public IEnumerator NukePerform()
        {
            if(!Context.HasDelayedHits(_nuke.weapon))
            {
                yield break;
            }

            using(Context.PoolAttacks(_nuke.weapon, out List<AttackContext> attacks))
            using(attacks.PoolAoeNodes(out List<Node> nodes))
            {
                yield return CleanDelayedHits();
                Context.PlayCurrentPosition(_nuke.attackSfx);
                WaitForRentetorCoroutine attackAnim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_nuke.attackAnim, "idle"));

                yield return Tick.WaitForFrames(_nuke.framesBeforeFire);

                Context.flow.Camera.Focus(nodes.Barycentre(), true);
                foreach(AttackContext attack in attacks)
                { 
                    yield return Context.PerformAttack(attack);
                }

                yield return attackAnim;
                attacks.FreeAndClear();
            }
        }

        /// <summary>
        /// Cancellation is skipped when no nuke hits are pending or when requiredDamageToCancel is
        /// zero or less. Example: hpBeforeNuke 50 and required 10 means HP 40 or lower cancels.
        /// CleanAttack then clears the stored pick, so the next Perform does nothing.
        /// </summary>
        public IEnumerator TryCancelNuke()
        {
            if(!Context.HasDelayedHits(_nuke.weapon) || _nuke.requiredDamageToCancel <= 0)
            {
                yield break;
            }
            if(Context.saveableData.p2Attack.hpBeforeNuke - Context.jkP2.HealthPoints >= _nuke.requiredDamageToCancel)
            {
                yield return CleanAttack();
                yield return Context.Focus();
            }
        }

        /// <summary>
        /// Gives the HP at or below which TryCancelNuke cancels: 50 before the nuke with 10
        /// required gives 40. It returns false with -1 when the context or boss does not match, no
        /// nuke is pending, cancelling is disabled, or hpBeforeNuke is not above the required
        /// damage, where the threshold would be zero or less.
        /// </summary>
        public bool TryGetNukeCancelThreshold(BossInstance boss, out int threshold)
        {
            if(Context == null || boss.IsNull() || Context.jkP2 != boss
            || !Context.HasDelayedHits(_nuke.weapon) || _nuke.requiredDamageToCancel <= 0
            || Context.saveableData.p2Attack.hpBeforeNuke <= _nuke.requiredDamageToCancel)
            {
                threshold = -1;
                return false;
            }
            int requiredDamage = _nuke.requiredDamageToCancel;
            int hpBeforeNuke = Context.saveableData.p2Attack.hpBeforeNuke;
            threshold =  hpBeforeNuke - requiredDamage;
            return true;
        }

        /// <summary>
        /// Same flow as LavaKickPrepare, using the missile weapon and its hits per line.
        /// </summary>
        public IEnumerator MissilesPrepare()
        {
            yield return CleanDelayedHits();
            using(PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits))
            {
                yield return FillHits(_missiles.weapon, _missiles.hitsPerLine, hits);
                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }
        }

        /// <summary>
        /// As in the other performs, the attacks are pooled from the pending hits before
        /// CleanDelayedHits clears them. The shared special-action context gets the boss dummy as
        /// its user and the current graph before any missile effect plays.
        /// </summary>
        public IEnumerator MissilesPerform()
        {
            if(!Context.HasDelayedHits(_missiles.weapon))
            {
                yield break;
            }

            using(Context.PoolAttacks(_missiles.weapon, out List<AttackContext> attacks))
            using(attacks.PoolAoeNodes(out List<Node> nodes))
            using(_missiles.fxs.Pool(out List<FxHandle> fxsPool))
            using(PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> coroutines))
            {
                _missiles.Context.SetUser(Context.GetDummy());
                _missiles.Context.tacticMap = Context.Graph;
                yield return CleanDelayedHits();
                Context.jkP2.JkView.CancelLoop();
                Context.PlayCurrentPosition(_missiles.beginSfx);
                yield return Context.PlayAnim(_missiles.beginAnim);
                WaitForRentetorCoroutine launchAnim = null;
                foreach(AttackContext attack in attacks)
                { 
                    // The effect list is refilled from the configured list whenever it runs empty,
                    // so effects are drawn in rounds as the attacks outnumber them.
                    if(fxsPool.IsNullOrEmpty())
                    {
                        fxsPool.AddRange(_missiles.fxs);
                    }

                    FxHandle missilesFx = fxsPool.PopRandom();
                    using(FxConfig missilesConfig = Context.GetFx(missilesFx))
                    {
                        missilesConfig.worldPos += _missiles.fxOffset.ToVector3();
                        attack.IgnoreCameraFocus = true;
                        CoroutineHelper.StartCoroutine(FxPlayer.Play(missilesConfig));

                        // Each launch stops the previous launch animation before starting a new
                        // one, so only the last launch animation is left for the end chain.
                        CoroutineHelper.SafeStopIfRunning(launchAnim);
                        Context.PlayCurrentPosition(_missiles.attackSfx);
                        launchAnim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_missiles.attackAnim));
                        yield return Tick.WaitForFrames(_missiles.framesBeforeFire);
                    }
                }

                void MissilesEnd() => Context.PlayCurrentPosition(_missiles.endSfx);
                // The end sound and end anim are chained after the last attack anim. launchAnim
                // would still be null here if the attack list were empty.
                CoroutineHelper.StartAndAddRoutine(launchAnim.Append(MissilesEnd).Append(Context.PlayAnim(_missiles.endAnim, "idle")), coroutines);
                Context.flow.Camera.Focus(nodes.Barycentre(), true);
                // Unlike the other performs, the contexts here are freed by PerformAndFreeAttacks,
                // which also applies the random delay and the impact effect.
                yield return Context.PerformAndFreeAttacks(attacks, _missiles.randomAttackDelay, _missiles.impact);
            }
        }

        /// <summary>
        /// Two separate announcements are made: first the laser's column hits, then the status
        /// weapon's hits.
        /// </summary>
        public IEnumerator LaserPrepare()
        {
            yield return CleanDelayedHits();

            using(PoolLaserColumnHits(out List<DelayedHit> hits))
            {
                yield return Context.delayedHits.AnnounceDelayedHits(hits);
            }

            using(Context.GetStatusHits(_laser.statusWeapon, _laser.status, _laser.statusHitsCount, out List<DelayedHit> statusHits))
            {
                yield return Context.delayedHits.AnnounceDelayedHits(statusHits);
            }
        }

        /// <summary>
        /// Attacks of both the laser and its status weapon are pooled only to collect their area
        /// nodes, and the contexts are freed at once. A single main attack at the first node is
        /// then performed while aoeOverride holds the collected nodes, and aoeOverride is cleared
        /// after the attack. One laser effect plays per node.
        /// </summary>
        public IEnumerator LaserPerform()
        {
            if(!Context.HasDelayedHits(_laser.weapon))
            {
                yield break;
            }

            using(PoolLaserAttacks(out List<AttackContext> attacks))
            using(PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> coroutines))
            using(attacks.PoolAoeNodes(out List<Node> nodes))
            {
                attacks.FreeAndClear();
                yield return CleanDelayedHits();
                _laser.aoeOverride.GetValue.Synchronize(nodes);
                Node firstNode = nodes.SafeGet(0);
                using(AttackContext mainAttack = Context.GetAttack(_laser.weapon, firstNode))
                {
                    mainAttack.IgnoreCameraFocus = true;
                    CoroutineHelper.StartCoroutine(Context.PlayAnim(_laser.anim));
                    Context.PlayCurrentPosition(_laser.sfx);
                    yield return Tick.WaitForFrames(_laser.framesBeforeFire);

                    Context.flow.Camera.Focus(nodes.Barycentre(), true);
                    foreach(Node node in nodes)
                    {
                        CoroutineHelper.StartCoroutine(_laser.fx.Play(Context.Graph, Context.GetBoss().DummyCharacter, node));
                    }

                    yield return Context.PerformAttack(mainAttack);

                    _laser.aoeOverride.Clear();
                }
            }
        }

        /// <summary>
        /// The usings are evaluated in order, so GetBounds fills bounds before the coordinate range
        /// below is built from it. The candidate nodes are shuffled, each gets a delayed hit scored
        /// by BossAttackHelper.Maluses, and the list is sorted by that score. Only the first
        /// columnsHitCount hits are kept.
        /// </summary>
        private PoolableList<DelayedHit> PoolLaserColumnHits(out List<DelayedHit> hits)
        {
            BoundsInt bounds = default;
            var pool = PoolableList<DelayedHit>.Pool(out hits);
            using(Context.GetBoss().PoolNodes(Context.Graph, out List<Node> bossNodes))
            using(bossNodes.GetBounds(ref bounds))
            using(Context.Graph.PoolNodesCoordinatesRange(new Vector2Int(bounds.xMin - 1, bounds.xMin - 1), new Vector2Int(bounds.yMin, bounds.yMax), out List<Node> nodes))
            using(PoolableDictionary<DelayedHit, int>.Pool(out Dictionary<DelayedHit, int> maluses))
            {
                nodes.Shuffle();
                foreach(Node node in nodes)
                {
                    DelayedHit hit = Context.GetDelayedHit(_laser.weapon, node);
                    hits.Add(hit);
                    maluses[hit] = BossAttackHelper.Maluses(Context, hit);
                }

                hits.Sort(maluses, true);
                // Trims from the end so earlier indices stay valid. With 5 hits and
                // columnsHitCount 2, indices 4, 3 and 2 are freed and removed. With fewer hits
                // than the count, nothing is removed.
                for(int i = hits.Count - 1; i >= _laser.columnsHitCount; --i)
                {
                    hits[i].Free();
                    hits.RemoveAt(i);
                }
            }

            return pool;
        }

        /// <summary>
        /// The returned handle owns the laser weapon's list. Status attacks are copied into it, and
        /// their own pooled list is released right away.
        /// </summary>
        private PoolableList<AttackContext> PoolLaserAttacks(out List<AttackContext> attacks)
        {
            var pool = Context.PoolAttacks(_laser.weapon, out attacks);
            using(Context.PoolAttacks(_laser.statusWeapon, out List<AttackContext> statusAttacks))
            {
                attacks.AddRange(statusAttacks);
            }
            
            return pool;
        }

        /// <summary>
        /// Match compares weapon ids; a config without a weapon never matches, not even a null id.
        /// </summary>
        [Serializable]
        public abstract class AttackConfig
        {
            public WeaponSheet weapon;
            public bool Match(string weaponId)
            {
                return weapon.IsNotNull() && weapon.UniqueId == weaponId;
            }
        }

        [Serializable]
        public class  LavaKickConfig : AttackConfig
        {
            public int           hitsPerLine = 3;
            public Vector2Int    randomAttackDelay;
            public AudioEvent    sfx;
            [Header("Anims")]
            public int           framesBeforeFire = 25;
            public string        attackAnim = "stompLeft";
        }

        [Serializable]
        public class NukeConfig : AttackConfig
        {
            public Status            status;
            public AudioEvent beginSfx;
            public int               statusHitsCount = 1;
            public int               requiredDamageToCancel = 10;
            public AudioEvent        attackSfx;
            public string            cancelledFeedback = "Cancelled attack";
            [Header("Anims")]
            public int          framesBeforeFire = 19;
            public string       beginAnim = "attackCannonballBegin";
            public string       loopAnim = "attackCannonballLoop";
            public string       cancelAnim = "attackCannonballDamage";
            public string       attackAnim = "attackCannonballExplose";
        }

        [Serializable]
        public class MissilesConfig : AttackConfig
        {
            public AudioEvent   beginSfx;
            public AudioEvent   attackSfx;
            public AudioEvent   endSfx;
            public Vector2Int   randomAttackDelay;
            public FxSortHandle impact;

            SAContext _saContext; 
            /// <summary>
            /// Created lazily on first access and reused afterwards, so every missile perform
            /// configures the same instance.
            /// </summary>
            public SAContext Context => _saContext = _saContext ?? new SAContext();
            public Vector2 fxOffset;
            public List<FxHandle> fxs;
            public int          hitsPerLine = 1;
            [Header("Anims")]
            public string       beginAnim = "attackMissileBegin";
            public string       attackAnim = "attackMissile";
            public string       endAnim = "attackMissileEnd";
            public int          framesBeforeFire = 6;
        }

        [Serializable]
        public class LaserConfig : AttackConfig
        {
            public NodeListValue aoeOverride;
            [Header("Line Attack")]
            public Status         status;
            public WeaponSheet    statusWeapon;
            public AudioEvent     sfx;
            public Vector2Int     randomFxDelay;
            public FxSortHandle   fx;
            public int            columnsHitCount = 2;
            public int            statusHitsCount = 1;
            [Header("Anims")]
            public string      anim = "attackLaser";
            public int         framesBeforeFire = 12;
        }
    }
}
