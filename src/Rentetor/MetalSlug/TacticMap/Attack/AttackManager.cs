/*
 * Plays an attack: the user's attack animation turned to the attack's direction when the user has
 * a view, then every target of every hit takes its damage in order, each routine finishing before
 * the next starts.
 */
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Deals attacks: each target takes its damage.
    /// </summary>
    [CreateAssetMenu(fileName = "AttackManager", menuName = "MetalSlug/Attack/AttackManager")]
    public class AttackManager : ScriptableObject
    {
        public IEnumerator Attack(AttackContext attack)
        {
            if (attack.User.IsNotNull() && attack.User.View != null)
            {
                yield return attack.User.PlayAnim("Attack", attack.Direction);
            }
            foreach (var hit in attack.Hits)
            {
                foreach (var target in hit.Targets)
                {
                    // A target with no damage entry takes 0.
                    yield return target.TakeDamage(hit.Damages.TryGetValue(target, out var damage) ? damage : 0, attack);
                }
            }
        }
    }
}
