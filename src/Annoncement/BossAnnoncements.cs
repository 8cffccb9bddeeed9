/*
 * Plays a boss's intro announcement. Play looks up the addressable intro prefab mapped to the
 * given boss sheet and instantiates it synchronously under this object. It then shows the intro,
 * plays the boss audio cue, starts delayed music on its own coroutine, and returns the intro's
 * timeline coroutine for the caller to run. Only one intro handle is held at a time: UnloadIntro
 * releases it, and it runs before each Play and on disable. On enable the component stores itself
 * in the serialized reference asset.
 */
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.LevelBuilding.Bosses;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using Coroutine = System.Collections.IEnumerator;
using Rentetor.Helpers.Coroutines;

namespace Rentetor.MetalSlug.Bosses.Annoncement
{
    [SafeInitializeOnLoad]
    public class BossAnnoncements : MonoBehaviour
    {
        [SerializeField] BossAnnoncementsReference reference;

        [SerializeField] SerializedBossSheetIntroDictionary _introAnnoncementsDictionary;
        [System.Serializable] private class BossSheetIntroPair : Pair<BossSheet, AssetReferenceGameObject> { }
        [System.Serializable] private class SerializedBossSheetIntroDictionary : SerializedDictionary<BossSheet, AssetReferenceGameObject, BossSheetIntroPair> { }
        [SerializeField] AudioPlayer _audioPlayer;
        [SerializeField] BossAudioProvider _bossAudio;
        [SerializeField] AudioEventProvider _music;
        [SerializeField] float _musicDelay = 1f;

        /// <summary>
        /// Tracks whether _instantiateIntroOperation holds a handle created by Play, so UnloadIntro
        /// releases only that handle and releases it once.
        /// </summary>
        private bool _hasIntantiateIntroOperation;
        private AsyncOperationHandle<GameObject> _instantiateIntroOperation;

        private void OnEnable()
        {
            reference.SafeSetObject(this);
        }
        private void OnDisable()
        {
            UnloadIntro();
        }
        public void UnloadIntro()
        {
            if (!_hasIntantiateIntroOperation) return;
            Addressables.ReleaseInstance(_instantiateIntroOperation);

            _hasIntantiateIntroOperation = false;
        }

        public Coroutine Play(BossSheet bossSheet)
        {
            UnloadIntro();

            // With no intro mapped for the sheet, this returns null and plays no audio or music.
            if (!_introAnnoncementsDictionary.TryGetValue(bossSheet, out AssetReferenceGameObject introReference))
                return null;

            _instantiateIntroOperation = Addressables.InstantiateAsync(introReference.RuntimeKey, transform, false, trackHandle: true);
            _hasIntantiateIntroOperation = true;
            // Blocks until the instance exists, so Result and its IntroAnnoncement can be read
            // right away.
            _instantiateIntroOperation.WaitForCompletion();
            IntroAnnoncement intro = _instantiateIntroOperation.Result.GetComponent<IntroAnnoncement>();
            intro.Show(true);

            if (GameObjectExtension.IsNotNull(_bossAudio) && _bossAudio.TryGetEvent(out AudioEvent audioEvent))
                _audioPlayer.SafePlay(audioEvent);

            // The music runs on a separate coroutine, so its delay does not hold up the intro
            // coroutine returned below.
            CoroutineHelper.StartCoroutine(WaitAndPlayMusic());

            return intro.Play();
        }

        private Coroutine WaitAndPlayMusic()
        {
            // If the player, the music provider or the music event is missing, the routine ends at
            // once without waiting.
            if (GameObjectExtension.IsNotNull(_audioPlayer) && GameObjectExtension.IsNotNull(_music) && _music.TryGetEvent(out AudioEvent music))
            {
                yield return new RentetorWaitForSeconds(_musicDelay);

                using (_audioPlayer.UnlockScope())
                    _audioPlayer.PlayMusic(music, true);
            }
        }
    }
}
