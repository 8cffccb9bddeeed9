/*
 * Adjusts the base boss view for Big Shiee. Attacks always use the fire animation, damage shows
 * only as a short hit blink, and sprites are never flipped by direction. Animation names get the
 * weapon and a suffix appended.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    public class BigShieeInstanceView : BossInstanceView
    {
        private string _weaponSuffix;

        public override IEnumerator Attack(EDirection direction)
        {
            string animName = "fire";
            yield return PlayAnimRoutine(animName, direction, null, false);
        }

        public override IEnumerator TakeDamage(EDirection direction, string attackerWeapon)
        {
            return HitBlink(0.3f);
        }

        protected override string GetAnimName(string animName)
        {
            return animName + _weapon + _weaponSuffix;
        }

        protected override bool GetFlipLocal(EDirection direction)
        {
            return false;
        }
    }
}
