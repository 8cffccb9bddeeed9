/*
 * Every lookup goes through ONeil on each access, so node and direction follow the character as it
 * moves. Weapon dummies are not separate units but the same character with the weapon equipped.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
    /// <summary>
    /// Context for the boss whose O'Neil unit (the unit of the controller's sheet) stands in for every
    /// position, direction and animation query.
    /// </summary>
    internal class OneilContext : BossContext<BossInstanceCharacterProxy, AllenONeilController, AllenONeilData>
    {
        internal CharacterInstance ONeil => GetDummy();
        internal IEnumerator Focus() => flow.FocusUnit(ONeil);
        public int Distance(Node node) => CurrentNode.Distance(node);
        public OneilAttack Attack { get; set; }

        internal override Node CurrentNode => ONeil.CurrentNode;
        internal override EDirection CurrentDirection => ONeil.CurrentDirection;

        internal override CharacterInstance GetDummy(WeaponSheet weapon)
        {
            // Equips the weapon on the character itself, so it stays equipped after the dummy has
            // been used.
            ONeil.EquipWeapon(weapon);

            return ONeil;
        }

        /// <summary>
        /// Null when the instance has no character for the sheet, and every member here goes
        /// through this lookup.
        /// </summary>
        internal override CharacterInstance GetDummy() => instance.TryGetCharacterInstance(controller.Sheet, out var oneil) ? oneil : null;

        internal override IEnumerator PlayAnim(string anim, string loop = null)
        {
            // With a loop name the animation ends in that loop, otherwise in idle; EDirection.None
            // is passed for the view in both cases.
            if (!loop.IsNullOrWhitespace())
            {
                return ONeil.PlayAnimThenLoop(anim, loop, view: EDirection.None);
            }

            return ONeil.PlayAnimThenIdle(anim, view: EDirection.None);
        }

        internal override void LoopAnim(string loop)
        {
            ONeil.LoopAnim(loop, view: EDirection.None);
        }
    }
}
