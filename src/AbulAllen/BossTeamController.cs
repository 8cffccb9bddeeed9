/*
 * Acts as a single boss controller that drives a serialized list of member controllers. It
 * forwards each lifecycle step (init, restore, prepare, turn 0, turn start, turn end, save) to
 * every member in list order, yielding each member's routine before moving on. Before init and
 * each turn step it hands its own AI controller to the member; restore and prepare do not. Saving
 * threads one BossData value through all members.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.AbulAllen;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.Bosses.AbulAllen
{
    /// <summary>
    /// An empty _team list makes every step finish at once and makes Save return a BossData built
    /// only from the boss.
    /// </summary>
    [CreateAssetMenu(fileName = "BossTeamController", menuName = "MetalSlug/Bosses/Abul and Allen/BossTeamController")]
    internal class BossTeamController : BaseBossController
    {
        [SerializeField] private List<BaseBossController> _team;

        internal override IEnumerator Init(TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            foreach (BaseBossController member in _team)
            {
                member.SetAiController(_aiController);
                yield return member.Init(tacticMap, room, boss);
            }
        }

        internal override IEnumerator Restore(TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            foreach (BaseBossController member in _team)
            {
                yield return member.Restore(tacticMap, boss, data);
            }
        }

        internal override IEnumerator Prepare()
        {
            foreach (BaseBossController member in _team)
            {
                yield return member.Prepare();
            }
        }

        internal override IEnumerator Turn0()
        {
            foreach (BaseBossController member in _team)
            {
                member.SetAiController(_aiController);
                yield return member.Turn0();
            }
        }

        internal override IEnumerator TurnStart(TacticMapGraph tacticMap, BossInstance boss)
        {
            foreach (BaseBossController member in _team)
            {
                member.SetAiController(_aiController);
                yield return member.TurnStart(tacticMap, boss);
            }
        }

        internal override IEnumerator TurnEnd(TacticMapGraph tacticMap, BossInstance boss)
        {
            foreach (BaseBossController member in _team)
            {
                member.SetAiController(_aiController);
                yield return member.TurnEnd(tacticMap, boss);
            }
        }

        internal override BossData Save(TacticMapGraph tacticMap, BossInstance boss, BossData bossData = default)
        {
            // The incoming bossData is replaced. Each member receives the value returned by the
            // previous member, and the last member's return is the final result, so member order
            // decides which write lands last.
            bossData = new BossData(boss);
            foreach (BaseBossController member in _team)
            {
                bossData = member.Save(tacticMap, boss, bossData);
            }

            return bossData;
        }
    }
}
