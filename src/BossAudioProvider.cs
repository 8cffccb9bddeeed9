/*
 * Maps the boss currently on the tactic map to its configured audio event, and exposes all
 * configured boss audio events for collection. TryGetEvent asks the flow manager's map for the
 * active boss, then finds its sheet in the serialized list by a linear search.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public class BossAudioProvider : AudioEventProvider
    {
        #region Serialized Members

        [SerializeField] private TacticMapFlowManager _flow;
        /// <summary>
        /// Pairs of boss sheet and audio event. The lookup takes the first entry whose sheet
        /// matches, so a repeated sheet only ever yields the audio of its earlier entry.
        /// </summary>
        [SerializeField] private List<SBoss>          _bosses;

        #endregion

        #region Public Methods

        public override bool TryGetEvent(out AudioEvent audioEvent)
        {
            // Assigned first so the out value is defined on every failing branch.
            audioEvent = null;

            if (_flow.TacticMap.TryGetBoss(out BossInstance boss)
                && boss.IsNotNull()
                && TryGetAudio(boss.Sheet, out var sBoss))
            {
                audioEvent = sBoss.audio;
            }

            // Success is judged by IsNotNull on the found audio itself, not on whether a boss
            // entry matched.
            return audioEvent.IsNotNull();
        }

        public override void FillAllEvents(List<AudioEvent> audioEvents)
        {
            foreach (var sBoss in _bosses)
            {
                audioEvents.AddNotNullNoDuplicate(sBoss.audio);
            }
        }

        #endregion

        #region Private Methods

        private bool TryGetAudio(BossSheet boss, out SBoss audio)
        {
            foreach (var sBoss in _bosses)
            {
                if (sBoss.boss == boss)
                {
                    audio = sBoss;
                    return true;
                }
            }

            audio = default;
            return false;
        }

        #endregion

        #region Nested Types

        [System.Serializable]
        private struct SBoss
        {
            #region Serialized Members

            public BossSheet boss;
            public AudioEvent audio;

            #endregion
        }

        #endregion
    }
}
