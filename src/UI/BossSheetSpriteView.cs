/*
 * Shows the sprite a table gives for a boss sheet, and clears the target when the sheet is null or
 * has no entry.
 */
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.LevelBuilding.UI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.UI
{
    internal class BossSheetSpriteView : BossSheetUiElement
    {
        [SerializeField] private BossSpriteTable _table;
        [SerializeField] private SpriteTarget _target;

        protected override void SetUp(BossSheet instance)
        {
            if (instance.IsNull() == true || _table.TryGetValue(instance, out Sprite sprite) == false)
            {
                // Setting null rather than skipping the call stops a previous sheet's sprite from
                // staying visible.
                _target.SafeSetValue(null);
                return;
            }

            _target.SafeSetValue(sprite);
        }
    }
}
