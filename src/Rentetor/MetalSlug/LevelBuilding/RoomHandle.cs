using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A room prefab a mission can load; its id is the id of the prefab's map room (the one the
    /// placed room answers with), or the prefab's name when it has none.
    /// </summary>
    [Serializable]
    public class RoomHandle
    {
        [SerializeField] private Room _prefab;

        public string Id => _prefab == null ? null : _prefab.TryGetComponent(out TacticMap.TacticMapRoom room) ? room.Id : _prefab.name;

        public Room LoadedPrefab { get; private set; }

        public IEnumerator Load()
        {
            LoadedPrefab = _prefab;
            yield break;
        }

        public override string ToString() => Id;
    }
}
