/*
 * Runs a boss turn by turn on the tactic map by handing work to three serialized behaviour assets
 * for attacks, supporters and grenades, which all share one OneilContext built in Init. Init has
 * to run first, because each turn hook returns early while Context or its ONeil is null. A turn
 * starts with Context.Focus, grenade revenge and the attack start step, and ends with supporter
 * buffs, supporter spawning and the attack end step. Intro and left-map post-processes drive the
 * boss view's animations, and PoolActions gathers choices from all three behaviours.
 */
using DG.Tweening;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.FSM;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.MetalSlug.TacticMap.FX;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    [CreateAssetMenu(fileName = "AllenONeilController", menuName = "MetalSlug/Bosses/Abul and Allen/AllenONeilController")]
    internal class AllenONeilController : BaseCharacterProxyBossController
    {
        [SerializeField] AudioEvent _arrivalSfx;
        [SerializeField] OneilAttack _attack;
        [SerializeField] OneilSupporters _supporters;
        [SerializeField] OneilGrenade _grenade;
        OneilContext Context { get; set; }

        /// <summary>
        /// Builds the context from the proxy boss and gives the same instance to each behaviour. It
        /// then hides the unit's view and shadow, cancels its loop and clears it. It returns null,
        /// so it yields no frames.
        /// </summary>
        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss, CharacterInstance unit)
        {
            // The as-cast gives null when boss is not a BossInstanceCharacterProxy, and that null
            // is still passed to GetContext.
            var proxy = boss as BossInstanceCharacterProxy;
            Context = _contextProvider.GetContext<OneilContext, BossInstanceCharacterProxy, AllenONeilController, AllenONeilData>(proxy, this, null);
            Context.aiController = _aiController;
            _attack.Context = Context;
            _supporters.Context = Context;
            _grenade.Context = Context;
            Context.Attack = _attack;

            unit.View.Hide();
            unit.ShowShadow(false, false);
            unit.View.CancelLoop();
            unit.View.ClearAll();

            return null;
        }

        internal override IEnumerator Prepare()
        {
            if (Context == null || Context.ONeil.IsNull()) yield break;
            yield return _supporters.InitialSpawn();
        }

        /// <summary>
        /// The opening turn runs only the attack end step, with none of the turn-start work.
        /// </summary>
        internal override IEnumerator Turn0()
        {
            if (Context == null || Context.ONeil.IsNull()) return null;
            return _attack.TurnEnd();
        }

        /// <summary>
        /// The order is fixed: focus first, then grenade revenge, then the attack's turn start.
        /// </summary>
        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (Context == null || Context.ONeil.IsNull()) yield break;
            yield return Context.Focus();
            yield return _grenade.GrenadeRevenge();
            yield return _attack.TurnStart();
        }

        /// <summary>
        /// Buffs are applied before spawning, and the attack's end step runs last.
        /// </summary>
        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (Context == null || Context.ONeil.IsNull()) yield break;
            yield return _supporters.ApplyBuffs();
            yield return _supporters.TrySpawn();
            yield return _attack.TurnEnd();
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, CharacterInstance boss, BossData data)
        {
            // Only a living boss that uses the AllenONeil view gets its facing reset and is
            // revealed. Every case then falls through to the base restore.
            if (boss.IsNotNull() && boss.Alive)
            {
                var view = boss.View as AllenONeilCharacterInstanceView;
                if (view is not null)
                {
                    view.ResetDirection(boss.CurrentDirection);
                    view.BossReveal();
                }
            }
            return base.Restore(tacticMap, boss, data);
        }

        internal IEnumerator PlayIntroPostProcess(TacticMapGraph tacticMap, BossInstance boss)
        {
            // This skips a boss with no character instance and one that has already left, meaning
            // it is dead and has no node.
            if (!TryGetCharacterInstance(boss, out var bossInstance)) yield break;
            if (HasLeft(bossInstance)) yield break;

            // A boss that is dead but still on a node gets no intro.
            if (bossInstance.Alive)
            {
                var view = bossInstance.View as AllenONeilCharacterInstanceView;
                if (view is not null)
                {
                    yield return view.PrepareIntro();
                    yield return view.PlayIntro(view.CurrentDirection, BossSheet, _arrivalSfx);
                }
            }
        }

        /// <summary>
        /// Returns true only for a boss that is dead but still on a node and uses the AllenONeil
        /// view. Any other boss gives false and a null postProcess.
        /// </summary>
        internal bool TryLeftMapPostProcess(TacticMapGraph tacticMap, BossInstance boss, out IEnumerator postProcess)
        {
            if (!TryGetCharacterInstance(boss, out var bossInstance))
            {
                postProcess = null;
                return false;
            }
            if (HasLeft(bossInstance))
            {
                postProcess = null;
                return false;
            }

            if (!bossInstance.Alive)
            {
                if (bossInstance.View is AllenONeilCharacterInstanceView view)
                {
                    // The left-map animation, hiding the body and Die are chained in that order.
                    postProcess = view.PlayLeftMap()
                                        .Append(bossInstance.HideDead())
                                        .Append(bossInstance.Die());
                    return true;
                }
            }
            postProcess = null;
            return false;
        }

        public IEnumerator OnSupporterKilled(AttackContext attack) => _supporters.OnSupporterKilled(attack);

        public IEnumerator GrenadeReaction(CharacterInstance target) => _grenade.GrenadeReaction(target);

        /// <summary>
        /// Rents a pooled list and fills it with choices from the attack, supporters and grenade
        /// behaviours in that order. The caller keeps the returned handle, which owns attacks.
        /// </summary>
        public PoolableList<SAttackChoice> PoolActions(out List<SAttackChoice> attacks)
        {
            var pool = PoolableList<SAttackChoice>.Pool(out attacks);

            _attack.FillChoices(attacks);
            _supporters.FillChoices(attacks);
            _grenade.FillChoices(attacks);

            return pool;
        }

        /// <summary>
        /// Runs a full turn start and turn end back to back with the graph and instance stored in
        /// the context. It reads Context directly, so Init must have run.
        /// </summary>
        internal IEnumerator ForceTurn()
        {
            yield return TurnStart(Context.Graph, Context.instance);
            yield return TurnEnd(Context.Graph, Context.instance);
        }

        internal PoolableDictionary<string, Node> PoolJumpTargets(OneilAttack.EJumpTarget target, out Dictionary<string, Node> ids) => _attack.PoolJumpTargets(target, out ids);

        internal IEnumerator Jump(Node node) => _attack.Jump(node);

        /// <summary>
        /// A dead boss that still has a node has not left yet. That is the case
        /// TryLeftMapPostProcess animates.
        /// </summary>
        bool HasLeft(CharacterInstance boss) => !boss.Alive && boss.CurrentNode == null;
    }
}
