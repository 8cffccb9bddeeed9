using System;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Makes the player's units from the party's sheets.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterInstanceFactory", menuName = "MetalSlug/TacticMap/CharacterInstanceFactory")]
    public class CharacterInstanceFactory : ScriptableObject
    {
        /// <summary>
        /// While locked, the player's party is kept as it is when the map is rebuilt.
        /// </summary>
        public int Locks { get; internal set; }
    }

    /// <summary>
    /// Keeps the player's party as it is (units, health, weapons) while the scope is open.
    /// </summary>
    public class LockPlayerPartyScope : IDisposable
    {
        private CharacterInstanceFactory _factory;

        public static LockPlayerPartyScope Pool(CharacterInstanceFactory factory)
        {
            var scope = Tools.StaticPooler<LockPlayerPartyScope>.Get();
            scope._factory = factory;
            if (factory != null)
            {
                factory.Locks++;
            }
            return scope;
        }

        public void Dispose()
        {
            if (_factory != null)
            {
                _factory.Locks--;
            }
            _factory = null;
            Tools.StaticPooler<LockPlayerPartyScope>.Release(this);
        }
    }

    /// <summary>
    /// A list of units kept in an asset.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterInstanceList", menuName = "MetalSlug/TacticMap/CharacterInstanceList")]
    public class CharacterInstanceList : ScriptableObject
    {
        private readonly System.Collections.Generic.List<CharacterInstance> _units = new();

        public void Add(CharacterInstance unit) => _units.Add(unit);

        public bool Contains(CharacterInstance unit) => _units.Contains(unit);
    }
}
