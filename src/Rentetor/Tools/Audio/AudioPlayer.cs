using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    public interface IAudioEventPlayer
    {
        void Stop();
        void Pause();
        void Resume();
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

            public void Pause()
            {
            }

            public void Resume()
            {
            }
        }

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent) => Play(audioEvent);

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent, Vector3 position) => Play(audioEvent, null, position);

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent, Transform transform) => Play(audioEvent, transform);

        /// <summary>
        /// A null event plays nothing and still gives a player, so callers can stop it safely. The
        /// placeholder sound only says what it plays.
        /// </summary>
        public IAudioEventPlayer Play(AudioEvent audioEvent, Transform transform = null, Vector3 position = default,
            float delay = 0, Dictionary<string, float> sfxParams = null)
        {
            if (audioEvent != null)
            {
                Debug.Log($"sound: {audioEvent.name}");
            }
            return new EventPlayer();
        }

        public void PlayMusic(AudioEvent music, bool loop = true) => Play(music);

        public IAudioEventPlayer SafePlay(AudioEvent audioEvent, Component target) => Play(audioEvent, target != null ? target.transform : null);

        public void SafeStop(IAudioEventPlayer player) => player?.Stop();

        public void Stop(AudioEvent audioEvent)
        {
        }

        /// <summary>
        /// No new sound starts while the scope is open.
        /// </summary>
        public IDisposable LockScope() => new SDisposableDummy();

        public IDisposable UnlockScope() => new SDisposableDummy();
    }
}
