/*
 * Tutorial condition that holds only while sound detection is active on the current map, has a
 * node, and no character stands on that node.
 */
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    #region ASSET CREATION
    [CreateAssetMenu(fileName = nameof(AeshiNeroSoundDetectionTutorialCondition) + ".tutoCondition.asset", menuName = "MetalSlug/Tutorials/" + nameof(AeshiNeroSoundDetectionTutorialCondition))]
    #endregion
    internal class AeshiNeroSoundDetectionTutorialCondition : TutorialCondition
    {
        #region FIELDS
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AeshiNeroSoundDetection _soundDetection;
        #endregion

        #region OVERRIDDEN API METHODS
        protected override bool Compute()
        {
            // Safe() guards against a missing flow manager before the tactic map is read.
            var tacticMap = _flow.Safe()?.TacticMap;
            if (!_soundDetection.IsActive(tacticMap) || _soundDetection.Node == null)
                return false;

            var node = _soundDetection.Node;
            // True when the detection node is empty.
            return !tacticMap.TryFindCharacterOnNode(node, out _);
        }
        #endregion
    }
}
