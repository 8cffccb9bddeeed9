/*
 * A boss UI element that draws the health bar's step markers in three pooled groups: steps that
 * survive the previewed attack, steps that attack would break, and steps already lost. SetUp reads
 * the preview's damage and the sheet's health step, then places a marker at each step position
 * aligned to the remainder of max HP. It subscribes to the attack preview so that each preview
 * change reruns SetUp for the current instance, and it unsubscribes before every SetUp and on
 * destroy.
 */
using System;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses
{
    public class BossInstanceHealthFragmentView : BossInstanceUiElement
    {
        [SerializeField]
        private AttackDamagePreview _attackPreview;

        [SerializeField]
        private TransformPoolerComponent _notBroked;

        [SerializeField]
        private TransformPoolerComponent _willBroke;

        [SerializeField]
        private TransformPoolerComponent _broked;

        Action _onPreviewCallback;
        private Action OnPreviewCallback => _onPreviewCallback
            ??= OnPreview;

        void OnDestroy()
        {
            Register(false);
        }

        protected override void SetUp(BossInstance instance)
        {
            Register(false);

            if (!TryGetStep(instance, out int step))
            {
                // With no positive step or no instance, all three groups are emptied and the view
                // stays unsubscribed.
                _notBroked.FreeOrGetCount(0);
                _willBroke.FreeOrGetCount(0);
                _broked.FreeOrGetCount(0);
                return;
            }

            Register(true);

            _attackPreview.TryGetDamage(instance, out var attackDamage);
            int currentHp = instance.HealthPoints;
            int maxHP = instance.MaxHealthPoints;
            int damageOnRoundAttackOnly = attackDamage.damage + attackDamage.syncAttacksDamage;
            // Clamped at 0 so that damage above the current HP cannot give a negative range.
            int hpAfterDamage = Mathf.Max(0, currentHp - damageOnRoundAttackOnly);

            // Marker positions share this remainder. For example, maxHP 105 with step 20 gives
            // offset 5, so markers sit at 5, 25, 45, 65 and 85.
            int stepOffset = maxHP.PositiveModulo(step);

            // The three ranges are 1 to hpAfterDamage-1, hpAfterDamage to currentHp-1, and
            // currentHp to maxHP-1. A marker at position 0 is never drawn.
            DrawSteps(_notBroked,
                0, maxHP,
                step, stepOffset,
                1, hpAfterDamage - 1
            );
            
            DrawSteps(_willBroke,
                0, maxHP,
                step, stepOffset,
                hpAfterDamage, currentHp - 1
            );
            
            DrawSteps(_broked,
                0, maxHP,
                step, stepOffset,
                currentHp, maxHP - 1
            );
        }

        private void DrawSteps(TransformPoolerComponent pooler, int min, int max, int step, int stepOffset, int from, int to)
        {
            int stepsToDraw = CountSteps(from, to, step, stepOffset);
            pooler.FreeOrGetCount(stepsToDraw);

            var items = pooler.Items;
            for (int i = 0; i < stepsToDraw; i++)
            {
                var item = items[i];
                int internalPosition = StepPositionByIndex(from, step, stepOffset, i);

                if (item.transform is RectTransform rectTransform)
                {
                    // The position is reset before DrawBar places the marker as a bar whose start
                    // and end are both its HP position within 0..maxHP.
                    rectTransform.anchoredPosition3D = Vector3.zero;
                    DamagePreviewView.DrawBar(rectTransform, min, max, internalPosition, internalPosition);
                }
            }
        }

        private void Register(bool toggle)
        {
            _attackPreview.Register(this, OnPreviewCallback, toggle);
        }
        private void OnPreview()
        {
            SetUp(Current);
        }

        private bool TryGetStep(BossInstance instance, out int hpStep)
        {
            // A null instance gives step 0, which counts as having no steps.
            hpStep = instance.IsNull() ? 0 : instance.Sheet.HealthStep;
            return hpStep > 0;
        }

        private int CountSteps(int start, int end, int step, int stepOffset)
        {
            if (start > end)
            {
                return 0;
            }

            // Counts the whole steps that fit in the span, plus one when the span starts on a
            // marker or wraps past one. With step 20 and offset 5, span 45..64 gives 1, span
            // 50..64 gives 0, and span 60..84 gives 1 (the marker at 65).
            int sections = (end - start) / step;

            int offsetedSectionStart = (start - stepOffset).PositiveModulo(step);
            int offsetedSectionEnd = (end - stepOffset).PositiveModulo(step);

            bool endLeavesOneSection =
                offsetedSectionStart == 0
                || offsetedSectionStart > offsetedSectionEnd;

            return endLeavesOneSection ? sections + 1 : sections;
        }

        private int StepPositionByIndex(int from, int step, int stepOffset, int stepIndex)
        {
            int offsetedFrom = from - stepOffset;
            int positiveRemainder = offsetedFrom.PositiveModulo(step);
            int stepBeforeFrom = offsetedFrom - positiveRemainder;
            // When from is not on a marker, index 0 must map to the next marker up. For example,
            // from 1 with step 20 and offset 5 gives offsetedFrom -4 and stepBeforeFrom -20, so
            // index 0 maps to 5.
            if (positiveRemainder > 0)
                stepIndex++;

            return (stepBeforeFrom + step * stepIndex) + stepOffset;
        }
    }
}
