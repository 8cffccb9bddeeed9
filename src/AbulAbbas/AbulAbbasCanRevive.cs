/*
 * Revive check for the boss. It succeeds only when the tactic map has a boss and the controller
 * would build a left-map sequence for it, which means the boss unit exists, is dead and is still
 * on a node.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Damage;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    #region ASSET CREATION
    [CreateAssetMenu(fileName = nameof(AbulAbbasCanRevive), menuName = "MetalSlug/Bosses/Abul and Allen/" + nameof(AbulAbbasCanRevive))]
    #endregion
    internal class AbulAbbasCanRevive : CanReviveBaseComputer
    {
        #region FIELDS
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AbulAbbasController _controller;
        #endregion

        #region OVERRIDDEN API METHODS
        protected override bool CanRevive(CharacterInstance unit)
        {
            if (!_flow.TacticMap.TryGetBoss(out var boss))
                return false;

            // Only the yes/no answer is used here; the sequence is built and thrown away.
            return _controller.TryLeftMapPostProcess(boss, out _);
        }
        #endregion
    }
}
