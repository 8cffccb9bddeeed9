using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// Drops the oldest revealed room once the players have lingered a number of turns since the
    /// last drop.
    /// </summary>
    [CreateAssetMenu(fileName = "ExitZoneTimerPostProcessor", menuName = "MetalSlug/Flow/ExitZoneTimerPostProcessor")]
    public class ExitZoneTimerPostProcessor : ScriptableObject
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private int _turns = 3;

        private int _elapsed;

        /// <summary>
        /// Counts a turn when asked; when the time is out and another room stands, the oldest
        /// revealed room falls and the count starts over.
        /// </summary>
        public IEnumerator PostProcess(bool countTurn)
        {
            if (countTurn)
            {
                _elapsed++;
            }
            var rooms = _flow.TacticMap.RevealedRoomsContext.RevealedRooms;
            if (_elapsed < _turns || rooms.Count < 2)
            {
                yield break;
            }
            _elapsed = 0;
            yield return _flow.DropAndRemoveRoom(rooms[0], true);
        }
    }
}
