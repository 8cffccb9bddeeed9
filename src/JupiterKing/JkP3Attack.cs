/*
 * Runs the boss's third-phase turn. Pick chooses one of four attack configs, either from the turn
 * number or by weighted random, and stores that config's weapon id in
 * Context.saveableData.latestWeaponPick. Prepare dispatches on that id to announce delayed hits,
 * then moves every living pod and announces its hit. Perform dispatches the same way to resolve
 * what was announced, then fires the pod hits. Crush also needs a target platform index appended
 * to crushPickedIndexes before CrushPrepare, IsForbidden or CrushPerform read its last element.
 * CleanDelayedHits runs at the start of every prepare, and in each perform only after the
 * announced hits have been read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Audio;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Serialization;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.EnemyReinforcements;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Utils;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    /// <summary>
    /// Holds no turn state of its own: the picked weapon, the pick counters and the crush history
    /// all live in Context.saveableData, so only the serialized config blocks below are
    /// per-instance.
    /// </summary>
    [Serializable]
    public class JkP3Attack : JkAttack
    {
        /// <summary>
        /// Weights for the random choice between Laser and Bombs, used by PoolWeights.
        /// </summary>
        [SerializeField] private PickConfig _pick;
        [SerializeField] private CombustionConfig _combustion;
        [SerializeField] private BombsConfig _bombs;
        [SerializeField] private LaserConfig _laser;
        [SerializeField] private CrushConfig _crush;

        /// <summary>
        /// The main attack is announced before the pods move, so pod hits are added after the
        /// boss's own delayed hits.
        /// </summary>
        public override IEnumerator Prepare()
        {
            yield return PrepareJkAttack();
            yield return PodsPrepare();
        }

        /// <summary>
        /// The first config whose weapon matches the stored id wins, checked in the order
        /// Combustion, Bombs, Laser, Crush. With no match, for example after CleanAttack set the id
        /// to null, this returns null and Prepare yields that null instead of a preparing routine.
        /// </summary>
        private IEnumerator PrepareJkAttack()
        {
            string weaponId = Context.saveableData.latestWeaponPick;

            if (_combustion.Match(weaponId))
            {
                return CombustionPrepare();
            }
            
            if (_bombs.Match(weaponId))
            {
                return BombsPrepare();
            }

            if (_laser.Match(weaponId))
            {
                return LaserPrepare();
            }

            if (_crush.Match(weaponId))
            {
                return CrushPrepare();
            }

            return null;
        }

        /// <summary>
        /// Same order as Prepare: the boss attack resolves fully before any pod fires.
        /// </summary>
        public override IEnumerator Perform()
        {
            yield return PerformJkAttack();
            yield return PodsAttack();
        }

        /// <summary>
        /// Mirrors PrepareJkAttack's matching order, so the perform routine always belongs to the
        /// same config as the prepare routine, provided the stored id did not change in between.
        /// </summary>
        private IEnumerator PerformJkAttack()
        {
            string weaponId = Context.saveableData.latestWeaponPick;

            if (_combustion.Match(weaponId))
            {
                return CombustionPerform();
            }
            
            if (_bombs.Match(weaponId))
            {
                return BombsPerform();
            }

            if (_laser.Match(weaponId))
            {
                return LaserPerform();
            }

            if (_crush.Match(weaponId))
            {
                return CrushPerform();
            }

            return null;
        }

        /// <summary>
        /// Base for the four attack blocks; a config is recognised only through its weapon's
        /// UniqueId.
        /// </summary>
        [Serializable]
        public abstract class AttackConfig
        {
            public WeaponSheet weapon;

            /// <summary>
            /// A config with no weapon assigned never matches, so it can never be dispatched.
            /// </summary>
            public bool Match(string weaponId) => weapon.IsNotNull() && weapon.UniqueId == weaponId;
        }

        #region Pick

        /// <summary>
        /// Stores the chosen weapon id as the turn's attack. For Crush the target platform is
        /// chosen right away, because IsForbidden and CrushPrepare read the last entry of
        /// crushPickedIndexes.
        /// </summary>
        public void Pick()
        {
            AttackConfig config = PickAttack();
            Context.saveableData.latestWeaponPick = config.weapon.UniqueId;

            if (_crush.Match(Context.saveableData.latestWeaponPick))
            {
                // Pick a platform when we need to display an AoE
                PerformPickCrushTarget();
            }
        }

        /// <summary>
        /// Turn modulo 4 fixes two of every four turns: 1 gives Crush and 3 gives Combustion. On 0
        /// and 2 a weighted draw picks Laser or Bombs. For example, turn 5 gives 1, so Crush; turn
        /// 6 gives 2, so the weighted draw.
        /// </summary>
        private AttackConfig PickAttack()
        {
            int turnMod = Context.Turn % 4;

            if (turnMod == 1)
            {
                return _crush;
            }
            
            if (turnMod == 3)
            {
                return _combustion;
            }

            // The candidate list is the weight dictionary's keys, so only _laser and _bombs can
            // come out of the draw.
            using (PoolWeights(out Dictionary<AttackConfig, int> weights))
            using (weights.Keys.Pool(out List<AttackConfig> candidates))
            {
                candidates.TryRandomDictionary(weights, out AttackConfig attack, out _);

                // Picking one of the two weighted attacks counts it and resets the other attack's
                // pick counter.
                if (attack == _laser)
                {
                    // Any result other than _laser is counted as a Bombs pick.
                    ++Context.saveableData.p3Attack.laserPicks;
                    Context.saveableData.p3Attack.bombsPicks = 0;
                }
                else
                {
                    ++Context.saveableData.p3Attack.bombsPicks;
                    Context.saveableData.p3Attack.laserPicks = 0;
                }

                return attack;
            }
        }

        [Serializable]
        public class PickConfig
        {
            /// <summary>
            /// Starting weight for both Laser and Bombs; each consecutive pick of the same attack
            /// lowers its weight by pickWeightModifier.
            /// </summary>
            public int attackWeight = 10;
            public int pickWeightModifier = 5; // subtracted
        }

        /// <summary>
        /// The returned pool owns the weights dictionary, and the caller disposes it through a
        /// using block. With the defaults of 10 and 5, one Laser pick in a row gives Laser 10 - 1 ×
        /// 5 = 5 against Bombs 10, and two give Laser 0. Nothing here clamps the values, so they
        /// can go below zero.
        /// </summary>
        private PoolableDictionary<AttackConfig, int> PoolWeights(out Dictionary<AttackConfig, int> weights)
        {
            PoolableDictionary<AttackConfig, int> pool = PoolableDictionary<AttackConfig, int>.Pool(out weights);

            // Fully qualified because inside this class the bare name JkP3Attack refers to the
            // class itself, not to the saved-data type in TacticMap.
            Rentetor.MetalSlug.TacticMap.JkP3Attack data = Context.saveableData.p3Attack;
            weights[_laser] = _pick.attackWeight - data.laserPicks * _pick.pickWeightModifier;
            weights[_bombs] = _pick.attackWeight - data.bombsPicks * _pick.pickWeightModifier;

            return pool;
        }
        #endregion

        #region Clean

        /// <summary>
        /// CleanAttack sets the stored pick to null, so Pick must run before Prepare. Otherwise
        /// PrepareJkAttack finds no match and announces nothing for the boss.
        /// </summary>
        public override IEnumerator Repick()
        {
            yield return CleanAttack();
            Pick();
            yield return Prepare();
        }
        
        /// <summary>
        /// Forgetting the pick makes both dispatchers return null until Pick runs again.
        /// </summary>
        public override IEnumerator CleanAttack()
        {
            Context.saveableData.latestWeaponPick = null;
            yield return CleanDelayedHits();
        }

        /// <summary>
        /// Drops every delayed hit in the context and removes both bomb statuses, then redraws the
        /// graph view. The perform routines read their announced hits before calling this, since
        /// afterwards those hits are gone.
        /// </summary>
        private IEnumerator CleanDelayedHits()
        {
            Context.ClearDelayedHits();
            
            Context.RemoveStatus(_bombs.jkStatus);
            Context.RemoveStatus(_bombs.oneilStatus);
            
            Context.Graph.RedrawView();
            yield return null;
        }
        #endregion
        
        #region Attack

        /// <summary>
        /// Lists the four attacks as name, prepare and perform triples that can be run without
        /// going through Pick. Crush uses ForcePrepareCrush so that a target platform exists before
        /// CrushPrepare reads it.
        /// </summary>
        public override void FillAttacks(List<SAttackChoice> attacks)
        {
            attacks.Add(new SAttackChoice("Combustion", CombustionPrepare, CombustionPerform));
            attacks.Add(new SAttackChoice("Bombs", BombsPrepare, BombsPerform));
            attacks.Add(new SAttackChoice("Laser", LaserPrepare, LaserPerform));
            attacks.Add(new SAttackChoice("Crush", ForcePrepareCrush, CrushPerform));
        }

        #endregion

        #region Combustion
        
        /// <summary>
        /// These three checks compare the stored pick against one config's weapon, so at most one
        /// of them is true unless two configs share a weapon.
        /// </summary>
        public bool PickedAttackIsCombustion() => _combustion.Match(Context.saveableData.latestWeaponPick);       
        public bool PickedAttackIsLaser() => _laser.Match(Context.saveableData.latestWeaponPick);       
        public bool PickedAttackIsCrush() => _crush.Match(Context.saveableData.latestWeaponPick);       
        /// <summary>
        /// Reports the boss positions ruled out by the current attack. Combustion rules out P2 and
        /// P3, and Laser rules out P1 and P4, which are the positions where their prepare routines
        /// cancel. For Crush the result depends on the last picked platform: 1 rules out P3 and P4,
        /// 2 rules out P1 and P4, and 3 rules out P1 and P2. Any other platform index, or no picked
        /// attack, gives false.
        /// </summary>
        public bool IsForbidden(EJkP3Position target)
        {
            if (PickedAttackIsCombustion())
            {
                return target == EJkP3Position.P2 || target == EJkP3Position.P3;
            }

            if (PickedAttackIsLaser())
            {
                return target == EJkP3Position.P1 || target == EJkP3Position.P4; 
            }

            if (PickedAttackIsCrush())
            {
                // Relies on a crush platform having been appended by Pick or ForcePrepareCrush
                // earlier in the turn.
                int lastPick = Context.saveableData.p3Attack.crushPickedIndexes.Last();

                switch (lastPick)
                {
                    case 1: return target == EJkP3Position.P3 || target == EJkP3Position.P4;
                    case 2: return target == EJkP3Position.P1 || target == EJkP3Position.P4;
                    case 3: return target == EJkP3Position.P1 || target == EJkP3Position.P2;
                }
            }

            return false;
        }
        
        [Serializable]
        public class CombustionConfig : AttackConfig
        {
            [Header("Anims")]
            public string anim = "combustion";
            /// <summary>
            /// verticalOffset and lerpDuration drive CombustionMove's rise and return.
            /// </summary>
            public float verticalOffset = 1.5f;
            public float lerpDuration = 0.5f;
            public float cameraFocusVerticalOffset = 1.5f;
            /// <summary>
            /// Holds the announced combustion nodes while the attack context is created and
            /// performed; CombustionPerform clears it at the end.
            /// </summary>
            public NodeListValue aoeOverride;
            public AudioEvent sfx;

            public JkP3Move.SortingOrder sorting;
            /// <summary>
            /// Frames between starting the sound and animation and firing the attack.
            /// </summary>
            public int framesBeforeFire = 13;
            
            public FxHandle impactFx;
            public FxHandle smallImpactFx;

            public EnemyReinforcementsContextReference enemyReinforcementsContext;
            /// <summary>
            /// SpawnsNextTurn rises by reinforcementBoost on each announced combustion, but never
            /// above reinforcementCap.
            /// </summary>
            public int reinforcementBoost = 3;
            public int reinforcementCap = 8;
        }

        /// <summary>
        /// Clears old hits, then cancels at P2 or P3 before anything is announced. A cancelled
        /// combustion also skips the reinforcement boost and the reaction. Otherwise one delayed
        /// hit is announced, pivoted on the closest neighbour in the facing direction and covering
        /// the nodes of two rooms.
        /// </summary>
        public IEnumerator CombustionPrepare()
        {
            yield return CleanDelayedHits();
            
            EJkP3Position jkPos = Context.jkP3Controller.MoveModule.Position;
            
            // If we catch fire, cancel attack for this turn
            if (jkPos == EJkP3Position.P2 || jkPos == EJkP3Position.P3)
            {
                yield break;
            }

            using (PoolCombustionAoe(out Node pivot, out List<Node> combustionAoes))
            {
                DelayedHit hit = DelayedHit.Pool(Context.GetDummy(_combustion.weapon), pivot, pivot, Context.CurrentDirection, combustionAoes, _combustion.weapon);
                yield return Context.delayedHits.AnnounceDelayedHit(hit);
            }

            if (_combustion.enemyReinforcementsContext.IsNotNull())
            {
                int previousReinforcements = _combustion.enemyReinforcementsContext.Object.SpawnsNextTurn;
                // Works as min(previous + boost, cap). With boost 3 and cap 8, a previous value of
                // 4 gives 7, and 6 gives 8 because 9 >= 8.
                int nextReinforcements = previousReinforcements + _combustion.reinforcementBoost >= _combustion.reinforcementCap ? _combustion.reinforcementCap : previousReinforcements + _combustion.reinforcementBoost;
                _combustion.enemyReinforcementsContext.Object.SetSpawnsForNextTurn(nextReinforcements);
            }

            var reaction = Context.margaretReactions.Combustion;
            yield return Context.MargaretReaction(reaction);
        }

        /// <summary>
        /// Stops when no combustion hit was announced, which is also the case when
        /// CombustionPrepare cancelled. The pivot and the override nodes are taken from the
        /// announced hit before CleanDelayedHits discards it.
        /// </summary>
        public IEnumerator CombustionPerform()
        {
            if (!Context.TryGetFirstHit(_combustion.weapon, out var delayedHit))
            {
                yield break;
            }

            Node pivot = delayedHit.pivot;
            _combustion.aoeOverride.GetValue.Synchronize(delayedHit.nodes);
            yield return CleanDelayedHits();

            using (AttackContext attack = Context.GetAttack(_combustion.weapon, pivot))
            {
                // The camera is moved by hand to the area's barycentre after framesBeforeFire, so
                // the attack must not move it on its own.
                attack.IgnoreCameraFocus = true;
                
                // Start jk attack anim
                WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(CombustionMove());
                
                // Start attack
                Context.PlayCurrentPosition(_combustion.sfx);
                // The animation started above keeps running during this wait, so the hit lines up
                // with the frame count set in the config.
                yield return Tick.WaitForFrames(_combustion.framesBeforeFire);
                Node barycentre = attack.Graph.Barycentre(attack.AoeContext.Nodes);
                Context.flow.Camera.Focus(barycentre.ElevatedPosition.AddY(_combustion.cameraFocusVerticalOffset), true);

                // The attack and the ripple effect run in parallel. The method waits for the
                // animation and then the attack; the effect routine is not awaited.
                WaitForRentetorCoroutine attackRoutine = CoroutineHelper.StartCoroutine(Context.PerformAttack(attack));
                CoroutineHelper.StartCoroutine(CombustionFx(attack));
                
                yield return anim;
                yield return attackRoutine;
            }
            
            // Runs after the using block has disposed the attack.
            _combustion.aoeOverride.Clear();
        }

        /// <summary>
        /// The start position is captured before the rise, so the final lerp returns to exactly
        /// where the boss started. The combustion sorting applies only while the animation plays.
        /// Afterwards the sorting is taken from the move module, which matches the boss's current
        /// position.
        /// </summary>
        private IEnumerator CombustionMove()
        {
            var anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_combustion.anim));
            Vector3 origin = Context.jkP3.transform.position;
            Vector3 raised = Context.jkP3.transform.position.AddY(_combustion.verticalOffset);
            yield return Context.jkP3.transform.LerpPosition(_combustion.lerpDuration, raised);

            Context.jkP3.SetSorting(_combustion.sorting);
            yield return anim;
            
            JkP3Move.SortingOrder sorting = Context.jkP3Controller.MoveModule.GetSortingOrder();
            Context.jkP3.SetSorting(sorting);
            yield return Context.jkP3.transform.LerpPosition(_combustion.lerpDuration, origin);
        }

        /// <summary>
        /// Each node's small impact is delayed by its distance from the area's barycentre, counted
        /// in frames, so impacts spread outward. A node 3 away plays 3 frames after the centre
        /// node.
        /// </summary>
        private IEnumerator CombustionFx(AttackContext attack)
        {
            using PoolableList<Node> nodesHandle = attack.AoeContext.Nodes.Pool(out List<Node> nodes);
            using PoolableList<WaitForRentetorCoroutine> routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
            
            Node barycentre = attack.Graph.Barycentre(nodes);
                
            foreach (Node node in nodes)
            {
                CoroutineHelper.StartAndAddRoutine(Tick.WaitForFrames(barycentre.Distance(node)).Append(Context.PlayFx(_combustion.smallImpactFx, node, _combustion.sorting.sortingLayer, _combustion.sorting.sortingOrder)), routines);
            }

            yield return CoroutineHelper.WaitForRoutines(routines);
        }

        /// <summary>
        /// The pivot is the closest neighbour in the facing direction. The area is every node of
        /// the pivot's room plus every node of a second room further along that direction, minus
        /// the nodes behind splitters. The caller owns the returned pool.
        /// </summary>
        private PoolableList<Node> PoolCombustionAoe(out Node pivot, out List<Node> aoe)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out aoe);

            pivot = Context.GetClosestNeighbour(Context.CurrentDirection);
            
            // Hit room 1
            TacticMapRoom room1 = Context.Graph.GetNodeRoom(pivot);
            room1.FillNodesInRoom(aoe);
            
            // Hit room 2
            TacticMapRoom room2 = Get2ndCombustionRoom(room1);
            room2.FillNodesInRoom(aoe);
            
            // Cleanup dead zones
            RemoveCoveredNodes(aoe);
            
            return pool;
        }

        /// <summary>
        /// Probes nodes at distances 1, 2, 3 and so on along the facing direction until one lies in
        /// a room that is neither null nor room1. The counter stops the search after distance 99,
        /// and the method then returns whatever the last probe found.
        /// </summary>
        private TacticMapRoom Get2ndCombustionRoom(TacticMapRoom room1)
        {
            TacticMapRoom room = room1;

            // When we're in the terminal reactor, can become null, so take the next one
            int safeguard = 0;
            while ((room == room1 || room == null) && ++safeguard < 100)
            {
                Node neighbour = Context.GetNeighbour(Context.CurrentDirection, safeguard);
                room = Context.Graph.GetNodeRoom(neighbour);
            }

            return room;
        }
        
        /// <summary>
        /// For each splitter prop, the splitter's own node is removed from the area, and so is
        /// every covered node that lies in the facing direction from that splitter. The nodes list
        /// is reused across splitters through the ref pool.
        /// </summary>
        private void RemoveCoveredNodes(List<Node> aoe)
        {
            using var splittersHandle = Context.Graph.PoolPropModules(out List<DeathRaySplitter> splitters);
            List<Node> nodes = null;

            foreach (var splitter in splitters)
            {
                using (splitter.PoolCoveredNodes(ref nodes))
                {
                    aoe.Remove(splitter.Origin);
                    
                    foreach (var covered in nodes)
                    {
                        if (covered.DirectionFromNotAligned(splitter.Origin) == Context.CurrentDirection)
                        {
                            aoe.Remove(covered);
                        }
                    }
                }
               
            }
        }

        #endregion

        #region Bombs

        [Serializable]
        public class BombsConfig : AttackConfig
        {
            [Header("Anims")]
            public string beginAnim = "attackMissileBegin";
            public string attackAnim = "attackMissile";
            public string endAnim = "attackMissileEnd";
            public int framesBeforeFire = 12;
            
            /// <summary>
            /// Random delay range handed to PerformAndFreeAttacks for both Bombs volleys.
            /// </summary>
            public Vector2Int randomAttackDelay = new Vector2Int(1, 4);

            public AudioEvent beginSfx, attackSfx, endSfx;
            public Vector2Int randomFxDelay;
            public FxSortHandle fx;
            public Vector2 fxOffset, fxOffsetFlip;
            public List<FxHandle> fxs; // will poll from that list instead
            /// <summary>
            /// Target number of boss bomb hits. Hits already produced from players carrying
            /// jkStatus count toward it.
            /// </summary>
            public int jkHitsCount = 1;
            /// <summary>
            /// Removed from players in CleanDelayedHits.
            /// </summary>
            public Status jkStatus;

            [Header("O'Neil")]
            public WeaponSheet oneilWeapon;
            public AudioEvent oneilSfx;
            public FxSortHandle oneilImpact;
            public string oneilAnim = "oneilGrenade";
            public int framesdBeforeOneilAttack = 10;
            /// <summary>
            /// Target number of O'Neil hits, filled the same way from oneilStatus.
            /// </summary>
            public int oneilHitsCount = 2;
            public Status oneilStatus;
            public EnemyReinforcementsContextReference enemyReinforcementsContext;
        }

        /// <summary>
        /// Starts from the status-based hits that GetStatusHits returns for the living players,
        /// then tops each source up to its count with hits placed on the platform nodes. All hits
        /// are announced together, and the reinforcement context is then switched to replacing
        /// spawns with incubators.
        /// </summary>
        public IEnumerator BombsPrepare() // from JK each platform, else 'status'
        {
            yield return CleanDelayedHits();

            using var playersHandle = Context.playerParty.PoolActualPlayerUnitsAlive(out var players);
            using var doneHandle = Context.GetStatusHits(_bombs.weapon, _bombs.jkStatus, _bombs.jkHitsCount, players, out var jkHits);
            using var oneilDoneHandle = Context.GetStatusHits(_bombs.oneilWeapon, _bombs.oneilStatus, _bombs.oneilHitsCount, players, out var oneilHits); // Any player set with the same status can get hit by O'Neil, probably not wanted but we have no way to go back
            
            using var allHitHandle = PoolableList<DelayedHit>.Pool(out var hits);
            
            using var platformsHandle = Context.jkP3Controller.MoveModule.PoolAllPlatformNodes(out var platforms);

            hits.AddRange(jkHits);
            hits.AddRange(oneilHits);
            
            // Jk
            int hitCount = _bombs.jkHitsCount - jkHits.Count;   
            yield return BossAttackHelper.FillHitsForeachTime(Context, _bombs.weapon, hitCount, platforms, hits); 
            
            // On top of Jk, additional hits ONeil to give the player a hard time
            int missingOnHits = _bombs.oneilHitsCount - oneilHits.Count;   
            yield return BossAttackHelper.FillHitsForeachTime(Context, _bombs.oneilWeapon, missingOnHits, platforms, hits); 
            
            yield return Context.delayedHits.AnnounceDelayedHits(hits);

            _bombs.enemyReinforcementsContext.Object.SetReplaceByIncubators(true);
        }

        /// <summary>
        /// Only announced bomb hits for the boss weapon gate the attack. Both sets of attack
        /// contexts are built before CleanDelayedHits, and O'Neil resolves fully before the boss.
        /// </summary>
        public IEnumerator BombsPerform()
        {
            if (!Context.HasDelayedHits(_bombs.weapon))
            {
                yield break;
            }

            using var jkAttackDoneHandle = Context.PoolAttacks(_bombs.weapon, out List<AttackContext> jkAttacks);
            using var oneilAttackDoneHandle = Context.PoolAttacks(_bombs.oneilWeapon, out List<AttackContext> onAttacks);

            yield return CleanDelayedHits();
            yield return BombsOneil(onAttacks);
            yield return BombsJK(jkAttacks);
        }

        /// <summary>
        /// The sound and animation start first; the attacks fire after framesdBeforeOneilAttack.
        /// The method then waits for both the animation and the attacks to finish.
        /// </summary>
        private IEnumerator BombsOneil(List<AttackContext> attacks) // ONeil take the hits in a random order
        {
            using var routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
            
            Context.PlayCurrentPosition(_bombs.oneilSfx);
            CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_bombs.oneilAnim), routines);
            
            yield return Tick.WaitForFrames(_bombs.framesdBeforeOneilAttack);
 
            CoroutineHelper.StartAndAddRoutine(Context.PerformAndFreeAttacks(attacks, _bombs.randomAttackDelay, _bombs.oneilImpact), routines);
            
            yield return CoroutineHelper.WaitForRoutines(routines);
        }

        /// <summary>
        /// Each attack launches one effect and restarts the attack animation, with framesBeforeFire
        /// between shots. After the last shot, the end sound and end animation are chained after
        /// that shot's animation. The camera then goes to the barycentre of every area node, and
        /// all attacks resolve with the configured delays.
        /// </summary>
        private IEnumerator BombsJK(List<AttackContext> attacks)
        {
            using PoolableList<FxHandle> poolFx = _bombs.fxs.Pool(out List<FxHandle> fxs);
            using PoolableList<WaitForRentetorCoroutine> routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
            List<Node> nodes = null;
            using PoolableList<Node> nodesHandle = attacks.PoolAoeNodes(ref nodes);

            // The flipped offset applies when the character view is mirrored for the current
            // facing direction.
            Vector3 finalFxOffset = CharacterInstanceView.GetFlip(Context.CurrentDirection) ? _bombs.fxOffsetFlip.ToVector3(0) : _bombs.fxOffset.ToVector3(0);

            yield return Context.Focus();
            Context.PlayCurrentPosition(_bombs.beginSfx);
            yield return Context.PlayAnimCancelLoop(_bombs.beginAnim);
            
            WaitForRentetorCoroutine anim = null;
            
            foreach (AttackContext attack in attacks)
            {
                // Offset the fxs, else they end up stacking since they all arrive after the same count
                if (fxs.IsNullOrEmpty())
                {
                    fxs.AddRange(_bombs.fxs);
                }
                
                // Effects are drawn without replacement and refilled when the list runs out. With
                // 3 effects and 5 attacks, the first 3 shots use different effects before any
                // repeats.
                FxHandle nextFx = fxs.PopRandom();
                using FxConfig fx = Context.GetFx(nextFx);
                fx.worldPos += finalFxOffset;
                
                attack.IgnoreCameraFocus = true;
                CoroutineHelper.StartCoroutine(FxPlayer.Play(fx));
                
                // Stops the previous shot's animation so each shot starts its animation from the
                // beginning.
                CoroutineHelper.SafeStopIfRunning(anim);
                Context.PlayCurrentPosition(_bombs.attackSfx);
                anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_bombs.attackAnim));
                
                yield return Tick.WaitForFrames(_bombs.framesBeforeFire);
            }

            void PlayEndSfx() => Context.PlayCurrentPosition(_bombs.endSfx);
            CoroutineHelper.StartAndAddRoutine(anim.Append(PlayEndSfx).Append(Context.PlayAnim(_bombs.endAnim, "idle")), routines);
            
            Context.flow.Camera.Focus(nodes.Barycentre(), true);
            // Bomb impacts use the configured impact effect and the random delay range.
            yield return Context.PerformAndFreeAttacks(attacks, _bombs.randomAttackDelay, _bombs.fx);
        }
        #endregion
        
        #region Laser

        [Serializable]
        public class LaserConfig : AttackConfig
        {
            [Header("O'Neil")]
            public WeaponSheet oneilWeapon;
            public AudioEvent sfx;
            public FxSortHandle fx;
            public AudioEvent oneilSfx;
            public FxSortHandle oneilImpact;

            [Header("Anims")]
            public string anim = "attackLaser"; // Jk
            public int framesBeforeFire = 12;
            public int fxsCount = 10;
            public string oneilAnim = "oneilGrenade";
            public int framesdBeforeOneilAttack = 10;
            
            public Vector2Int randomAttackDelay = new Vector2Int(1, 4);

            /// <summary>
            /// PodsAttack fills this with each pod hit's announced nodes while that attack runs.
            /// </summary>
            public NodeListValue aoeOverride;
            /// <summary>
            /// Number of O'Neil hits placed on the platform nodes the laser does not hit.
            /// </summary>
            public int oneilHitsCount = 4;
        }

        /// <summary>
        /// Cancels at P1 or P4 before anything is announced. Otherwise the pivot is a random floor
        /// node inside platform 2's bounds. The boss hit keeps only the laser-area nodes that lie
        /// on platforms, minus tiles occupied by enemies. O'Neil hits are then placed on the
        /// remaining platform nodes, and everything is announced in one call.
        /// </summary>
        public IEnumerator LaserPrepare()
        {
            yield return CleanDelayedHits();

            EJkP3Position jkPos = Context.jkP3Controller.MoveModule.Position;
            if (jkPos == EJkP3Position.P1 || jkPos == EJkP3Position.P4)
            {
                yield break;
            }

            JkP3Move move = Context.jkP3Controller.MoveModule;
            using var platforms = move.PoolAllPlatformNodes(out List<Node> jkPlatformsAll);
            using var platform2Handle = move.PoolPlatformNodes(2, out List<Node> platform2);
            BoundsInt boundsInt = default;
            using var bounds = platform2.GetBounds(ref boundsInt);
            
            // Random pivot, A bit of nodes on the floor
            using var pivots = Context.Graph.PoolNodesCoordinatesRange(new Vector2Int(boundsInt.xMin, boundsInt.xMax - 1), new Vector2Int(boundsInt.yMin, boundsInt.yMax - 1), out List<Node> floorNodes);
            Node pivot = null;
            using var pivotHandle = floorNodes.Random(ref pivot);
           
            using AttackContext attack = Context.GetAttack(_laser.weapon, pivot);

            using var jkAttackNodesHandle = attack.AoeContext.Nodes.Pool(out List<Node> jkAttackNodes);

            using var sameJkPlatformHandle = jkAttackNodes.Intersect(jkPlatformsAll).Pool(out List<Node> hitPlatformNodes);
            using var otherHandle = jkPlatformsAll.Except(hitPlatformNodes).Pool(out List<Node> nonHitPlatformNodes);

            using var poolJkHits = PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits);
            
            DelayedHit jkHit = DelayedHit.Pool(Context.GetDummy(_laser.weapon), pivot, pivot, Context.CurrentDirection, hitPlatformNodes, _laser.weapon);
            
            // The loop walks jkHitNodes and removes from jkHit.nodes, so the enemy-occupied tiles
            // drop out of the announced hit.
            using var jkNodesHandle = jkHit.nodes.Pool(out var jkHitNodes);
            CharacterInstance occupant = null;
            foreach (Node n in jkHitNodes)
            {
                if (Context.enemyParty.ContainsNode(n, ref occupant))
                {
                    jkHit.nodes.Remove(n);
                }
            }
            
            hits.Add(jkHit);
            
            // O'Neil only targets platform nodes outside the laser's hit, so the two sources do
            // not overlap.
            yield return BossAttackHelper.FillHitsForeachTime(Context, _laser.oneilWeapon, _laser.oneilHitsCount, nonHitPlatformNodes, hits); 
            yield return Context.delayedHits.AnnounceDelayedHits(hits);
        }
        
        /// <summary>
        /// Stops when no laser hit was announced. The laser attack is built at the announced pivot,
        /// and the O'Neil attacks are built, while the override holds the announced nodes. The
        /// override is cleared before anything runs; O'Neil fires first and the laser second.
        /// </summary>
        public IEnumerator LaserPerform()
        {
            if (!Context.TryGetFirstHit(_laser.weapon, out var delayedHit))
            {
                yield break;
            }
            
            _combustion.aoeOverride.GetValue.Synchronize(delayedHit.nodes);
            
            using AttackContext laserAttack = Context.GetAttack(_laser.weapon, delayedHit.pivot);

            using var oneilAllAttacksHandle = Context.PoolAttacks(_laser.oneilWeapon, out List<AttackContext> oneilAttacks);


            _combustion.aoeOverride.Clear();
            
            yield return CleanDelayedHits();
            yield return LaserONeil(oneilAttacks);
            
            yield return LaserJK(laserAttack);
        }

        private IEnumerator LaserONeil(List<AttackContext> attacks)
        {
            using var routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
            
            Context.PlayCurrentPosition(_laser.oneilSfx);
            CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_laser.oneilAnim), routines);
            
            yield return Tick.WaitForFrames(_laser.framesdBeforeOneilAttack);
 
            CoroutineHelper.StartAndAddRoutine(Context.PerformAndFreeAttacks(attacks, _laser.randomAttackDelay, _laser.oneilImpact), routines);
            
            yield return CoroutineHelper.WaitForRoutines(routines);
        }
        
        /// <summary>
        /// After focusing on the boss and waiting framesBeforeFire, the camera moves to the area's
        /// barycentre. Every area node gets a laser effect, then the attack resolves. The animation
        /// is awaited last.
        /// </summary>
        private IEnumerator LaserJK(AttackContext attack)
        {
            yield return Context.Focus();
            attack.IgnoreCameraFocus = true;
            
            Context.PlayCurrentPosition(_laser.sfx);
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_laser.anim));
            
            yield return Tick.WaitForFrames(_laser.framesBeforeFire);

            List<Node> nodes = attack.AoeContext.Nodes;
            Context.flow.Camera.Focus(nodes.Barycentre(), true);

            foreach (Node node in nodes)
            {
                CoroutineHelper.StartCoroutine(_laser.fx.Play(Context.Graph, Context.GetBoss().DummyCharacter, node, false));
            }

            yield return Context.PerformAttack(attack);
            yield return anim;
        }
        
        #endregion

        #region Crush

        [Serializable]
        public class CrushConfig : AttackConfig
        {
            [Header("O'Neil")]
            public WeaponSheet oneilWeapon;
            public Vector2Int randomAttackDelay = new Vector2Int(1, 4);
            public int oneilHitCount = 3;

            [Header("Platform Pick")]
            public int initialWeight = 10;
            public int pickWeightModifier = 8;

            [Header("Pods")]
            public EnemySheet podSheet;
            /// <summary>
            /// Reveals a pod after TrySpawnPod spawns it.
            /// </summary>
            public SpawnEnemyReinforcementsFlowPostProcessor reinforcements;
            
            [Header("Anims")]
            public string jkAnim = "armCrush";
            public string onAnim = "oneilGatling";
            
            [Header("Reinforcement boost")]
            public int reinforcementBoost = 1;
            public int reinforcementCap = 8;

            public AudioEvent jkSfx;
            /// <summary>
            /// Despite the name, CrushONeil waits this many frames before O'Neil fires.
            /// </summary>
            public int framesBeforeCameraFocus = 3;
            public int framesBeforeFire = 0;
            public FxSortHandle crushFx;
            public AudioEvent onSfx;
            public FxSortHandle onImpact;
            public EnemyReinforcementsContextReference enemyReinforcementsContext;
        }
        
        /// <summary>
        /// FillAttacks runs this without going through Pick, so the platform is chosen here first.
        /// </summary>
        private IEnumerator ForcePrepareCrush() // Sometimes the performing part will be skipped, so still pick the target
        {
            PerformPickCrushTarget();
            yield return CrushPrepare();
        }

        /// <summary>
        /// The target platform is the last picked index. The boss hit is anchored on that
        /// platform's first node, and CrushPerform later uses that pivot to find the room to drop.
        /// O'Neil hits are spread across the nodes of the other two platforms. Then reinforcements
        /// are raised, capped, and the crush reaction plays.
        /// </summary>
        public IEnumerator CrushPrepare()
        {
            yield return CleanDelayedHits();
            
            JkP3Move move = Context.jkP3Controller.MoveModule;
            
            using var playerPlatformHandle = GetPickedPlatform(out int col, out List<int> others); 
            using var nodesHandle = move.PoolPlatformNodes(col, out List<Node> nodes);
            using var onHitNodesHandle = PoolableList<Node>.Pool(out List<Node> onHitNodes);
            using var hitsHandle = PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits);

            DelayedHit hit = Context.GetDelayedHit(_crush.weapon, nodes.SafeGet(0));
            hits.Add(hit);

            foreach (int otherCol in others)
            {
                move.FillPlatformNodes(otherCol, onHitNodes);
            }
            
            yield return BossAttackHelper.FillHitsForeachTime(Context, _crush.oneilWeapon, _crush.oneilHitCount, onHitNodes, hits); 
            
            yield return Context.delayedHits.AnnounceDelayedHits(hits);

            if (_crush.enemyReinforcementsContext.IsNotNull())
            {
                int previousReinforcements = _crush.enemyReinforcementsContext.Object.SpawnsNextTurn;
                // With boost 1 and cap 8, a previous value of 5 gives 6, and 7 or 8 gives 8.
                int nextReinforcements = previousReinforcements + _crush.reinforcementBoost >= _crush.reinforcementCap ? _crush.reinforcementCap : previousReinforcements + _crush.reinforcementBoost;
                _crush.enemyReinforcementsContext.Object.SetSpawnsForNextTurn(nextReinforcements);
            }
            
            var reaction = Context.margaretReactions.Crush;
            yield return Context.MargaretReaction(reaction);
        }
        
        /// <summary>
        /// Stops when no crush hit was announced. The O'Neil contexts and the pivot's room are
        /// captured before CleanDelayedHits. O'Neil fires, the boss drops the room, then the
        /// crushed platform is respawned in that room and a pod spawn is attempted.
        /// </summary>
        public IEnumerator CrushPerform()
        {          
            if (!Context.TryGetFirstHit(_crush.weapon, out var delayedHit))
            {
                yield break;
            }

            using var oneilAllAttacksHandle = Context.PoolAttacks(_crush.oneilWeapon, out List<AttackContext> allAttacks);

            using var routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);

            Node node = delayedHit.pivot;
            TacticMapRoom room = Context.Graph.GetNodeRoom(node);

            yield return CleanDelayedHits();
            yield return CrushONeil(allAttacks);
            yield return CrushJK(room);
            
            // Do the platform replacement
            int platform = Context.saveableData.p3Attack.crushPickedIndexes.Last();
            yield return Context.jkP3Controller.MoveModule.SpawnMissingPlatform(platform, room);
            yield return TrySpawnPod();
        }
        
        /// <summary>
        /// The sound and animation start, then the attacks fire after framesBeforeCameraFocus. The
        /// method waits for both to finish.
        /// </summary>
        private IEnumerator CrushONeil(List<AttackContext> allAttacks)
        {
            using var routinesHandle = PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines);
            
            Context.PlayCurrentPosition(_crush.onSfx);
            CoroutineHelper.StartAndAddRoutine(Context.PlayAnim(_crush.onAnim), routines);
            
            yield return Tick.WaitForFrames(_crush.framesBeforeCameraFocus);
 
            CoroutineHelper.StartAndAddRoutine(Context.PerformAndFreeAttacks(allAttacks, _crush.randomAttackDelay, _crush.onImpact), routines);
            
            yield return CoroutineHelper.WaitForRoutines(routines);
        }
        
        /// <summary>
        /// The effect plays at the room's focus node. Props in the room are deactivated before the
        /// room is dropped and bodies are replaced, and the animation is awaited last.
        /// </summary>
        private IEnumerator CrushJK(TacticMapRoom room)
        {
            yield return Context.Focus();
            
            Context.PlayCurrentPosition(_crush.jkSfx);
            WaitForRentetorCoroutine crushAnim = CoroutineHelper.StartCoroutine(Context.PlayAnim(_crush.jkAnim));
            yield return Tick.WaitForFrames(_crush.framesBeforeFire);

            Node focus = room.GetFocusNode(Context.Graph);
            CoroutineHelper.StartCoroutine(Context.Play(_crush.crushFx, focus));
            
            Context.Graph.DeactivatePropsInRoom(room);
            yield return BossAttackHelper.DropRoomAndReplaceBodies(Context, room, false, false);

            yield return crushAnim;
        }
        
        #region Platform Pick

        /// <summary>
        /// Appending makes this platform the current target, which is read through Last()
        /// everywhere else.
        /// </summary>
        private void PerformPickCrushTarget()
        {
            int platformPick = PickPlatform();
            Context.saveableData.p3Attack.crushPickedIndexes.Add(platformPick);
        }

        /// <summary>
        /// Draws a weighted random platform from 1 to 3. If the draw fails, an error is logged and
        /// platform 1 is used.
        /// </summary>
        private int PickPlatform()
        {         
            using (GetCrushTargetWeights(out var weights))
            using (weights.Keys.Pool(out List<int> candidates))
            {
                int platform = 0;

                // Shouldn't be in the situation the platform isn't found, at the very least in the current situation
                if (!candidates.TryRandomDictionary(weights, out platform, out var _)) 
                {
                    Debug.LogError("JK P3 couldn't find a platform for Crush!", Context.controller);
                    platform = 1;
                }
                
                return platform;
            }
        }

        /// <summary>
        /// Example: a pick of 2 gives others = [1, 3]. A pick outside 1 to 3 removes nothing,
        /// leaving all three platforms in others. The caller owns the returned pool.
        /// </summary>
        private PoolableList<int> GetPickedPlatform(out int pick, out List<int> others)
        {
            PoolableList<int> pool = PoolableList<int>.Pool(out others);
            pick = Context.saveableData.p3Attack.crushPickedIndexes.Last();

            others.Add(1);
            others.Add(2);
            others.Add(3);

            others.Remove(pick);
       
            return pool;
        }
        
        /// <summary>
        /// Clears the saved history once every platform has been crushed at least once, then
        /// weights each platform against what remains. This changes the saved list, so the reset
        /// persists.
        /// </summary>
        private PoolableDictionary<int, int> GetCrushTargetWeights(out Dictionary<int, int> weights)
        {
            using PoolableList<int> poolCandidates = PoolableList<int>.Pool(out List<int> candidates);
            
            PoolableDictionary<int, int> pool = PoolableDictionary<int, int>.Pool(out weights);

            List<int> indexes = Context.saveableData.p3Attack.crushPickedIndexes;
            if (indexes.Contains(1) && indexes.Contains(2) && indexes.Contains(3))
            {
                indexes.Clear();
            }
            
            for (int i = 1; i <= 3; i++)
            {
                SetPlatformWeight(i, candidates, weights);
            }
            
            return pool;
        }

        /// <summary>
        /// With the defaults of 10 and 8, a platform never picked weighs 10, one picked once weighs
        /// 2, and one picked twice weighs -6 and gets no entry. For example, history [1, 1, 2]
        /// leaves platforms 2 and 3 only.
        /// </summary>
        private void SetPlatformWeight(int platform, List<int> candidates, Dictionary<int, int> weights)
        {
            candidates.Add(platform);
            int weight = _crush.initialWeight;
            
            foreach (int p in Context.saveableData.p3Attack.crushPickedIndexes)
            {
                if (p == platform)
                {
                    weight -= _crush.pickWeightModifier;
                }
            }

            if (weight > 0)
            {
                weights[platform] = weight;
            }
        }
        #endregion
        
        #region Pods
        
        /// <summary>
        /// Ends quietly when no empty pod room exists. Otherwise the pod spawns on the room's node
        /// at index 3, facing NE, after the camera moves there. It is revealed only if a character
        /// is then found on that node.
        /// </summary>
        public IEnumerator TrySpawnPod()
        {
            using var poolRooms = Context.jkP3Controller.MoveModule.PoolEmptyPodRooms(out List<TacticMapRoom> emptyRooms);

            TacticMapRoom room = emptyRooms.Random();
            if (room.IsNull())
            {
                yield break;
            }
            
            using var poolNodes = room.PoolNodes(out List<Node> nodes);
            Node node = nodes.SafeGet(3);

            yield return Context.flow.FocusNode(node);
            yield return Context.tacticMapFactory.SpawnEnemy(Context.Graph, _crush.podSheet, node, EDirection.NE, false);

            if (Context.Graph.TryFindCharacterOnNode(node, out CharacterInstance pod))
            {
                yield return _crush.reinforcements.Reveal(pod);
            }
        }
        #endregion
        
        /// <summary>
        /// Only living enemies built from the pod sheet count as pods.
        /// </summary>
        private PoolableList<CharacterInstance> PoolPods(out List<CharacterInstance> pods) => Context.enemyParty.PoolUnitsAliveWithSheet(_crush.podSheet, out pods);
        
        /// <summary>
        /// Pods run one after another: each starts its new turn before it moves and announces.
        /// </summary>
        public IEnumerator PodsPrepare()
        {
            using var podsHandle = PoolPods(out List<CharacterInstance> pods);
            
            foreach (CharacterInstance pod in pods)
            {
                yield return pod.NewTurn();
                yield return MoveAndAnnounceHit(pod);
            }
        }
        
        /// <summary>
        /// Pods that cannot attack keep whatever hits they had. The candidates map each move node
        /// to an attack pivot. After moving, the attack is rebuilt from the pod's new node and
        /// trimmed to platform nodes before it is announced.
        /// </summary>
        private IEnumerator MoveAndAnnounceHit(CharacterInstance pod)
        {
            if (!pod.CanAttack())
            {
                yield break;
            }
            
            Context.delayedHits.ClearHits(pod);

            JkP3Move move = Context.jkP3Controller.MoveModule; 
            
            using var bestTargetHandle = move.PoolPodTargetCandidates(pod, out var candidates);
            List<Node> roomNodes = null;
            using var roomNodesHandle = Context.Graph.PoolRoomNodes(pod, ref roomNodes);
            using var platformsHandle = move.PoolAllPlatformNodes(out List<Node> platforms);
            
            GetTarget(pod, platforms, candidates, out var moveTarget);
            // The pivot is looked up from the chosen move node, so the attack matches the position
            // that was scored.
            Node attackPivot = moveTarget != null ? candidates[moveTarget] : null;
            
            if (moveTarget == null  || attackPivot == null)
            {
                Debug.LogError($"Could'nt find targets for JK P3 Pod {pod}", Context.controller);
                yield break;
            }
            
            // Move
            using (PathContext path = StaticPooler<PathContext>.Get())
            {
                // The path is a single two-node line from the current node straight to the target,
                // with no pathfinding.
                path.SetGraph(Context.Graph);
                path.SetOwner(pod);
                path.path.Nodes.Add(pod.CurrentNode);
                path.path.Nodes.Add(moveTarget);
                path.AddLine(0, 1, pod.CurrentNode.DirectionToNotAligned(moveTarget));

                yield return pod.SetPath(path);
            }

            using (AttackContext attackContext = Context.attackFactory.CreateAttack(Context.Graph, pod, pod.CurrentNode, attackPivot))
            {
                // Intersect as badass Pods should only hit unavoidable tiles, !! AOE can be empty now !!
                attackContext.AoeContext.Nodes.IntersectWith(platforms);

                DelayedHit hit = DelayedHit.Pool(attackContext);
                yield return Context.delayedHits.AnnounceDelayedHit(hit);
            }
        }
        
     
        /// <summary>
        /// Each candidate is scored by placing the pod on its move node and building the attack
        /// that pivot would make. The highest score wins, and ties are kept and broken at random.
        /// For example, scores 3, 5 and 5 leave the two 5s as choices.
        /// </summary>
        private void GetTarget(CharacterInstance pod, List<Node> platforms, Dictionary<Node, Node> candidates, out Node moveTarget)
        {
            using PoolableList<Node> bestTargetsHandle = PoolableList<Node>.Pool(out List<Node> bestTargets);
            int bestScore = int.MinValue;
            
            foreach (KeyValuePair<Node, Node> keyValue in candidates)
            {
                using SimulateUnitNodeScope scope = SimulateUnitNodeScope.Pool(pod, keyValue.Key);
                using AttackContext attack = Context.attackFactory.CreateAttack(Context.Graph, pod, keyValue.Key, keyValue.Value);

                int score = BossAttackHelper.GetScore(Context, attack.AoeContext.Nodes, platforms);
                if (score > bestScore)
                {
                    bestScore = score;
                    bestTargets.Clear();
                    bestTargets.Add(keyValue.Key);
                }
                else if (score == bestScore)
                {
                    bestTargets.Add(keyValue.Key);
                }
            }

            moveTarget = bestTargets.Random();
        }

        /// <summary>
        /// For each pod, every announced hit is replayed from the pod's current node toward that
        /// hit's pivot, with the override holding the announced nodes during the attack. The pod's
        /// hits and the graph view are cleared after its hits resolve.
        /// </summary>
        public IEnumerator PodsAttack()
        {
            using PoolableList<CharacterInstance> poolPods = PoolPods(out List<CharacterInstance> pods);
            
            foreach (CharacterInstance pod in pods)
            {
                using (var handle = Context.delayedHits.PoolHits(pod, out List<DelayedHit> hits))
                {
                    foreach (DelayedHit hit in hits)
                    {
                        _laser.aoeOverride.GetValue.Synchronize(hit.nodes);
                        
                        using (AttackContext attack = Context.attackFactory.CreateAttack(Context.Graph, pod, pod.CurrentNode, hit.pivot))
                        {
                            yield return Context.attackManager.Attack(attack);
                        }

                        _laser.aoeOverride.Clear();
                    }
                }

                Context.delayedHits.ClearHits(pod);
                Context.Graph.ClearView();
            }
        }

        /// <summary>
        /// Removes the announced hits of every dead pod. The view is cleared only when at least one
        /// such pod was found.
        /// </summary>
        public IEnumerator TryCancelKilledPods()
        {
            bool doClean = false;
            foreach (var character in Context.enemyParty.AllInstances)
            {
                if (character.EnemySheet == _crush.podSheet && !character.Alive)
                {
                    Context.delayedHits.ClearHits(character);
                    doClean = true;
                }
            }
            
            if (doClean)
            {
                yield return null; // Must wait after context.jkP3attack
                Context.Graph.ClearView();
            }
            
        }
        #endregion
    }
}
