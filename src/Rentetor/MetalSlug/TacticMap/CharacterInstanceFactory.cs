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
    }

    /// <summary>
    /// Keeps the player's party as it is (units, health, weapons) while the scope is open.
    /// </summary>
    public class LockPlayerPartyScope : IDisposable
    {
        public static LockPlayerPartyScope Pool(CharacterInstanceFactory factory) => Tools.StaticPooler<LockPlayerPartyScope>.Get();

        public void Dispose() => Tools.StaticPooler<LockPlayerPartyScope>.Release(this);
    }
}
