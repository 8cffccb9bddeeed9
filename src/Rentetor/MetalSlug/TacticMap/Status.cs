using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A status a unit can carry, such as a mark that a boss attack follows.
    /// </summary>
    [CreateAssetMenu(fileName = "Status", menuName = "MetalSlug/Status")]
    public class Status : ScriptableObject
    {
        public string UniqueId => name;
    }

    /// <summary>
    /// Something the map counts as one entity: a unit.
    /// </summary>
    public struct SEntity
    {
        public CharacterInstance character;

        public static implicit operator SEntity(CharacterInstance character) => new() { character = character };
    }

    public interface IEntityGroup
    {
        void FillEntities(List<SEntity> entities);
    }
}
