using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// An asset that answers which audio event to play now, and lists every event it may answer.
    /// </summary>
    public abstract class AudioEventProvider : ScriptableObject
    {
        public abstract bool TryGetEvent(out AudioEvent audioEvent);

        public abstract void FillAllEvents(List<AudioEvent> audioEvents);
    }
}
