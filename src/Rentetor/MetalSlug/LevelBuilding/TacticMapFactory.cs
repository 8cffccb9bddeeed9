using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.Tools;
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
        /// The same, at the given enemy level.
        /// </summary>
        public IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, int level)
        {
            yield return SpawnEnemy(graph, sheet, node, direction);
            _enemyParty.AllInstances[^1].SetEnemyLevel(level);
        }

        /// <summary>
        /// Shows the unit and plays the animation after the delay in frames.
        /// </summary>
        public IEnumerator RevealEnemyWithAnim(CharacterInstance unit, string anim, int delay = 0)
        {
            yield return Tick.WaitForFrames(delay);
            unit.View.SetVisible();
            yield return unit.PlayAnim(anim, unit.CurrentDirection);
        }

        /// <summary>
        /// Makes the room of the handle and puts it on the map, moved by the offset, as a revealed
        /// room of its own (joined to no other); it shows at once only when asked, otherwise the
        /// caller shows it.
        /// </summary>
        public IEnumerator ComputeDisjointedRoom(TacticMapGraph graph, RoomHandle handle, Vector2Int offset, bool show)
        {
            yield return handle.Load();
            var room = Object.Instantiate(handle.LoadedPrefab).GetComponent<TacticMapRoom>();
            room.SetOrigin(room.Origin + offset);
            graph.AddRoom(room);
            graph.Reveal(room);
            if (show)
            {
                room.Show(false);
            }
            yield break;
        }

        /// <summary>
        /// Takes the room off the map and destroys it.
        /// </summary>
        public void DestroyRoom(TacticMapGraph graph, TacticMapRoom room)
        {
            graph.RemoveRoom(room);
            Object.Destroy(room.gameObject);
        }
    }
}
