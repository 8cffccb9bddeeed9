/*
 * UI element that marks the Jupiter King's nuke-cancel health threshold on its health bar. It also
 * shows whether the previewed attack would bring health to or below that threshold. SetUp
 * registers for attack-preview changes and redraws on each one. When the boss has no threshold,
 * SetUp empties both markers and stays unregistered. Otherwise one marker is drawn, in either the
 * will-break pool or the not-broken pool.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools;
using System;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    internal class JupiterKingNukeThresholdView : BossInstanceUiElement
    {
        [SerializeField] AttackDamagePreview _attackPreview;
        [SerializeField] TransformPoolerComponent _notBroken;
        [SerializeField] TransformPoolerComponent _willBreak;
        [SerializeField] JupiterKingController _jupiterKingController;

        private Action _onPreviewCallback;
        /// <summary>
        /// The delegate is cached so every Register call passes the same instance, which lets
        /// unregistering match the earlier registration.
        /// </summary>
        private Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);

        private void OnDestroy() => Register(false);

        protected override void SetUp(BossInstance instance)
        {
            // Unregistering first keeps repeated SetUp calls, including those from OnPreview, from
            // stacking registrations.
            Register(false);

            if (!_jupiterKingController.TryGetNukeCancelThreshold(instance, out int threshold))
            {
                _notBroken.FreeOrGetCount(0);
                _willBreak.FreeOrGetCount(0);

                return;
            }

            Register(true);

            AttackDamagePreview.SAttackDamagePreview attackDamage = new AttackDamagePreview.SAttackDamagePreview();
            _attackPreview.TryGetDamage(instance, ref attackDamage);

            int hpMax = instance.MaxHealthPoints;
            int hpCurrent = instance.HealthPoints;

            int damage = attackDamage.damage + attackDamage.syncAttacksDamage;
            // Health after damage is floored at 0. For example, 120 hp, 50 damage and threshold 80
            // give 70 <= 80, so the will-break marker is shown.
            if (Mathf.Max(0, hpCurrent - damage) <= threshold)
            {
                _notBroken.FreeOrGetCount(0);
                DrawSteps(_willBreak, hpMax, threshold);
            }
            else
            {
                _willBreak.FreeOrGetCount(0);
                DrawSteps(_notBroken, hpMax, threshold);
            }
        }

        private void Register(bool toggle)
        => _attackPreview.Register(this, OnPreviewCallback, toggle);

        private void OnPreview()
        {
            SetUp(Current);
        }

        private void DrawSteps(TransformPoolerComponent pooler, int maxHP, int threshold)
        {
            // One marker item is kept. It is reset to its anchor origin, then drawn as a bar from
            // threshold to threshold over the range 0 to maxHP.
            pooler.FreeOrGetCount(1);

            RectTransform t = pooler.Items.SafeGet(0).transform as RectTransform;
            if (t == null) return;
            t.anchoredPosition3D = Vector3.zero;

            DamagePreviewView.DrawBar(t, 0, maxHP, threshold, threshold);
        }
    }
}
