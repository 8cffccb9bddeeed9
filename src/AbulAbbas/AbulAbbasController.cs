/*
 * Boss controller that drives the fight through four attack components sharing a single
 * AbulContext. Init must run first: it builds the context, hands it to each component and hides
 * the unit. Every turn start and turn end focuses the camera, then dispatches on the parity of
 * Turns. Even turns perform buffs and whirlwind, and also teleport and spawn once Turns is above
 * 1; they end by preparing buffs and whirlwind. Odd turns perform buffs and whirlwind and end by
 * preparing all four. Save and Restore carry the context's saveable data inside BossData.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    #region ASSET CREATION
    [CreateAssetMenu(fileName = "AbulAbbasController", menuName = "MetalSlug/Bosses/Abul and Allen/" + "AbulAbbasController")]
    #endregion
    public class AbulAbbasController : BaseCharacterProxyBossController
    {
        #region FIELDS
        [SerializeField] private AudioEvent _arrivalSfx;

        [SerializeField] private AbulBuffs _buffs;
        [SerializeField] private AbulWhirlwind _whirlwind;
        [SerializeField] private AbulTeleportation _teleportation;
        [SerializeField] private AbulSpawn _spawn;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The context is null until Init runs. The turn methods check for that, but Restore, Save,
        /// Focus and ForceTurn dereference it directly.
        /// </summary>
        private AbulContext Context { get; set; }

        public int Turns => Context.Turns;

        public AbulSpawn Spawn => _spawn;
        public AbulTeleportation Teleportation => _teleportation;
        #endregion //PROPERTIES

        #region EXPOSED METHODS
        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss, CharacterInstance unit) //Always start by this method in your BossController
        {
            var proxy = boss as BossInstanceCharacterProxy;
            // A single context instance is shared by reference with all four components, so they
            // all see the same turn count and saved data.
            Context = _contextProvider.GetContext<AbulContext, BossInstanceCharacterProxy, AbulAbbasController, AbulAbbasData>(proxy, this, null);
            _buffs.Context = Context;
            _whirlwind.Context = Context;
            _teleportation.Context = Context;
            _spawn.Context = Context;

            // The unit starts hidden, with no shadow and cleared animations. The intro's
            // BossReveal makes it visible later.
            unit.View.Hide();
            unit.ShowShadow(false, implyConditions: false);
            unit.View.CancelLoop();
            unit.View.ClearAll();

            yield break;
        }
        /// <summary>
        /// Turn 0 only prepares, through Turn1End, so the first turn start has buffs and whirlwind
        /// ready to perform.
        /// </summary>
        internal override IEnumerator Turn0()
        {
            if (Context == null || Context.Abul.IsNull()) yield break;

            yield return Focus();
            yield return Turn1End();
        }
        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (Context == null || Context.Abul.IsNull()) yield break;
            yield return Focus();
            yield return Turn(isTurnStart: true);
        }
        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            if (Context == null || Context.Abul.IsNull())
                yield break;

            yield return Focus();
            yield return Turn(isTurnStart: false);
        }
        /// <summary>
        /// This method has no yield, so it runs its body as soon as it is called and simply returns
        /// the base enumerator. Saved data is restored before the view is re-revealed.
        /// </summary>
        internal override IEnumerator Restore(TacticMapGraph tacticMap, CharacterInstance boss, BossData data)
        {
            Context.saveableData = data.abulAbbas;
            if (boss.IsNotNull() && boss.Alive)
            {
                if (boss.View is AbulAbbasCharacterInstanceView abul)
                {
                    abul.ResetDirection(boss.CurrentDirection);
                    abul.BossReveal();
                }
            }
            return base.Restore(tacticMap, boss, data);
        }

        internal override BossData Save(TacticMapGraph tacticMap, CharacterInstance boss, BossData bossData = default)
        {
            bossData.abulAbbas = Context.saveableData;
            return base.Save(tacticMap, boss, bossData);
        }

        internal IEnumerator PlayIntroPostProcess(TacticMapGraph tacticMap, BossInstance boss)
        {
            // Nothing plays if the unit is missing or has already left. A unit that is dead but
            // still on a node also skips the intro.
            if (!TryGetCharacterInstance(boss, out var unit) || HasLeft(unit)) yield break;
            if (unit.Alive)
            {
                var view = unit.View;
                if (view is AbulAbbasCharacterInstanceView abulView)
                {
                    yield return abulView.PrepareIntro();
                    yield return abulView.PlayIntro(abulView.CurrentDirection, BossSheet, _arrivalSfx);
                }
            }
        }
        /// <summary>
        /// Only a dead unit that is still on a node and uses this view produces a sequence:
        /// leave-map animation, then HideDead, then Die, chained in that order. Every other case
        /// gives false and null.
        /// </summary>
        internal bool TryLeftMapPostProcess(BossInstance boss, out IEnumerator postProcess)
        {
            if (!TryGetCharacterInstance(boss, out var unit) || HasLeft(unit))
            {
                postProcess = null;
                return false;
            }

            if (!unit.Alive)
            {
                if (unit.View is AbulAbbasCharacterInstanceView abulView)
                {
                    postProcess = abulView.PlayLeftMap()
                        .Append(unit.HideDead())
                        .Append(unit.Die());
                    return true;
                }
            }

            postProcess = null;
            return false;
        }

        public IEnumerator Focus()
        {
            yield return Context.flow.FocusUnit(Context.Abul);
        }
        /// <summary>
        /// The caller must dispose the returned handle. The order is random buffs, then each
        /// specific buff added by FillChoices, then whirlwind, teleportation and spawn.
        /// </summary>
        public PoolableList<SAttackChoice> PoolActions(out List<SAttackChoice> attacks)
        {
            var poolable = PoolableList<SAttackChoice>.Pool(out attacks);
            attacks.Add(new SAttackChoice("Buffs (random)", _buffs.Prepare, _buffs.Perform));
            _buffs.FillChoices(attacks);

            attacks.Add(new SAttackChoice("Whirlwind", _whirlwind.Prepare, _whirlwind.Perform));
            attacks.Add(new SAttackChoice("Teleportation", _teleportation.Prepare, _teleportation.Perform));
            attacks.Add(new SAttackChoice("Spawn", _spawn.Prepare, _spawn.Perform));

            return poolable;
        }

        internal IEnumerator ForceTurn()
        {
            yield return TurnStart(Context.Graph, Context.instance);
            yield return TurnEnd(Context.Graph, Context.instance);
            // The offset raises Turns without changing the flow's own count. For example, with
            // flow at 3 and offset 0, the turn count is 3 (odd); after a forced turn it becomes 4
            // (even).
            Context.saveableData.turnOffset++;
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// For example, Turns 4 gives 0 and selects the Turn1 pair, while 5 gives 1 and selects
        /// Turn2. The default arm is reached only for negative odd values, where C# % returns -1.
        /// </summary>
        private IEnumerator Turn(bool isTurnStart) => (Turns % 2) switch
        {
            0 => isTurnStart ? Turn1Start() : Turn1End(),
            1 => isTurnStart ? Turn2Start() : Turn2End(),
            _ => isTurnStart ? Turn1Start() : Turn1End(),
        };

        private IEnumerator Turn1Start()
        {
            yield return _buffs.Perform();
            yield return _whirlwind.Perform();
            // On even turns this is false only at 0. From turn 2 on, it performs the teleport and
            // spawn that Turn2End prepared at the end of the previous odd turn.
            if (Turns > 1)
            {
                yield return _teleportation.Perform();
                yield return _spawn.Perform();
            }
        }
        private IEnumerator Turn1End()
        {
            yield return _buffs.Prepare();
            yield return _whirlwind.Prepare();
        }
        private IEnumerator Turn2Start()
        {
            yield return _buffs.Perform();
            yield return _whirlwind.Perform();
        }
        private IEnumerator Turn2End()
        {
            yield return _buffs.Prepare();
            yield return _whirlwind.Prepare();
            yield return _teleportation.Prepare();
            yield return _spawn.Prepare();
        }

        private bool HasLeft(CharacterInstance boss)
        {
            // A dead boss still standing on a node has not left yet; that is the state that
            // triggers the leave-map sequence.
            return !boss.Alive && boss.CurrentNode == null;
        }
        #endregion
    }
}
