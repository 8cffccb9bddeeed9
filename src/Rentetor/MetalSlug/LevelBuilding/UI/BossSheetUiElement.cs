using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding.UI
{
    /// <summary>
    /// A part of the boss HUD that shows what the boss's sheet gives, such as its picture.
    /// </summary>
    public abstract class BossSheetUiElement : MonoBehaviour
    {
        /// <summary>
        /// Shows the sheet (none when null).
        /// </summary>
        public void SetSheet(BossSheet sheet)
        {
            SetUp(sheet);
        }

        protected abstract void SetUp(BossSheet sheet);
    }
}
