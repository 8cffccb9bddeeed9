/*
 * Gives boss behaviours one object through which they reach the shared tactic-map services, build
 * and run attacks with the boss's dummy character, manage pending delayed hits, and play
 * animations, effects, narration and sounds. The abstract base only holds service references;
 * BossContextProvider.GetContext assigns them along with the typed instance and controller of the
 * generic subclass. Nearly every helper resolves the acting character through GetBoss, GetModule
 * and GetDummy, so overriding those three redirects attacks, effects and sound positions together.
 * Coroutine helpers that pool attacks or lists release them only after the work they wrap has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Damage;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.MetalSlug.TacticMap.Narration;
using Rentetor.MetalSlug.TacticMap.Path;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public abstract class BossContext
    {
        #region Readonly Members

        internal BossModuleSheet mainModule;
        internal AiController aiController;
        internal TacticMapFlowManager flow;

        internal TilemapGraph tilemapGraph;
        internal FlowPostProcess removeRoomPostProcess;
        internal AttackFactory attackFactory;
        internal AttackManager attackManager;
        internal AttackPostProcess attackPostProcess;
        internal DelayedHitsListValue delayedHits;
        internal TacticMapFactory tacticMapFactory;
        internal PropModuleConfigTable propModuleConfigTable;
        internal CanReviveComputer canRevive;
        internal CharacterParty playerParty;
        internal CharacterParty enemyParty;
        internal AudioPlayer audioPlayer;
        internal CharacterNarrationFactory narration;
        internal UnitsRangeCache unitsRangeCache;
        internal PathFactory pathFactory;

        #endregion
    }

    /// <summary>
    /// Instance and Controller fix the concrete boss types; Data is unconstrained and only types
    /// the saveableData field.
    /// </summary>
    public class BossContext<Instance, Controller, Data> : BossContext, IBossContext
        where Instance : BossInstance
        where Controller : BaseBossController
    {
        #region Fields

        internal Instance instance;
        internal Controller controller;
        internal Data saveableData;

        #endregion

        #region Properties

        public TacticMapGraph Graph => flow.TacticMap;

        #endregion

        #region Internal Methods

        /// <summary>
        /// These are virtual, so overriding them changes the node that PlayCurrentPosition and
        /// Play(FxSortHandle) use.
        /// </summary>
        internal virtual Node CurrentNode => GetBoss().CurrentNode;
        internal virtual EDirection CurrentDirection => GetBoss().CurrentDirection;

        internal List<TacticMapRoom> Rooms => Graph.RevealedRoomsContext.RevealedRooms;

        internal PoolableList<Node> PoolNodes(out List<Node> nodes) => GetBoss().PoolNodes(Graph, out nodes);
        /// <summary>
        /// Collects the boss's nodes into a pooled list, fills bounds from them by ref and returns
        /// what GetBounds gives back. The node list is released before returning, and bounds starts
        /// at default so it holds a value even if nothing is written.
        /// </summary>
        internal SDisposableDummy GetBounds(out BoundsInt bounds)
        {
            bounds = default;
            using (PoolNodes(out var nodes))
            {
                return nodes.GetBounds(ref bounds);
            }
        }
        
        /// <summary>
        /// Every weapon-based helper goes through here, so the dummy comes from GetBoss().Equip
        /// with the current module and the given weapon before any attack or value is computed.
        /// </summary>
        internal virtual CharacterInstance GetDummy(WeaponSheet weapon) => GetBoss().Equip(GetModule(), weapon);

        internal WeaponInstance GetWeaponInstance(WeaponSheet weapon) => GetDummy(weapon).EquippedWeapon;

        internal int WeaponValue(WeaponSheet weapon, Characteristics.Characteristic characteristic)
            => GetWeaponInstance(weapon).GetValue(characteristic);

        /// <summary>
        /// Builds an attack from the dummy's own node toward pivot with its cost forced to zero;
        /// the range overload below leaves the factory's cost as it is. Both call SetIsDummy(false)
        /// on the result.
        /// </summary>
        internal AttackContext GetAttack(WeaponSheet weapon, Node pivot)
        {
            var dummy = GetDummy(weapon);
            var attack = attackFactory.CreateAttack(Graph, dummy, dummy.CurrentNode, pivot);
            attack.SetCost(0);
            attack.SetIsDummy(false);
            return attack;
        }

        internal AttackContext GetAttack(AttackRangeContext range, WeaponSheet weapon, Node pivot)
        {
            var dummy  = GetDummy(weapon);
            var attack = attackFactory.CreateAttack(range, Graph, dummy, dummy.CurrentNode, pivot);
            attack.SetIsDummy(false);
            return attack;
        }

        /// <summary>
        /// Turns one weapon's pending delayed hits into attacks. The hit list is a temporary
        /// released on return, but the attacks list belongs to the returned poolable and is
        /// released when the caller disposes it.
        /// </summary>
        internal PoolableList<AttackContext> PoolAttacks(WeaponSheet weapon, out List<AttackContext> attacks)
        {
            var                     poolable = PoolableList<AttackContext>.Pool(out attacks);
            using var               _        = PoolDelayedHits(weapon, out var hits);
            foreach (var hit in hits)
            {
                var attack = GetAttack(hit);
                attacks.Add(attack);
            }
            return poolable;
        }
        /// <summary>
        /// The attack is disposed only after both the attack and its post-processing have been
        /// yielded, because a using declaration in an iterator ends when the iterator finishes.
        /// </summary>
        internal IEnumerator PerformAttack(WeaponSheet weapon, Node pivot)
        {
            using var attack = GetAttack(weapon, pivot);
            yield return PerformAttack(attack);
        }

        /// <summary>
        /// Post-processing starts only after the attack coroutine has completed.
        /// </summary>
        internal IEnumerator PerformAttack(AttackContext attack)
        {
            yield return attackManager.Attack(attack);
            yield return attackPostProcess.PostProcess(attack);
        }

        internal IEnumerator PerformAttack(DelayedHit hit)
        {
            using var attack = GetAttack(hit);
            yield return PerformAttack(attack);
        }

        internal AttackContext GetAttack(DelayedHit hit) => GetAttack(hit.weaponSheet, hit.pivot);

        /// <summary>
        /// Attacks are built from the stored hits before ClearDelayedHits removes them, so the hits
        /// can be cleared and the view redrawn while the attacks still carry their pivots. In the
        /// reverse order no hits would be left to build from.
        /// </summary>
        internal IEnumerator PerformDelayedHits(WeaponSheet weapon, Vector2Int randomDelay, FxSortHandle impactFx)
        {
            using var _       = PoolAttacks(weapon, out var attacks);
            ClearDelayedHits(weapon, true);
            yield return PlayAttacks(attacks, randomDelay, impactFx);
            yield return PostProcessAttacks(attacks);
            attacks.FreeAndClear();
        }

        /// <summary>
        /// The camera is focused on all targets once, up front. Each attack then starts with
        /// IgnoreCameraFocus set, next to an impact effect that is not waited on. Attacks overlap:
        /// after starting one, the loop waits a number of frames that RandomHelper draws from
        /// randomDelay, so (2, 6) staggers the starts by a few frames. Only after the last start
        /// does it wait for all collected attack routines.
        /// </summary>
        internal IEnumerator PlayAttacks(List<AttackContext> attacks, Vector2Int randomDelay, FxSortHandle impactFx)
        {
            using var _     = PoolableList<WaitForRentetorCoroutine>.Pool(out var routines);
            yield return flow.FocusTargets(attacks);
            foreach (var attack in attacks)
            {
                attack.IgnoreCameraFocus = true;
                CoroutineHelper.StartCoroutine(Play(impactFx, attack.Pivot));
                CoroutineHelper.StartAndAddRoutine(attackManager.Attack(attack), routines);
                var frames = RandomHelper.RandomRange(randomDelay, true);
                yield return Tick.WaitForFrames(frames);
            }

            yield return CoroutineHelper.WaitForRoutines(routines);
        }

        /// <summary>
        /// Runs one attack at a time, and in the callers here only after PlayAttacks has finished
        /// every attack.
        /// </summary>
        internal IEnumerator PostProcessAttacks(List<AttackContext> attacks)
        {
            foreach (var attack in attacks)
            {
                yield return attackPostProcess.PostProcess(attack);
            }
        }

        /// <summary>
        /// Same sequence as the end of PerformDelayedHits, but for attacks the caller supplies. It
        /// ends with FreeAndClear on the caller's list, so those attacks should not be used
        /// afterwards.
        /// </summary>
        internal IEnumerator PerformAndFreeAttacks(List<AttackContext> attacks, Vector2Int randomDelay, FxSortHandle impactFx)
        {
            yield return PlayAttacks(attacks, randomDelay, impactFx);
            yield return PostProcessAttacks(attacks);
            attacks.FreeAndClear();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The temporary attack is disposed when this method returns, so the pooled hit is produced
        /// from it before that.
        /// </summary>
        public DelayedHit GetDelayedHit(WeaponSheet weapon, Node pivot)
        {
            using var attack = GetAttack(weapon, pivot);
            return DelayedHit.Pool(attack);
        }

        internal DelayedHit GetDelayedHit(WeaponSheet weapon, CharacterInstance target)
            => DelayedHit.Pool(GetDummy(weapon), target, weapon);

        internal IEnumerator AnnounceDelayedHit(WeaponSheet weapon, Node pivot)
        {
            var hit = GetDelayedHit(weapon, pivot);
            yield return delayedHits.AnnounceDelayedHit(hit);
        }

        internal IEnumerator AnnounceDelayedHit(DelayedHit hit) { yield return delayedHits.AnnounceDelayedHit(hit); }
        internal IEnumerator AnnounceDelayedHits(List<DelayedHit> hits) { yield return delayedHits.AnnounceDelayedHits(hits); }

        /// <summary>
        /// Pools all delayed hits held for the weapon's dummy, then keeps only those of this
        /// weapon. The loop runs backwards so RemoveAt does not shift entries not yet visited: for
        /// [A(w1), B(w2), C(w1)] and w1, i=2 keeps C, i=1 removes B and i=0 keeps A.
        /// </summary>
        internal PoolableList<DelayedHit> PoolDelayedHits(WeaponSheet weapon, out List<DelayedHit> hits)
        {
            var dummy    = GetDummy(weapon);
            var poolable = delayedHits.PoolHits(dummy, out hits);
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                if (hits[i].weaponSheet != weapon)
                {
                    hits.RemoveAt(i);
                }
            }
            return poolable;
        }

        internal bool HasDelayedHits(WeaponSheet weapon)
        {
            using var _ = PoolDelayedHits(weapon, out var hits);
            return hits.Count > 0;
        }

        /// <summary>
        /// Only the hit reference is handed out; the filtered list goes back to the pool when this
        /// returns.
        /// </summary>
        internal bool TryGetFirstHit(WeaponSheet weapon, out DelayedHit hit)
        {
            using var _ = PoolDelayedHits(weapon, out var hits);
            if (hits.IsNullOrEmpty())
            {
                hit = null;
                return false;
            }
            hit = hits[0];
            return true;
        }

        /// <summary>
        /// The bool from TryGetFirstHit is ignored. Success depends only on a non-null pivot, which
        /// also rejects a hit whose pivot is null.
        /// </summary>
        internal bool TryGetFirstHitPivot(WeaponSheet weapon, out Node pivot)
        {
            TryGetFirstHit(weapon, out var hit);
            pivot = hit?.pivot;
            return pivot is not null;
        }

        /// <summary>
        /// Captures the plain dummy's equipped weapon, equips the requested one to clear that
        /// weapon's hits, then sets the captured weapon back so the dummy ends as it began. When
        /// requested, the redraw happens while the requested weapon is still set.
        /// </summary>
        internal void ClearDelayedHits(WeaponSheet weapon, bool redrawView = false)
        {
            var previousWeapon = GetDummy().EquippedWeapon;
            var dummy    = GetDummy(weapon);
            delayedHits.ClearHits(dummy, weapon);
            if (redrawView)
            {
                Graph.RedrawView();
            }
            dummy.SetWeapon(previousWeapon);
        }

        /// <summary>
        /// Each player character gets the same AddStatus call with false that RemoveStatus makes,
        /// before the weapon's hits are cleared.
        /// </summary>
        internal void ClearDelayedHits(WeaponSheet weapon, Status status, bool redrawView = false)
        {
            foreach (var playerCharacter in playerParty.Instances)
            {
                playerCharacter.AddStatus(null, status, false);
            }
            ClearDelayedHits(weapon, redrawView);
        }

        /// <summary>
        /// Clears through the dummy as it is currently equipped, without choosing a weapon.
        /// </summary>
        internal void ClearDelayedHits()
        {
            var dummy    = GetDummy();
            delayedHits.ClearHits(dummy);
        }

        /// <summary>
        /// The status is applied to the target before the hit is created.
        /// </summary>
        internal DelayedHit GetDelayedHit(WeaponSheet weapon, CharacterInstance target, Status status)
        {
            target.AddStatus(null, status);
            return GetDelayedHit(weapon, target);
        }

        /// <summary>
        /// Draws targets from a pooled list of living player units, which is released on return,
        /// after the overload below has used it.
        /// </summary>
        internal PoolableList<DelayedHit> GetStatusHits(WeaponSheet weapon, Status status, int hitsCount,
            out List<DelayedHit> hits)
        {
            using var _     = playerParty.PoolActualPlayerUnitsAlive(out var alivePlayerCharacters);
            return GetStatusHits(weapon, status, hitsCount, alivePlayerCharacters, out hits);
        }

        /// <summary>
        /// At most one hit per unit: with 3 units and hitsCount 5 the loop runs 3 times, and with 5
        /// units and hitsCount 2 it runs twice. PopRandom is called on the units list that was
        /// passed in.
        /// </summary>
        internal PoolableList<DelayedHit> GetStatusHits(WeaponSheet weapon, Status status, int hitsCount, List<CharacterInstance> units, out List<DelayedHit> hits)
        {
            var poolable = PoolableList<DelayedHit>.Pool(out hits);
            var iterations = Mathf.Min(units.Count, hitsCount);
            for (int i = 0; i < iterations; i++)
            {
                var chosenUnit = units.PopRandom();
                var hit        = GetDelayedHit(weapon, chosenUnit, status);
                hits.Add(hit);
            }
            return poolable;
        }

        internal void RemoveStatus(Status status)
        {
            foreach (var character in playerParty.Instances)
            {
                character.AddStatus(null, status, false);
            }
        }

        internal void RemoveEnemyStatus(Status status)
        {
            foreach (var character in enemyParty.Instances)
            {
                character.AddStatus(null, status, false);
            }
        }

        internal FollowScope FollowBoss() => FollowBoss(Vector2.zero);
        /// <summary>
        /// The camera follows the boss transform through the returned scope. FollowBoss() uses a
        /// zero offset with clamping on.
        /// </summary>
        internal FollowScope FollowBoss(Vector2 offset, bool clamp = true)
            => flow.Camera.FollowTargetScope(GetBoss().transform, offset, clamp);

        #endregion

        #region Virtual

        internal virtual IEnumerator PlayAnim(string anim, string loop = null) => GetBoss().PlayAnim(anim, loop);

        internal virtual IEnumerator PlayAnimCancelLoop(string anim, string loop = null)
        {
            GetBoss().CancelLoop();
            yield return GetBoss().PlayAnim(anim, loop);
        }
        internal virtual void LoopAnim(string loop) => GetBoss().LoopAnim(loop);

        #region Fx

        /// <summary>
        /// Places the effect at the boss position in the boss renderer's sorting layer, one sorting
        /// order higher, so Unity draws it in front of the boss sprite.
        /// </summary>
        internal Fx.FxConfig GetFx(Fx.FxHandle handle)
        {
            var       boss  = GetBoss();
            var       pos   = boss.transform.position;
            var       layer = boss.Renderer.sortingLayerName;
            var       order = boss.Renderer.sortingOrder + 1;
            return handle.Get(pos, false, order, layer, null, 0, Vector3.zero, 0);
        }

        internal IEnumerator PlayFx(Fx.FxHandle handle) => Fx.FxPlayer.Play(GetFx(handle));

        /// <summary>
        /// These overloads differ only in where the position comes from. Sorting layer and order
        /// are used as given, not taken from the boss renderer.
        /// </summary>
        internal IEnumerator PlayFx(
            Fx.FxHandle handle,
            string      sortingLayer,
            int         sortingOrder)
        {
            var pos = GetBoss().transform.position;

            var config = handle.Get(
                pos,
                false,
                sortingOrder,
                sortingLayer,
                null, 0, Vector3.zero, 0);
            return Fx.FxPlayer.Play(config);
        }

        internal IEnumerator PlayFx(
            Fx.FxHandle handle,
            Node        node,
            string      sortingLayer,
            int         sortingOrder)
        {
            var pos = node.ElevatedPosition;

            var config = handle.Get(
                pos,
                false,
                sortingOrder,
                sortingLayer,
                null, 0, Vector3.zero, 0);
            return Fx.FxPlayer.Play(config);
        }

        internal IEnumerator PlayFx(
            Fx.FxHandle handle,
            Vector3     pos,
            string      sortingLayer,
            int         sortingOrder)
        {
            var config = handle.Get(
                pos,
                false,
                sortingOrder,
                sortingLayer,
                null, 0, Vector3.zero, 0);
            return Fx.FxPlayer.Play(config);
        }

        /// <summary>
        /// Plays at node without moving the dummy; the overload below first moves the dummy to
        /// CurrentNode and passes no node.
        /// </summary>
        internal IEnumerator Play(FxSortHandle fx, Node node)
        {
            return fx.Play(Graph, GetDummy(), node);
        }

        internal IEnumerator Play(FxSortHandle fx)
        {
            var dummy = GetDummy();
            dummy.SetNode(CurrentNode);
            yield return fx.Play(Graph, dummy, null);
        }

        #endregion
        #endregion
        
        #region Margaret

        /// <summary>
        /// Created on first use with room for 10. It lives as long as this context, so
        /// once-per-mission tracking is kept per context instance.
        /// </summary>
        private List<BossMargaretReaction> PlayedReactions =>
            _playedReactions ??= new List<BossMargaretReaction>(10);

        private List<BossMargaretReaction> _playedReactions;

        /// <summary>
        /// The condition reads as null OR no line OR (once per mission AND already played), since
        /// &amp;&amp; binds tighter than ||. A skipped reaction returns CoroutineHelper.NoWait so
        /// the result can be yielded either way. Every played reaction is recorded, including ones
        /// not limited to once per mission.
        /// </summary>
        public IEnumerator MargaretReaction(BossMargaretReaction reaction)
        {
            if (reaction.IsNull()
                || !reaction.TryGetLine(out var line)
                || reaction.OncePerMission && PlayedReactions.Contains(reaction))
            {
                return CoroutineHelper.NoWait;
            }
            PlayedReactions.Add(reaction);
            return narration.PlayMargaretFirstUnit(line, audio: true);
        }
        
        /// <summary>
        /// Same rules as above, and a null target is also skipped before anything is recorded. The
        /// line goes through PlayMargaretText on target.
        /// </summary>
        public IEnumerator MargaretReaction(BossMargaretReaction reaction, CharacterInstance target)
        {
            if (reaction.IsNull() 
                || target.IsNull() 
                || !reaction.TryGetLine(out var line) 
                || reaction.OncePerMission && PlayedReactions.Contains(reaction))
            {
                return CoroutineHelper.NoWait;
            }
            PlayedReactions.Add(reaction);
            return narration.PlayMargaretText(target, line);
        }

        #endregion

        #region Virtual

        internal virtual BossInstance GetBoss() => instance;
        internal virtual BossModuleSheet GetModule() => mainModule;
        /// <summary>
        /// Returns the boss's DummyCharacter as it is, equipping nothing, unlike GetDummy(weapon).
        /// </summary>
        internal virtual CharacterInstance GetDummy() => GetBoss().DummyCharacter;

        #endregion

        #region Play

        internal IAudioEventPlayer Play(AudioEvent sfx)
            => audioPlayer.SafePlay(sfx);

        /// <summary>
        /// A null node falls back to the default Vector3, the world origin.
        /// </summary>
        internal IAudioEventPlayer Play(AudioEvent sfx, Node node)
            => Play(sfx, node?.ElevatedPosition ?? default);

        internal IAudioEventPlayer PlayCurrentPosition(AudioEvent sfx)
            => Play(sfx, CurrentNode);

        /// <summary>
        /// A missing boss passes a null transform on to SafePlay.
        /// </summary>
        internal IAudioEventPlayer PlayTransform(AudioEvent sfx) => Play(sfx, GetBoss()?.transform);
        
        internal IAudioEventPlayer Play(AudioEvent sfx, Vector3 world)
            => audioPlayer.SafePlay(sfx, world);

        internal IAudioEventPlayer Play(AudioEvent sfx, Transform transform)
            => audioPlayer.SafePlay(sfx, transform);

        /// <summary>
        /// Unlike the other overloads, this one calls Play rather than SafePlay and passes the
        /// parameter dictionary by name.
        /// </summary>
        internal IAudioEventPlayer Play(AudioEvent sfx, Transform transform, Dictionary<string, float> sfxParams)
            => audioPlayer.Play(sfx, transform: transform, sfxParams: sfxParams);

        #endregion
    }
}
