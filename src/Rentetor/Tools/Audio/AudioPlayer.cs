using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    public interface IAudioEventPlayer
    {
        void Stop();
    }

    /// <summary>
    /// Plays audio events. A plain stand-in for the sound device: there is no sound in this module,
    /// so every event ends at once.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioPlayer", menuName = "Rentetor/Audio/AudioPlayer")]
    public class AudioPlayer : ScriptableObject
    {
        private sealed class EventPlayer : IAudioEventPlayer
        {
            public void Stop()
            {
            }
        }

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent) => Play(audioEvent);

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent, Vector3 position) => Play(audioEvent, null, position);

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent, Transform transform) => Play(audioEvent, transform);

        /// <summary>
        /// A null event plays nothing and still gives a player, so callers can stop it safely.
        /// </summary>
        public IAudioEventPlayer Play(AudioEvent audioEvent, Transform transform = null, Vector3 position = default,
            float delay = 0, Dictionary<string, float> sfxParams = null) => new EventPlayer();

        /// <summary>
        /// Stops what the player plays; nothing for a null one.
        /// </summary>
        public void SafeStop(IAudioEventPlayer player) => player?.Stop();

        public void PlayMusic(AudioEvent music, bool loop) => Play(music);

        public IDisposable UnlockScope() => new SDisposableDummy();
    }
}
