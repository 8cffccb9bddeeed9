/*
 * Shows the uber cannon HP steps of BigShiee as markers on the boss health bar, split across three
 * poolers: already broken, breaking under the previewed damage, and not broken. `SetUp`
 * unregisters from the damage preview, asks the attack for the steps, and re-registers only when
 * steps exist. Each preview change calls `SetUp` again through `OnPreview`.
 */
using System;
using System.Collections.Generic;
using DTTools;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using DTTools.Extensions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.UI;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
	class BigShieeMortarStepsView : BossInstanceUiElement
	{
		[SerializeField]
		AttackDamagePreview _attackPreview;
		[SerializeField]
		TransformPoolerComponent _notBroken;
		[SerializeField]
		TransformPoolerComponent _willBreak; 
		[SerializeField]
		TransformPoolerComponent _broken;
		[SerializeField]
		BigShieeController _bigShieeController;
		Action _onPreviewCallback;

		/// <summary>
		/// Cached so every `Register` call reuses one delegate instance instead of allocating a new
		/// one.
		/// </summary>
		Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);

		void OnDestroy()
		{
			Register(false);
		}

		protected override void SetUp(BossInstance instance)
		{
			// Unregistering first keeps repeated `SetUp` calls from stacking listeners.
			Register(false);
			using (PoolableList<int>.Pool(out var steps))
			using (PoolableList<int>.Pool(out var notBroken))
			using (PoolableList<int>.Pool(out var willBreak))
			using (PoolableList<int>.Pool(out var broken))
			{
				if (!_bigShieeController.Attack.TryFillUberCannonSteps(instance, steps))
				{
					// With no steps, all three poolers are shrunk to zero markers and the preview
					// listener stays removed.
					_notBroken.FreeOrGetCount(0);
					_willBreak.FreeOrGetCount(0);
					_broken.FreeOrGetCount(0);
					return;
				}
				Register(true);
				_attackPreview.TryGetDamage(instance, out var damagePreview);
				int maxHp = instance.MaxHealthPoints;
				int currentHp = instance.HealthPoints;
				// The previewed HP is current HP minus direct and synchronized-attack damage,
				// clamped at zero. For example, 40 HP with 15 + 5 damage gives 20.
				int damage = damagePreview.damage + damagePreview.syncAttacksDamage;
				int previewHp = Mathf.Max(0, currentHp - damage);
				SetupSteps(steps, currentHp, previewHp, broken, willBreak, notBroken);
				DrawSteps(_broken, maxHp, broken);
				DrawSteps(_willBreak, maxHp, willBreak);
				DrawSteps(_notBroken, maxHp, notBroken);
			}
		}

		void Register(bool toggle)
		{
			_attackPreview.Register(this, OnPreviewCallback, toggle);
		}


		void OnPreview()
		{
			SetUp(Current);
		}

		static void SetupSteps(List<int> steps, int currentHP, int hpPreview, List<int> broken, List<int> willBreak, List<int> notBroken)
		{
			foreach (int hpWhereTheBulletWillStop in steps)
			{
				// Take current HP 40, preview 20 and steps {50, 30, 10}. Step 50 is broken because
				// 40 < 50, step 30 will break because 20 < 30, and step 10 stays unbroken. A step
				// equal to the HP counts as not yet broken.
				if (currentHP < hpWhereTheBulletWillStop) broken.Add(hpWhereTheBulletWillStop);
				else if (hpPreview < hpWhereTheBulletWillStop) willBreak.Add(hpWhereTheBulletWillStop);
				else notBroken.Add(hpWhereTheBulletWillStop);
			}
		}

		static void DrawSteps(TransformPoolerComponent pooler, int maxHP, List<int> steps)
		{
			pooler.FreeOrGetCount(steps.Count);
			List<PoolableTransform> items = pooler.Items;
			for (int i = 0; i < steps.Count; i++)
			{
				PoolableTransform tr = items[i];
				int hpWhereTheBulletWillStop = steps[i];
				if (tr.transform is RectTransform rTr)
				{
					rTr.anchoredPosition3D = Vector3.zero;
					// The position is reset, then each marker is drawn as a zero-width bar at its
					// step value on a 0..maxHP scale. Items whose transform is not a
					// `RectTransform` are skipped.
					DamagePreviewView.DrawBar(rTr, 0, maxHP, hpWhereTheBulletWillStop, hpWhereTheBulletWillStop);
				} 
			}
		}

	}

}
