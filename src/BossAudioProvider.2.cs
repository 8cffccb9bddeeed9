using Rentetor.Tools.Audio;
using UnityEngine;


namespace Rentetor.MetalSlug.Bosses
{
    public class BossAudioProvider : MonoBehaviour
    {
        [SerializeField] AudioEvent _audioEvent;

        /// <summary>
        /// Reports false when no audio event is assigned, so callers can skip playback without
        /// their own null check.
        /// </summary>
        public bool TryGetEvent(out AudioEvent audioEvent)
        {
            audioEvent = _audioEvent;
            return audioEvent != null;
        }
    }
}
