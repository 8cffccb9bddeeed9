/*
 * Extends MargaretReaction with a serialized once-per-mission flag, which boss reactions expose as
 * a read-only property.
 */
using Rentetor.MetalSlug.TacticMap.Narration;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public abstract class BossMargaretReaction : MargaretReaction
    {
        [SerializeField] private bool _oncePerMission;
        
        public bool OncePerMission => _oncePerMission;
    }
}
