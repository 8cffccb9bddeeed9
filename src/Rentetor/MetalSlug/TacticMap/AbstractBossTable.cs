using System.Collections;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What the turn flow asks of the bosses: each step of a boss fight, its save, and whether a unit
    /// counts as the boss.
    /// </summary>
    public abstract class AbstractBossTable : ScriptableObject
    {
        public abstract IEnumerator Init(AiController aiController, TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss);
        public abstract IEnumerator Restore(AiController aiController, TacticMapGraph tacticMap, BossInstance boss, BossData data);
        public abstract IEnumerator Prepare(BossInstance boss);
        public abstract IEnumerator Turn0(BossInstance boss);
        public abstract IEnumerator TurnStart(AiController aiController, TacticMapGraph tacticMap, BossInstance boss);
        public abstract IEnumerator TurnEnd(AiController aiController, TacticMapGraph tacticMap, BossInstance boss);
        public abstract bool IsBoss(CharacterInstance unit);
        public abstract BossData Save(TacticMapGraph tacticMap, BossInstance boss);
    }
}
