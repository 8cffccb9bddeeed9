using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Cameras;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Flow
{
    /// <summary>
    /// The fight's flow: the current map, the turn count, the camera, and the map changes that the
    /// flow plays (reveals and room drops).
    /// </summary>
    [CreateAssetMenu(fileName = "TacticMapFlowManager", menuName = "MetalSlug/Flow/TacticMapFlowManager")]
    public class TacticMapFlowManager : ScriptableObject
    {
        public TacticMapGraph TacticMap { get; set; }
        public TacticMapCamera Camera { get; } = new();
        public int Turns { get; set; }

        public IEnumerator FocusUnit(CharacterInstance unit) => Camera.FocusNode(unit.CurrentNode);

        /// <summary>
        /// Looks at the map's boss, moved by the offset.
        /// </summary>
        public IEnumerator FocusBoss(Vector2 offset) => Camera.FocusNode(TacticMap.Boss.IsNotNull() ? TacticMap.Boss.CurrentNode : null, offset);

        public IEnumerator FocusMissionCenter() => FocusMissionCenter(Vector3.zero);

        /// <summary>
        /// Looks at the middle of the revealed rooms, moved by the offset.
        /// </summary>
        public IEnumerator FocusMissionCenter(Vector3 offset)
        {
            using (TacticMap.PoolAllNodes(out var nodes))
            {
                BoundsInt bounds = default;
                nodes.GetBounds(ref bounds);
                var center = (Vector3)(bounds.min + bounds.max - Vector3Int.one) * 0.5f;
                yield return Camera.FocusPosition(center + offset);
            }
        }

        public IEnumerator FocusTargets(List<AttackContext> attacks)
        {
            if (attacks.Count > 0)
            {
                yield return Camera.FocusNode(attacks[0].Pivot);
            }
        }

        public IEnumerator FocusDropAndRemoveRoom(TacticMapRoom room, bool tilt)
        {
            yield return Camera.FocusNode(room.Nodes.SafeGet(0));
            yield return DropAndRemoveRoom(room, tilt);
        }

        /// <summary>
        /// The room falls: every unit on it dies and the room leaves the map. The bodies keep their
        /// last node until they are moved.
        /// </summary>
        public IEnumerator DropAndRemoveRoom(TacticMapRoom room, bool tilt)
        {
            List<CharacterInstance> units = default;
            using (TacticMap.PoolUnitsOnNodes(room.Nodes, ref units))
            {
                foreach (var unit in units)
                {
                    unit.KillImmediate(false);
                }
            }
            TacticMap.RemoveRoom(room);
            yield break;
        }

        /// <summary>
        /// Reveals every hidden room that touches a revealed one on that side.
        /// </summary>
        public IEnumerator ForceReveal(EDirection direction, bool focus, bool instant)
        {
            using (PoolableList<Node>.Pool(out var exits))
            {
                TacticMap.FillExits(exits);
                foreach (var exit in exits)
                {
                    var next = TacticMap.TilemapGraph.GetNode(exit.Cell + direction.ToOffset());
                    var room = TacticMap.GetRoom(next);
                    if (room != null && !TacticMap.IsRevealed(next))
                    {
                        TacticMap.Reveal(room);
                        if (focus)
                        {
                            yield return Camera.FocusNode(next);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drives the enemy units and hands the bosses the camera moves they ask for.
    /// </summary>
    public class AiController : MonoBehaviour
    {
        [SerializeField] private TacticMapFlowManager _flow;

        public IEnumerator FocusBoss(CharacterInstance unit) => _flow.FocusUnit(unit);

        public AiExecutionContext GetExecutionContext(CharacterInstance unit) => new(unit);
    }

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
