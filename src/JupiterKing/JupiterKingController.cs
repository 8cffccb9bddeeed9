/*
 * Runs the three-phase boss fight from one shared JkContext, passing most turn hooks to the phase
 * controller that the context reports as current. Init gets the context from the provider and
 * wires all three phase controllers and phase instances into it. Restore, Prepare, Turn0,
 * TurnStart and TurnEnd then forward to the current phase. When a phase 1 or phase 2 boss dies,
 * PhaseTransition clears the fight state and plays the outgoing phase's transition. It then
 * resupplies the party by healing or reviving each unit and refilling ammo. Init must run before
 * the other members, since most of them dereference Context without a check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Rendering;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Audio;
using Rentetor.MetalSlug.TacticMap.Heal;
using Rentetor.MetalSlug.TacticMap.Reactions;
using Rentetor.MetalSlug.Tutorials;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Generic;
using UnityEngine;
using static Rentetor.MetalSlug.TacticMap.TacticMapGraphExtensions;
using static Rentetor.MetalSlug.Pathfinding.NodeExtensions;
using static Rentetor.Tools.Tick;
using static Rentetor.Tools.GameObjectExtension;
using static Rentetor.Tools.MonoBehaviourExtensions;
using static Rentetor.MetalSlug.TacticMap.CharacterInstanceExtensions;
using static Rentetor.MetalSlug.TacticMap.CharacterPartyExtensions;
using static Rentetor.MetalSlug.TacticMap.EntityExtensions;
using Rentetor.Tools.References;
using static Rentetor.Helpers.Coroutines.CoroutineHelper;
using static Rentetor.Tools.ReferenceExtensions;
using Object = UnityEngine.Object;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    [CreateAssetMenu(fileName = "JupiterKingController", menuName = "MetalSlug/Bosses/Jupiter King/JupiterKingController")]
    public class JupiterKingController : BaseBossController
    {
        [SerializeField] private BossModuleSheet _mainModule;

        [SerializeField] private BossModuleSheet _p2MainModule;
        
        [SerializeField] private BossModuleSheet _p3MainModule;

        /// <summary>
        /// Builds the shared JkContext in Init; all three phase controllers receive that same
        /// context.
        /// </summary>
        [SerializeField] private BossContextProvider _contextProvider;

        [SerializeField] private JkMargaretReactions _margaretReactions;

        /// <summary>
        /// Written with the next phase's mission in SpawnNext just before the mission graph is
        /// computed.
        /// </summary>
        [SerializeField] private MissionSheetReference _selectedMission;

        /// <summary>
        /// Optional: PrepareTransition runs its post process only when it is set.
        /// </summary>
        [SerializeField] private FlowPostProcess _transitionPostProcess;

        /// <summary>
        /// Passed to LockPlayerPartyScope in Init and SpawnNext.
        /// </summary>
        [SerializeField] private CharacterInstanceFactory _unitFactory;

        /// <summary>
        /// Seconds waited after each camera focus in Focus, before the phase's turn hook runs.
        /// </summary>
        [SerializeField] private float _delayBeforePlay = 0.5f;

        /// <summary>
        /// Start and end sounds played around boss moves through MoveAudioScope, with parameters
        /// read from the boss each time.
        /// </summary>
        [SerializeField] private MoveAudio _moveAudio;
        [System.Serializable]
        private class MoveAudio
        {
            public BossAudioParameterTable audioParameterTable;
            public AudioEvent moveStart;
            public AudioEvent moveEnd;
        }

        public int Turn => Context.Turn;

        [SerializeField] private SSupplies _supplies;

        [SerializeField] private JkP1Controller _phase1;
        
        public JkP1Controller P1 => _phase1;
        public JkP1Move P1Move => _phase1.MoveModule;
        public JkP1Attack P1Attack => _phase1.AttackModule;
        [SerializeField] private JkP2Controller _phase2;
        public JkP2Move P2Move => _phase2.MoveModule;
        public JkP2Attack P2Attack => _phase2.AttackModule;
        [SerializeField] private JkP3Controller _phase3;
        public JkP3Move P3Move => _phase3.MoveModule;
        public JkP3Attack P3Attack => _phase3.AttackModule;

        /// <summary>
        /// Resolved from the context on each access, so it follows the current phase; CurrentPhase
        /// and NextMission work the same way.
        /// </summary>
        public JkPhaseController Phase => Context.GetPhaseController();

        public int CurrentPhase => Context.GetPhase();

        public MissionSheet NextMission => Context.GetNextPhaseController().Mission;

        private JkContext Context { get; set; }

        public bool ForceTrueEnding { get; set; }

        public string Weapon => Context.saveableData.latestWeaponPick;

        /// <summary>
        /// False before Init, when the context has no boss, or when the boss is dead.
        /// </summary>
        public bool Alive => Context != null && Context.GetBoss().IsNotNull() && Context.GetBoss().Alive;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            // Each cast yields null unless boss is of that type, so some of the phase fields set
            // below can be null.
            JupiterKingInstance phase1Boss = boss as JupiterKingInstance;
            JupiterKingPhase2Instance phase2Boss = boss as JupiterKingPhase2Instance;
            JupiterKingPhase3Instance phase3Boss = boss as JupiterKingPhase3Instance;

            // A TurnsOverride is stored by PhaseTransition, so when Init runs again for a later
            // phase the turn counter is restored before the context is fetched again.
            if (Context != null && Context.TurnsOverride > 0)
            {
                Context.flow.RestoreTurns(Context.TurnsOverride);
            }

            // The context is always built from the phase 1 instance, so phase1Boss may be null
            // here when a later phase starts the fight.
            Context = _contextProvider.GetContext<JkContext, JupiterKingInstance, JupiterKingController, JupiterKingData>(phase1Boss, this, _mainModule);
            Context.margaretReactions = _margaretReactions;
            Context.jkP1Controller = _phase1;
            Context.jkP2Controller = _phase2;
            Context.jkP2 = phase2Boss;
            Context.jkP2MainModule = _p2MainModule;
            Context.jkP3Controller = _phase3;
            Context.jkP3 = phase3Boss;
            Context.jkP3MainModule = _p3MainModule;

            // The saved data is initialised before the phase controllers get the context; Restore
            // may later replace it with loaded data.
            Context.saveableData.Init();
            _phase1.SetContext(Context);
            _phase2.SetContext(Context);
            _phase3.SetContext(Context);

            boss.SetDirection(EDirection.Left);
            using (LockPlayerPartyScope.Pool(_unitFactory))
            {
            }
            yield break;
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            // Replaces the saved data with the loaded copy, then lets the current phase rebuild
            // its state from it. Context must already exist from Init.
            Context.saveableData = data.jupiterKing;

            yield return Phase.Restore();
        }

        internal override IEnumerator Prepare()
        {
            yield return Phase.Init();

            // Rebuilt from scratch each time with the ids of the currently revealed rooms, so
            // earlier calls leave no stale or duplicate ids.
            Context.saveableData.droppedRooms.Clear();
            foreach (TacticMapRoom room in Context.Graph.RevealedRoomsContext.RevealedRooms)
            {
                Context.saveableData.droppedRooms.Add(room.Id);
            }
        }

        internal override IEnumerator Turn0()
        {
            yield return Phase.Turn0();

            // The phase is read after the phase's Turn0, and that number selects Margaret's
            // phase-start line.
            int phase = Context.GetPhase();
            BossMargaretReaction phaseStartReaction = _margaretReactions.PhaseStart(phase);
           
            yield return Context.MargaretReaction(phaseStartReaction);
        }

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            // Both turn hooks first centre the camera on the boss and pause for _delayBeforePlay.
            yield return Focus();
            yield return Phase.TurnStart();
        }

        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return Focus();
            yield return Phase.TurnEnd();
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            // The context's saved data is stored in the jupiterKing field, which Restore reads
            // back.
            return new BossData(boss)
            {
                jupiterKing = Context.saveableData
            };
        }

        internal IEnumerator ForceTurn()
        {
            // Plays a full boss turn on the current graph and boss, then shifts turnOffset by one.
            yield return Run(Context.Graph, Context.GetBoss());
            Context.saveableData.turnOffset++;
        }

        internal IEnumerator ForceMove()
        {
            // Not an iterator, so the current phase is chosen when this is called, not when the
            // returned routine is iterated; CleanAttack and RepickAttack behave the same way.
            return Phase.ForceMove();
        }

        public IEnumerator CleanAttack()
        {
            return Phase.CleanAttack();
        }

        internal IEnumerator RepickAttack()
        {
            return Phase.RepickAttack();
        }

        public IEnumerator BeforeNextPhase()
        {
            int phase = Context.GetPhase();
            BossMargaretReaction beforeNextPhaseReaction = _margaretReactions.BeforeNextPhase(phase);

            yield return Context.MargaretReaction(beforeNextPhaseReaction);
        }

        internal PoolableList<SAttackChoice> PoolAttacks(out List<SAttackChoice> attacks)
        {
            // The returned pooled handle releases the list given through attacks; elsewhere in
            // this file such handles are disposed by a using block.
            return Phase.PoolAttacks(out attacks);
        }

        internal PoolableList<SMoveChoice> PoolMoveTargets(out List<SMoveChoice> moves)
        {
            return Phase.PoolMoveTargets(out moves);
        }

        internal SExtraControls GetExtraControls()
        {
            return Phase.GetExtraControls();
        }

        internal IEnumerator Focus()
        {
            // Each phase supplies its own camera offset for the boss focus.
            Vector2 cameraOffset = Phase.CameraOffset;
            yield return Context.flow.FocusBoss(cameraOffset);
            yield return new RentetorWaitForSeconds(_delayBeforePlay);
        }

        /// <summary>
        /// Play Phase2|Phase3 death sequence
        /// </summary>
        internal IEnumerator TryPlayDeathCinematics()
        {
            // Returns null rather than a routine when there is no context, the fight is still in
            // phase 1, or the boss lives, so callers must handle null.
            if (Context == null || Context.GetPhase() == 1 || Context.GetBoss().Alive)
            {
                return null;
            }
            if (Context.GetPhase() == 2)
            {
                return _phase2.Death();
            }
            else
            {
                // Any phase other than 1 or 2 falls through to phase 3's death.
                return _phase3.Death();
            }
        }

        /// <summary>
        /// Play the move start sound with the boss audio params
        /// </summary>
        /// <returns>A MoveAudioScope object that plays the move end sound when disposed</returns>
        public IDisposable GetMoveAudioScope()
        {
            // The start sound plays as soon as the scope is constructed here; the end sound plays
            // when it is disposed.
            return new MoveAudioScope(Context, _moveAudio);
        }

        public BossAudioParameterTable AudioParam => _moveAudio.audioParameterTable;

        /// <summary>
        /// Each sound fills its parameters from the boss at the moment it plays, so start and end
        /// can carry different values if the boss changed in between.
        /// </summary>
        private class MoveAudioScope : IDisposable
        {
            private JkContext Context { get; set; }
            private MoveAudio MoveAudio { get; set; }
            public MoveAudioScope(JkContext context, MoveAudio moveAudio)
            {
                Context = context;
                this.MoveAudio = moveAudio;
                // The pooled argument dictionary goes back to the pool when the block ends, after
                // Play has been called.
                using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> args))
                {
                    BossInstance boss = Context.GetBoss();
                    this.MoveAudio.audioParameterTable.Fill(boss, args);
                    Context.Play(this.MoveAudio.moveStart, boss.transform, args);
                }
            }

            public void Dispose()
            {
                using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> args))
                {
                    BossInstance boss = Context.GetBoss();
                    this.MoveAudio.audioParameterTable.Fill(boss, args);
                    Context.Play(this.MoveAudio.moveEnd, boss.transform, args);
                }
            }
        }
        
        internal IEnumerator TryCancelNuke()
        {
            // All three phases are asked in order, whichever is current; phase 3 cancels killed
            // pods rather than a nuke.
            yield return P1Attack.TryCancelNuke();
            yield return P2Attack.TryCancelNuke();
            yield return P3Attack.TryCancelKilledPods();
        }
        
        public bool TryGetNukeCancelThreshold(BossInstance boss, out int threshold)
        {
            // Phase 1 is asked first; phase 2 is checked only when phase 1 returns false, so
            // threshold holds the value from the last call made.
            return P1Attack.TryGetNukeCancelThreshold(boss, out threshold) || P2Attack.TryGetNukeCancelThreshold(boss, out threshold);
        }

        public IEnumerator PhaseTransition()
        {
            // Runs only after a phase 1 or phase 2 boss has died; phase 3 has no next phase.
            if (Context == null || Context.GetPhase() == 3 || Context.GetBoss().Alive)
            {
                yield break;
            }

            // Saved so that the next Init restores the turn count through RestoreTurns.
            Context.TurnsOverride = Context.Turn;

            yield return PrepareTransition();
            if (Context.GetPhase() == 1)
            {
                yield return _phase1.Transition();
            }
            else
            {
                // Given the guard above, the phase here can only be 2.
                yield return _phase2.Transition();
            }
            Context.flow.Camera.ResetTargetBeforeReveal();
            // The party is resupplied only after the outgoing phase's transition has played.
            yield return Supplies();
        }

        public IEnumerator SpawnNext(bool destroyRooms)
        {
            // The player party stays locked and room reveals are instant while the map is cleared
            // and the next mission graph is built.
            using (LockPlayerPartyScope.Pool(_unitFactory))
            using (TacticMapRoom.ForceInstantRevealScope())
            {
                Context.flow.ClearAll(destroyRooms);
                TilemapGraph tilemapGraph = Context.tilemapGraph;
                // Set before ComputeMissionGraph so the next phase's mission is selected when the
                // graph is built.
                _selectedMission.SafeSetObject(NextMission);
                yield return Context.flow.ComputeMissionGraph(tilemapGraph, false);
            }
        }

        private IEnumerator PrepareTransition()
        {
            // Order: end the current attack, clear map views and pending delayed hits, play
            // Margaret's line for the outgoing phase, kill assist units, then run the optional
            // post process.
            yield return CleanAttack();
            Context.Graph.ClearAllView();
            Context.delayedHits.ClearAll();
            yield return BeforeNextPhase();
            KillAssists();
            if (_transitionPostProcess.IsNotNull())
            {
                yield return _transitionPostProcess.PostProcess();
            }
        }

        internal void ClearPlayerNodes()
        {
            // Detaches every unit from its node and fires its update callback so that listeners
            // see the change.
            using (Context.playerParty.Instances.Pool(out List<CharacterInstance> units))
            {
                foreach (CharacterInstance unit in units)
                {
                    unit.SetNode(null);
                    unit.CallUpdateCallback();
                }
            }
        }

        internal void HidePlayers()
        {
            using (Context.playerParty.Instances.Pool(out List<CharacterInstance> units))
            {
                foreach (CharacterInstance unit in units)
                {
                    // Hides each unit and its vehicle, if any, and takes the vehicle off the graph
                    // as well as off its node.
                    unit.View.Hide();
                    unit.SetNode(null);
                    if (unit.Vehicle.IsNotNull())
                    {
                        unit.Vehicle.Hide();
                        unit.Vehicle.SetNode(null);
                        Context.Graph.RemoveVehicle(unit.Vehicle);
                    }
                }
            }
        }

        internal void KillAssists()
        {
            using (Context.playerParty.Instances.Pool(out List<CharacterInstance> units))
            {
                foreach (CharacterInstance unit in units)
                {
                    // Only assist units are killed; the main party units are left alone.
                    if (Context.playerParty.IsAssist(unit))
                    {
                        unit.KillImmediate(true);
                    }
                }
            }
        }

        internal void PlacePlayers()
        {
            using (Context.Graph.PoolPlayerSpawns(out List<Node> targetNodes))
            {
                // Expects at least three entries in AllInstances and at least three spawn nodes;
                // unit i goes to spawn node i.
                for (int i = 0; i < 3; ++i)
                {
                    CharacterInstance playerUnit = Context.playerParty.AllInstances[i];
                    // Dead units are shown as right-facing corpses and their objects are
                    // reactivated; living units are turned to face right. All of them are then
                    // placed, shown and reset to white.
                    if (!playerUnit.Alive)
                    {
                        playerUnit.View.ShowCorpse(EDirection.Right);
                        playerUnit.SafeSetGameobjectActive(true);
                    }
                    else
                    {
                        playerUnit.View.ResetDirection(EDirection.Right);
                    }
                    Node node = targetNodes[i];
                    playerUnit.SetNode(node);
                    playerUnit.View.Show();
                    playerUnit.View.ForceSetColor(Color.white);
                }
            }
        }

        private IEnumerator Supplies()
        {
            // The camera frames all selectable units and the supply sound plays at their
            // barycentre. Every unit finishes healing before any ammo refill starts.
            using (Context.playerParty.PoolAllSelectablePlayerUnits(out List<CharacterInstance> units))
            {
                yield return Context.flow.FocusMultipleTargets(units, true);
                Context.Play(_supplies.sfx, units.Barycentre());
                yield return Health(units);
                yield return Ammo(units);
            }
        }

        private IEnumerator Health(List<CharacterInstance> units)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (CharacterInstance unit in units)
                {
                    // One heal routine per unit, started delayBetweenUnits frames apart, then all
                    // of them are awaited together.
                    StartAndAddRoutine(Heal(unit), routines);
                    yield return _supplies.delayBetweenUnits.WaitForFrames();
                }

                yield return WaitForRoutines(routines);
            }
        }

        private IEnumerator Heal(CharacterInstance unit)
        {
            FxConfig fx = _supplies.healFx.Get(unit.transform.position, sortingOrder: _supplies.sortingOrder, sortingLayer: _supplies.sortingLayer);
            // The tint runs alongside the heal effect rather than before it.
            StartCoroutine(Tint(unit, _supplies.healTint));
            yield return fx.Play();
            if (unit.Alive)
            {
                // Rounded up: 25 max HP with a healRatio of 0.5 gives 13.
                int health = Mathf.CeilToInt(_supplies.heal.MaxHP(unit) * _supplies.healRatio);
                _supplies.heal.Heal(unit, health);
            }
            else
            {
                // A dead unit is revived instead: the revive effect targets the unit on its own
                // node, with the unit as user, and runs Prepare, Run and CleanPrepare in order.
                SAContext context = new SAContext
                {
                    tacticMap = Context.Graph,
                    targetNode = unit.CurrentNode,
                    characterTarget = unit
                };
                context.SetUser(unit);
                yield return _supplies.revive.Prepare(context);
                yield return _supplies.revive.Run(context);
                yield return _supplies.revive.CleanPrepare(context);
            }
        }

        private IEnumerator Ammo(List<CharacterInstance> units)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (CharacterInstance unit in units)
                {
                    // Same staggering as Health, here with one ammo routine per unit.
                    StartAndAddRoutine(Ammo(unit), routines);
                    yield return _supplies.delayBetweenUnits.WaitForFrames();
                }

                yield return WaitForRoutines(routines);
            }
        }

        private IEnumerator Ammo(CharacterInstance unit)
        {
            using (unit.PoolUnitUseableWeapons(out List<WeaponInstance> weapons))
            {
                foreach (WeaponInstance weapon in weapons)
                {
                    int maxAmmo = unit.GetWeaponValue(_supplies.maxAmmo, weapon);
                    // A weapon is refilled only when its max ammo is positive and an effect exists
                    // for its weapon system; other weapons are skipped.
                    if (maxAmmo > 0 && _supplies.ammoFxs.TryGetValue(weapon.Sheet.System, out FxHandle ammoFx))
                    {
                        FxConfig fx = ammoFx.Get(unit.transform.position, sortingOrder: _supplies.sortingOrder, sortingLayer: _supplies.sortingLayer);
                        StartCoroutine(Tint(unit, _supplies.ammoTint));
                        yield return fx.Play();
                        // Rounds up, e.g. 0.5 of 9 gives 5 rounds.
                        int ammo = Mathf.CeilToInt(maxAmmo * _supplies.ammoRatio);
                        weapon.AddMagazines(1);
                        weapon.Reload(ammo, maxAmmo);
                    }
                }
            }
        }

        private IEnumerator Tint(CharacterInstance unit, Color color)
        {
            // Waits tintDelay frames and plays the buff sound, then fades to the colour and back
            // to white, each fade taking tintDuration.
            yield return _supplies.tintDelay.WaitForFrames();
            Context.audioPlayer.SafePlay(_supplies.buffSfx, unit);
            yield return unit.View.LerpColor(color, _supplies.tintDuration);
            yield return unit.View.LerpColor(Color.white, _supplies.tintDuration);
        }

        /// <summary>
        /// Supplies data
        /// </summary>
        [System.Serializable]
        private struct SSupplies
        {
            public AudioEvent sfx;
            public AudioEvent buffSfx;
            /// <summary>
            /// Frames between the starts of successive units' heal or ammo routines.
            /// </summary>
            public int delayBetweenUnits;

            public int sortingOrder;
            public string sortingLayer;

            /// <summary>
            /// Frames between the start of a supply effect and the start of the tint.
            /// </summary>
            public int tintDelay;
            public float tintDuration;

            public FxHandle healFx;
            public HealManager heal;
            /// <summary>
            /// Fraction of max HP restored, with the result rounded up.
            /// </summary>
            public float healRatio;
            public ReviveEffect revive;
            public Color healTint;

            public Characteristic maxAmmo;
            /// <summary>
            /// Fraction of max ammo reloaded, with the result rounded up.
            /// </summary>
            public float ammoRatio;
            public Color ammoTint;
            /// <summary>
            /// Weapon systems without an entry here get no ammo refill.
            /// </summary>
            public SerializedDictionary<WeaponSystem, FxHandle> ammoFxs;
        }
    }
}
