/*
 * A table asset that maps boss sheets to sprites through a serialized dictionary. It offers
 * lookups that tolerate missing keys and add, replace and remove helpers.
 */
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    [CreateAssetMenu(fileName = "Boss Sprites.table.asset", menuName = "MetalSlug/Bosses/BossSpriteTable")]
    public class BossSpriteTable : RentetorScriptableObject
    {
        /// <summary>
        /// The concrete non-generic subclasses give Unity serializable types for the pair and the
        /// dictionary.
        /// </summary>
        [System.Serializable]
        class BossSpritePair : Pair<BossSheet, Sprite>
        {
            public BossSpritePair() { }
        }
        [System.Serializable]
        class SerializedBossSpriteDictionary : SerializedDictionary<BossSheet, Sprite, BossSpritePair>
        {
            public SerializedBossSpriteDictionary() { }
        }

        [SerializeField]
        SerializedBossSpriteDictionary _entries;

        public bool TryGetValue(BossSheet key, out Sprite value)
        {
            // A null key or a missing entry gives false with a null sprite.
            if (key.IsNull() || !_entries.TryGetValue(key, out value))
            {
                value = null; return false;
            }
            return true;
        }
        public Sprite GetValue(BossSheet key)
        {
            // Returns null instead of failing when the sheet has no sprite or is null.
            if (TryGetValue(key, out var value))
                return value;
            return null;
        }

        public void EditorSet(BossSheet sheet, Sprite sprite)
        {
            _entries.SafeAddOrReplace(sheet, sprite);
        }
        public void EditorRemove(BossSheet sheet)
        {
            _entries.SafeRemove(sheet);
        }
    }
}
