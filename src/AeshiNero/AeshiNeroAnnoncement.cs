/*
 * Plays the boss announcement for the serialized sheet when enabled, and keeps the game tick
 * paused for as long as the component stays enabled. The announcement starts only if the reference
 * resolves to an object, but the pause applies either way and is lifted in OnDisable.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.Annoncement;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    public class AeshiNeroAnnoncement : MonoBehaviour
    {
        [SerializeField] private BossAnnoncementsReference _annoncementReference;
        [SerializeField] private BossSheet _sheet;

        private void OnEnable()
        {
            var annoncement = _annoncementReference.SafeGetObject();
            if (annoncement.IsNotNull())
            {
                CoroutineHelper.StartCoroutine(annoncement.Play(_sheet));
            }

            Tick.Pause(true);
        }

        private void OnDisable()
        {
            Tick.Pause(false);
        }
    }
}
