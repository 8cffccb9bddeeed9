using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// Puts units on the map.
    /// </summary>
    [CreateAssetMenu(fileName = "TacticMapFactory", menuName = "MetalSlug/LevelBuilding/TacticMapFactory")]
    public class TacticMapFactory : ScriptableObject
    {
        [SerializeField] private CharacterParty _enemyParty;

        /// <summary>
        /// Makes a unit of the sheet on the node, facing the direction, and adds it to the enemies.
        /// </summary>
        public IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, bool isAssist = false)
        {
            var unit = Object.Instantiate(sheet.Prefab);
            unit.name = sheet.name;
            unit.Init(sheet, node, direction);
            _enemyParty.Add(unit);
            yield break;
        }

        /// <summary>
        /// Shows the unit playing the animation, after the delay in frames.
        /// </summary>
        public IEnumerator RevealEnemyWithAnim(CharacterInstance unit, string anim, int delay)
        {
            yield return Rentetor.Tools.Tick.WaitForFrames(delay);
            yield return unit.Show(0, true);
            yield return unit.PlayAnim(anim, unit.CurrentDirection);
        }

        /// <summary>
        /// Loads the handle's room and puts it on the map where its own origin says, apart from
        /// the rooms it touches (it may stand over one), drawn moved by the offset; then reveals it.
        /// </summary>
        public IEnumerator ComputeDisjointedRoom(TacticMapGraph graph, RoomHandle handle, Vector3 offset, bool drop)
        {
            yield return handle.Load();
            var room = Object.Instantiate(handle.LoadedPrefab, graph.Grid.transform).GetComponent<TacticMapRoom>();
            room.name = handle.Id;
            room.transform.position = offset;
            graph.AddRoom(room);
            graph.Reveal(room);
            if (drop && !TacticMapRoom.InstantReveal)
            {
                RoomReveal.TilemapDropped();
            }
        }
    }
}
