/*
 * Maps Jupiter King phase numbers and attack names to Margaret reaction assets set in the
 * inspector, so callers ask by phase or attack and never touch the serialized fields.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public class JkMargaretReactions : RentetorScriptableObject
    {
        [Header("Phases")]
        [SerializeField] private BossMargaretReaction _phase1;
        [SerializeField] private BossMargaretReaction _phase2;
        [SerializeField] private BossMargaretReaction _phase3;
        [SerializeField] private BossMargaretReaction _beforePhase2;
        [SerializeField] private BossMargaretReaction _beforePhase3;
        [Header("Prepare Attacks")]
        [SerializeField] private BossMargaretReaction _nuke;
        [SerializeField] private BossMargaretReaction _crush;
        [SerializeField] private BossMargaretReaction _phase2Move;
        [SerializeField] private BossMargaretReaction _combustion;

        /// <summary>
        /// Any phase other than 2 or 3 gets the phase 1 reaction.
        /// </summary>
        public BossMargaretReaction PhaseStart(int phase)
        {
            return phase switch
            {
                2 => _phase2,
                3 => _phase3,
                _ => _phase1,
            };
        }
        /// <summary>
        /// Every phase other than 2 gets the before-phase-2 reaction, so phase 3 also maps to it.
        /// </summary>
        public BossMargaretReaction BeforeNextPhase(int currentPhase)
        {
            return currentPhase switch
            {
                2 => _beforePhase3,
                _ => _beforePhase2,
            };
        }

        public BossMargaretReaction Nuke => _nuke;
        public BossMargaretReaction Crush => _crush;
        public BossMargaretReaction Phase2Move => _phase2Move;
        public BossMargaretReaction Combustion => _combustion;
    }
}
