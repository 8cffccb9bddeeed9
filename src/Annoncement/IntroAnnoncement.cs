/*
 * Runs an intro prefab's PlayableDirector timeline from the start. It raises onPlay with true at
 * the start and false at the end, then hides itself.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.LevelBuilding;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace Rentetor.MetalSlug.Bosses.Annoncement
{
    public class IntroAnnoncement : MonoBehaviour
    {
        [SerializeField] PlayableDirector _playableDirector;
        [SerializeField] BossSheet _introBossSheet;

        /// <summary>
        /// This is static, so listeners hear every intro's start (true) and end (false).
        /// </summary>
        public static System.Action<bool> onPlay;

        internal void Show(bool toggle) => gameObject.SetActive(toggle);
        internal bool IsBossSheet(BossSheet bossSheet) => _introBossSheet == bossSheet;
        internal IEnumerator Play()
        {
            // Without a director the coroutine ends immediately, onPlay is not raised, and the
            // intro stays visible.
            if (_playableDirector == null)
                yield break;

            _playableDirector.time = 0;
            _playableDirector.Play();
            Debug.Log("Start Play");
            onPlay?.Invoke(true);

            yield return _playableDirector.WaitForCompletion();
            Debug.Log("End Play");
            onPlay?.Invoke(false);
            Show(false);
        }
    }
}
