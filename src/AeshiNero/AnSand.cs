/*
 * Runs Aeshi Nero's two-turn sand bite. In the first turn it marks where the boss dives and
 * searches for an exit, then records both spots as delayed hits. In the second turn it reads those
 * hits back, fires the bite at the stored exit and then at the boss's own node, and throws each
 * hit unit up and back down. The `_forbiddenAoeNodes` shared value holds the nodes of the attack
 * currently being planned or fired, and is emptied again afterwards. `Turn1_PrepareBite` must run
 * before `Turn2_PerformBite`, because the second turn takes the last delayed hit of the exit-sand
 * dummy as its exit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Tilemaps;
using Values;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
     /// <summary>
     /// Inspector-configured helper with no state of its own between turns other than the delayed
     /// hits stored in `context`; `context` must be assigned before any turn method runs.
     /// </summary>
     [System.Serializable]
     internal class AnSand
     {
          /// <summary>
          /// Height in world units each launched unit rises before it is moved onto its landing
          /// node.
          /// </summary>
          [SerializeField]
          private float _launchVerticalOffset = 20f;
          /// <summary>
          /// Seconds for each leg of a launch, so a full launch takes twice this value.
          /// </summary>
          [SerializeField]
          private float _launchDuration = 2f;
          [SerializeField]
          private FxHandle _fxExitSand = null!;
          [SerializeField]
          private WeaponFxTable _fxTable = null!;
          [SerializeField]
          private WeaponSheet _weaponExitSand = null!;
          [SerializeField]
          private AoEPatron _biteZonePatron = null!;
          [SerializeField]
          private AoEPatron _biteZoneNoPlayersPatron = null!;
          [SerializeField]
          private AoEPatron _ejectPatron = null!;
          /// <summary>
          /// Shared node list filled with the nodes of the attack in progress and cleared when the
          /// step finishes.
          /// </summary>
          [SerializeField]
          private NodeListValue _forbiddenAoeNodes = null!;
          /// <summary>
          /// Used as a fallback only; `Attack` overwrites it from the projectile config whenever
          /// one exists, and the new value is kept for later calls.
          /// </summary>
          [SerializeField]
          private int _framesBeforeFire = 5;
          [Header("Camera Offsets")]
          [SerializeField]
          private Vector2 _delayedHitCamOffset;
          [SerializeField]
          private Vector2 _bossCamOffset;
          [SerializeField]
          private AudioEvent _sfxBiteDelayedHit = null!;

          /// <summary>
          /// Holds the map, controller, boss instance, flow, camera and delayed-hit store that
          /// every method here reads.
          /// </summary>
          public AnContext context = null!;

          public AoEPatron BiteZonePatron => _biteZonePatron;
          /// <summary>
          /// Builds the telegraph for the bite. First it places the entry hit at the boss node,
          /// then it searches frame by frame for an exit attack, and finally it places the exit
          /// hit. If no exit is found, only the entry hit remains.
          /// </summary>
          public IEnumerator Turn1_PrepareBite()
          {
               // Clears the hits left over from earlier use of this weapon, so that the exit hit
               // added below is the last one `Turn2_PerformBite` reads.
               context.ClearDelayedHits(_weaponExitSand, true);
               yield return context.flow.FocusBoss(_bossCamOffset);
               var dummy = context.controller.GetDummy(_weaponExitSand)!;
               // Entry and exit are both attacks of the same dummy with origin and pivot at one
               // node. The wrapper receives whatever exit attack the search finds.
               using (AttackContext enterAttack = context.attackFactory.CreateAttack(context.tacticMap, dummy,
                           context.CurrentNode, context.CurrentNode))
               using (PoolableWrapper<AttackContext> wrapper = PoolableWrapper<AttackContext>.Pool())
               {
                    var enterHit = DelayedHit.Pool(dummy, enterAttack.Origin, enterAttack.Pivot,
                         enterAttack.Direction, enterAttack.AoeContext.Nodes, this._weaponExitSand);
                    context.delayedHits.Add(enterHit);
                    // Publishes the entry zone as forbidden while the exit search runs.
                    _forbiddenAoeNodes.GetValue.Synchronize(enterAttack.AoeContext.Nodes);
                    // The search can take many frames, because each rejected candidate yields one
                    // frame.
                    yield return GetBestExitAttack(enterAttack, wrapper).ForeachTime(Time.deltaTime);
                    _forbiddenAoeNodes.Clear();
                    if (wrapper.value == null)
                    {
                         UnityEngine.Debug.LogError("Couldn't find a valid Bite exit for Aeshi Nero!", context.controller);
                         yield break;
                    }

                    // The exit attack found by the search is owned here. It is disposed once its
                    // nodes have been copied into the pooled delayed hit.
                    using (var exitHit = wrapper.value)
                    {
                         var exitingHit = DelayedHit.Pool(dummy, exitHit.Origin, exitHit.Pivot,
                              exitHit.Direction, exitHit.AoeContext.Nodes, this._weaponExitSand);
                         context.delayedHits.Add(exitingHit);
                         context.audioPlayer.SafePlay(_sfxBiteDelayedHit);
                         yield return context.flow.Camera.FocusNode(exitingHit.pivot, _delayedHitCamOffset);
                    }
               }
          }

          /// <summary>
          /// Carries out the bite planned in the previous turn. The boss dives and surfaces at the
          /// stored exit pivot with the exit's direction, then dives again and surfaces back on its
          /// own node facing its original direction. It waits for both attacks before it clears the
          /// hits and the view.
          /// </summary>
          public IEnumerator Turn2_PerformBite()
          {
               context.tacticMap.ClearAllView();
               var controller = context.controller;
               DummyCharacterInstance biteDummy = controller.GetDummy(_weaponExitSand)!;
               EDirection initialDir = context.CurrentDirection;
               // Filled by the pooled `Except` and `PoolAvailableNodesFromSource` calls in the
               // using list below.
               List<Node> biteZone = null;
               List<Node> availableEjectZone = null;
               // The using blocks are nested in order, because each later call reads lists
               // produced by the earlier ones: eject nodes, then the bite zone, then the available
               // eject zone.
               using (context.delayedHits.PoolHits(biteDummy, out var delayedHits))
               using (context.tacticMap.PoolAoeNodes(_ejectPatron, context.CurrentNode, context.CurrentDirection,
                           out List<Node> ejectNodes))
               using (context.tacticMap.Except(ejectNodes, ref biteZone))
               using (context.tacticMap.PoolAvailableNodesFromSource(biteZone, ref availableEjectZone))
               using (PoolableList<WaitForRentetorCoroutine>.Pool(out var attackRoutines))
               using (AttackContext exitAttack = context.attackFactory.CreateAttack(context.tacticMap, biteDummy,
                           context.CurrentNode, context.CurrentNode))
               {
                    // The last delayed hit of this dummy is the exit hit added last in
                    // `Turn1_PrepareBite`.
                    DelayedHit exitHit = delayedHits.Last()!;
                    Node origin = exitHit.origin;
                    Node pivot = exitHit.pivot!;
                    EDirection dir = exitHit.direction;
                    // The hit data is copied into locals first, because clearing the hits may
                    // return the pooled hit objects.
                    context.ClearDelayedHits(_weaponExitSand, true);
                    yield return context.flow.FocusBoss(_bossCamOffset);
                    yield return context.instance.DiveInSand(context.tacticMap);
                    context.instance.SetDirection(dir);
                    biteDummy.BossSetDirection(dir);
                    // The return attack's nodes stay forbidden while both attacks play out.
                    _forbiddenAoeNodes.GetValue.Synchronize(exitAttack.AoeContext.Nodes);
                    using (var attack = context.attackFactory.CreateAttack(context.tacticMap, biteDummy, origin, pivot))
                    {
                         // Both the outbound and the return attack pass `exit` as true, so the
                         // camera moves, the surfacing animation plays and units are launched each
                         // time.
                         yield return Attack(attack, true, availableEjectZone!, attackRoutines);
                         yield return context.instance.DiveInSand(context.tacticMap);
                         context.instance.SetDirection(initialDir);
                         yield return Attack(exitAttack, true, availableEjectZone!, attackRoutines);
                         // The attacks were started without being awaited, and this waits for
                         // every attack routine collected by both calls.
                         yield return CoroutineHelper.WaitForRoutines(attackRoutines);
                    }

                    _forbiddenAoeNodes.Clear();
               }

               // Runs after the using blocks, so it runs only once the pooled lists have been
               // released.
               context.delayedHits.ClearHits(biteDummy);
               context.tacticMap.ClearView();
          }

          /// <summary>
          /// Contains no yield, so its body runs as soon as it is called and it returns null. It
          /// records the full bite zone in front of the boss as a single delayed hit.
          /// </summary>
          public IEnumerator CreateDelayedHitOnBiteZone()
          {
               var controller = context.controller;
               var dummy = controller.GetDummy(_weaponExitSand)!;
               using (context.tacticMap.PoolAoeNodes(this.BiteZonePatron, context.CurrentNode, context.CurrentDirection,
                           out List<Node> biteNodes))
               {
                    DelayedHit h = DelayedHit.Pool(dummy, context.CurrentNode, context.CurrentNode,
                         context.CurrentDirection, biteNodes, this._weaponExitSand);
                    context.delayedHits.Add(h);
               }

               return null;
          }

          /// <summary>
          /// Pooled holder for a pivot and a facing direction.
          /// </summary>
          class ExitSandContext : IPoolable
          {
               public Node pivot = null!;
               public EDirection direction = EDirection.All;

               public void Prepare()
               {
               }

               /// <summary>
               /// Returns the pivot to null and the direction to `All`, so that a reused instance
               /// starts from defaults.
               /// </summary>
               public void ResetElement()
               {
                    this.pivot = null;
                    this.direction = EDirection.All;
               }
          }

          /// <summary>
          /// Picks the exit zone and lowers the required player count step by step. With 2 players
          /// in the bite zone it tries to hit at least 2, then 1, then 0, and stops at the first
          /// success. When no players are present it searches the no-players zone first and,
          /// failing that, the full bite zone.
          /// </summary>
          private IEnumerator GetBestExitAttack(AttackContext enterAttack, PoolableWrapper<AttackContext> attack)
          {
               using (PoolableList<Node>.Pool(out var exitZone))
               using (context.tacticMap.PoolAoeNodes(this.BiteZonePatron, context.CurrentNode, context.CurrentDirection,
                           out List<Node> biteZone))
               {
                    // The player count is taken on the full bite zone, even when the search then
                    // uses the no-players zone.
                    int playersInZone = context.playerParty.UnitsInZoneCount(biteZone);
                    if (playersInZone == 0)
                    {
                         using (context.tacticMap.PoolAoeNodes(_biteZoneNoPlayersPatron, context.CurrentNode,
                                     context.CurrentDirection, out List<Node> zone))
                         {
                              exitZone.Synchronize(zone);
                         }
                    }
                    else
                    {
                         exitZone.Synchronize(biteZone);
                    }

                    var dummy = context.controller.GetDummy(_weaponExitSand)!;
                    // Later tries return at once if an earlier one already set `attack.value`.
                    for (int i = playersInZone; i >= 0; i--)
                    {
                         yield return TryGetBestExitAttack(enterAttack, attack, i, exitZone, dummy);
                    }

                    // `exitZone` was filtered in place by the tries above, so it is reset to the
                    // full bite zone before the fallback search.
                    if (attack.value is null && playersInZone == 0)
                    {
                         exitZone.Synchronize(biteZone);
                         yield return TryGetBestExitAttack(enterAttack, attack, 0, exitZone, dummy);
                    }
               }
          }

          /// <summary>
          /// Changes the list in place, so callers see the ground-only zone afterwards.
          /// </summary>
          private void RemoveNonGroundNodes(List<Node> biteZone)
          {
               // Walks backwards so that `RemoveAt` does not shift entries that have not been
               // checked yet.
               for (int i = biteZone.Count - 1; i >= 0; i--)
               {
                    if (TryGetGroundNode(biteZone[i], out Node groundNode))
                    {
                         biteZone[i] = groundNode;
                    }
                    else
                    {
                         biteZone.RemoveAt(i);
                    }
               }
          }

          /// <summary>
          /// Maps a node to its ground-level node. A node at elevation 0 maps to itself. A raised
          /// node maps only when a destructible prop stands on it and one of the prop's ground
          /// nodes shares its 2D position. Otherwise the result is false and null.
          /// </summary>
          private bool TryGetGroundNode(Node node, out Node groundNode)
          {
               if (node.Elevation() == 0)
               {
                    groundNode = node;
                    return true;
               }

               if (context.tacticMap.TryFindPropModule<Destructible>(node, out var prop))
               {
                    using (prop!.PoolNodes(out List<Node> nodes))
                    {
                         foreach (var n in nodes)
                         {
                              if (n.Elevation() == 0 && n.Match2D(node))
                              {
                                   groundNode = n;
                                   return true;
                              }
                         }
                    }
               }

               groundNode = null;
               return false;
          }

          /// <summary>
          /// Tries random pivots in the zone, and every direction for each pivot, until one attack
          /// qualifies. A qualifying attack hits at least `playersInZone` players, fits inside the
          /// zone and does not overlap the entry attack.
          /// </summary>
          private IEnumerator TryGetBestExitAttack(AttackContext enterAttack, PoolableWrapper<AttackContext> attack,
               int playersInZone, List<Node> zone, DummyCharacterInstance dummy)
          {
               if (attack.value is not null)
               {
                    yield break;
               }

               // Filtering happens before the candidates are pooled, so pivots are drawn from
               // ground nodes only.
               RemoveNonGroundNodes(zone);
               using var pool = zone.Pool(out List<Node> pivotCandidates);
               while (!pivotCandidates.IsNullOrEmpty())
               {
                    Node pivot = pivotCandidates.PopRandom();
                    foreach (EDirection direction in TilemapGraphComputer.AllDirections)
                    {
                         dummy.BossSetDirection(direction);
                         // The attack takes the dummy's direction, which is why the direction is
                         // set on the line above.
                         var _attack = context.attackFactory.CreateAttack(context.tacticMap, dummy, pivot, pivot);
                         if (_attack.CountPlayersHit() < playersInZone
                             || !zone.Contains(_attack.AoeContext.Nodes)
                             || _attack.AoesOverlap(enterAttack))
                         {
                              // A rejected candidate is disposed and costs one frame, so a large
                              // zone spreads the search over many frames.
                              _attack.Dispose();
                              yield return null;
                         }
                         else
                         {
                              // An accepted attack is not disposed here; the caller that owns the
                              // wrapper must dispose it.
                              attack.value = _attack;
                              yield break;
                         }
                    }
               }
          }

          /// <summary>
          /// Fires one real attack with its staging. Camera and animation routines go into a local
          /// list that is awaited at the end, while the attack routine goes into `attackRoutines`
          /// for the caller to await.
          /// </summary>
          private IEnumerator Attack(AttackContext attack, bool exit, List<Node> availableEjectZone,
               List<WaitForRentetorCoroutine> attackRoutines)
          {
               using PoolableList<WaitForRentetorCoroutine> localRoutines = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
               AeshiNeroInstance instance = context.instance;
               TacticMapGraph tacticMap = context.tacticMap;
               Node pivot = attack.Pivot;
               if (exit)
               {
                    context.flow.Camera.FocusNode(pivot, _bossCamOffset).StartAndAddRoutine(routines);
                    instance.ExitSand(tacticMap, pivot).StartAndAddRoutine(routines);
               }
               else
               {
                    instance.DiveInSand(tacticMap).StartAndAddRoutine(routines);
               }

               // Started without tracking, so nothing waits for the effect to finish.
               CoroutineHelper.StartCoroutine(FxPlayer.Play(_fxExitSand.Get(pivot.ElevatedPosition)));
               // Attacks built by the factory for planning are dummies, and this flag must be
               // cleared before the attack manager resolves it.
               attack.SetIsDummy(false);
               context.attackManager.Attack(attack).StartAndAddRoutine(attackRoutines);
               PoolableProjectileConfig config = default;
               // When the weapon has a projectile config for this direction, its frame count
               // replaces the delay and the config is freed right away.
               if (_fxTable.TryGetProjectileConfig(_weaponExitSand, attack.Direction, ref config))
               {
                    _framesBeforeFire = config.framesBeforeFire;
                    config.Free();
               }

               // The launch waits the same number of frames the projectile waits before firing, so
               // units fly up when the hit lands.
               yield return Tick.WaitForFrames(_framesBeforeFire);
               if (exit)
               {
                    LaunchUnits(attack, availableEjectZone, attackRoutines);
               }

               yield return CoroutineHelper.WaitForRoutines(routines);
          }

          /// <summary>
          /// Gets the pooled list of targets the attack hit, and releases it once all launches have
          /// started.
          /// </summary>
          private void LaunchUnits(AttackContext attack, List<Node> availableEjectZone, List<WaitForRentetorCoroutine> launches)
          {
               using (attack.PoolTargetsHit(out var targets))
               {
                    StartLaunches(attack, targets, availableEjectZone, launches);
               }
          }

          /// <summary>
          /// Launches every hit target, then every dead player who was not among the targets but
          /// lies inside the attack area. Those corpses fall back onto their own node.
          /// </summary>
          private void StartLaunches(AttackContext attack, List<Target> targets, List<Node> availableEjectZone, List<WaitForRentetorCoroutine> launches)
          {
               // Copy of the party, so removing the targeted players does not touch the party
               // itself.
               using var playerCopy = PoolableList<CharacterInstance>.Pool(context.playerParty.AllInstances, out var playerUnits);
               Node exit = null;
               CharacterInstance character = default;
               foreach (var target in targets)
               {
                    // A killed target reuses the node of the most recent surviving target. If no
                    // target has survived yet, that node is null and the unit is only lifted.
                    if (!attack.Killed(target))
                    {
                         exit = target.GetNode();
                    }

                    // Leaves in `playerUnits` only the players the attack did not report as
                    // targets.
                    if (target.IsPlayer() && target.TryGetCharacterTarget(ref character))
                    {
                         playerUnits.Remove(character);
                    }

                    LaunchUnit(target, exit).StartAndAddRoutine(launches);
               }

               foreach (var p in playerUnits)
               {
                    if (!p.Alive && p.CurrentNode is not null && attack.AoeContext.Contains(p.CurrentNode))
                    {
                         exit = p.CurrentNode;
                         LaunchCorpse(p, exit).StartAndAddRoutine(launches);
                    }
               }
          }

          /// <summary>
          /// Lifts the target by `_launchVerticalOffset`, moves it onto the elevated position of
          /// `exit`, and then assigns the node. Targets with no transform skip both moves but still
          /// get the node.
          /// </summary>
          private IEnumerator LaunchUnit(Target target, Node exit)
          {
               Transform unit = null;
               if (target.TryGetTransform(ref unit))
               {
                    yield return unit.LerpPosition(this._launchDuration,
                         unit.position + _launchVerticalOffset * Vector3.up);
               }

               // With no exit node the unit stays at its raised position and keeps its old node.
               if (exit is null)
               {
                    yield break;
               }

               if (unit != null)
               {
                    yield return unit.LerpPosition(_launchDuration, exit.ElevatedPosition);
               }

               // A target may be a character or a vehicle, and each one moved is given the new
               // node.
               CharacterInstance character = default;
               if (target.TryGetCharacterTarget(ref character))
               {
                    character.SetNode(exit);
               }

               VehicleInstance vehicle = default;
               if (target.TryGetVehicleTarget(ref vehicle))
               {
                    vehicle.SetNode(exit);
               }
          }

          /// <summary>
          /// Same lift-and-land motion as `LaunchUnit`, for a character that is not a hit target.
          /// The lift always runs, since a character always has a transform.
          /// </summary>
          private IEnumerator LaunchCorpse(CharacterInstance unit, Node exit)
          {
               var unitTransform = unit.transform;
               yield return unitTransform.LerpPosition(_launchDuration,
                    unitTransform.position + _launchVerticalOffset * Vector3.up);
               if (exit is null)
               {
                    yield break;
               }

               if (unitTransform != null)
               {
                    yield return unitTransform.LerpPosition(_launchDuration, exit.ElevatedPosition);
               }

               unit.SetNode(exit);
          }
     }
}
