using System.Collections;
using UnityEngine.Playables;

namespace Rentetor.Helpers.Coroutines
{
    public static class PlayableDirectorExtensions
    {
        /// <summary>
        /// Waits while the timeline plays.
        /// </summary>
        public static IEnumerator WaitForCompletion(this PlayableDirector director)
        {
            while (director.state == PlayState.Playing)
            {
                yield return null;
            }
        }
    }
}
