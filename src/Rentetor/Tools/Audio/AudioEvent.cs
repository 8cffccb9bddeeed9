using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// A sound asset: a named placeholder, since the game's sounds are not part of this module.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioEvent", menuName = "Rentetor/Audio/AudioEvent")]
    public class AudioEvent : ScriptableObject
    {
    }
}
