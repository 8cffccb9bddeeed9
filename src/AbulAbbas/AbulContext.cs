using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    /// <summary>
    /// Context shared by the controller and its attack components. It resolves the boss unit from
    /// the proxy instance on every access and forwards camera focus and animation calls to it.
    /// Turns adds the saved offset to the flow's count, so turns forced from the admin window
    /// survive save and load.
    /// </summary>
    public class AbulContext : BossContext<BossInstanceCharacterProxy, AbulAbbasController, AbulAbbasData>
    {
        #region PROPERTIES
        /// <summary>
        /// For example, flow turn 5 with a saved offset of 2 gives 7.
        /// </summary>
        internal int Turns => flow.Turns + saveableData.turnOffset;
        /// <summary>
        /// This is resolved again on every access and is null when the proxy holds no unit for the
        /// controller's sheet; the members below dereference it without a check.
        /// </summary>
        internal CharacterInstance Abul => GetDummy();
        #endregion

        #region PUBLIC METHODS
        internal IEnumerator Focus()
        {
            return controller.Focus();
        }
        #endregion
        #region OVERRIDDEN API METHODS
        internal override Node CurrentNode => Abul.CurrentNode;
        internal override EDirection CurrentDirection => Abul.CurrentDirection;
        internal override CharacterInstance GetDummy(WeaponSheet weapon)
        {
            // The proxy's unit of his sheet is the boss; equipping mutates that same unit, not a copy.
            var abul = GetDummy();
            abul.EquipWeapon(weapon);
            return abul;
        }
        internal override CharacterInstance GetDummy()
        {
            return instance.TryGetCharacterInstance(controller.Sheet, out var abul) ? abul : null;
        }

        internal override IEnumerator PlayAnim(string anim, string loop = null)
        {
            // A non-blank loop is played after the clip; a null or whitespace loop falls back to
            // idle.
            if (!loop.IsNullOrWhitespace())
                return Abul.PlayAnimThenLoop(anim, loop);
            return Abul.PlayAnimThenIdle(anim);
        }
        internal override void LoopAnim(string loop)
        {
            Abul.LoopAnim(loop);
        }
        #endregion
    }
}
