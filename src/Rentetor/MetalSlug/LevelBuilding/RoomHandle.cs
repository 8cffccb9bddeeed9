using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>
    /// A room prefab a mission can load; its id is the prefab's name.
    /// </summary>
    [Serializable]
    public class RoomHandle
    {
        [SerializeField] private Room _prefab;

        public string Id => _prefab != null ? _prefab.name : null;

        public Room LoadedPrefab { get; private set; }

        public IEnumerator Load()
        {
            LoadedPrefab = _prefab;
            yield break;
        }

        public override string ToString() => Id;
    }
}
