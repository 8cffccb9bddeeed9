/*
 * A debug window for driving the Allen O'Neil boss by hand. It draws a Force Turn button, then a
 * Prepare/Perform row for each pooled attack choice, then one button grid per jump target kind.
 * Every button hands a coroutine from `_controller` to `Run`, which assigns the scene's
 * `AiController` before passing the routine to the base class. `CanBeActivated` checks whether the
 * current tactic map contains the boss described by `_sheetRef`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.MetalSlug.Bosses.AllenONeil
{
	public class AllenONeilAdminInterface : BaseAdminInterface
	{
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		AssetReferenceT<BossSheet> _sheetRef;
		[SerializeField]
		AllenONeilController _controller;

		protected override void DrawTool(int windowID)
		{
			Controls();
		}

		public override bool CanBeActivated
		{
			get
			{
				// The addressable load is blocked on so the property can answer synchronously. The
				// asset is released right after the check, so each query pays for a full load and
				// release.
				BossSheet sheet = _sheetRef.LoadAssetAsync().WaitForCompletion();
				bool result = _flow.TacticMap != null && _flow.TacticMap.HasBoss(sheet);
				_sheetRef.ReleaseAsset();
				return result;
			}
		}

		void Controls()
		{
			PlayTurn();
			GUILayout.Space(5);
			// The action list is pooled and returned when the using block ends, so choices must
			// not be kept after drawing.
			using (_controller.PoolActions(out var actions))
			{
				foreach (SAttackChoice action in actions)
				{
					Action(action);
				}
			}
			GUILayout.Space(5);
			Jump();
		}

		void Action(SAttackChoice action)
		{
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label(action.name, RentetorGUIStyles.BoldTitle);
				// Because of the short-circuit, `GUILayout.Button` is never called when the choice
				// has no prepare delegate, so no Prepare button is drawn for it.
				if (action.prepare != null && GUILayout.Button("Prepare"))
				{
					Run(action.prepare());
				}
				if (GUILayout.Button("Perform"))
				{
					Run(action.perform());
				}
			}
		}

		void PlayTurn()
		{
			if (GUILayout.Button("Force Turn"))
			{
				Run(_controller.ForceTurn());
			}
		}

		protected override void Run(IEnumerator routine)
		{
			// Each routine started from this window first gets whatever `AiController` is found in
			// the scene; `FindObjectOfType` yields null when there is none.
			_controller.SetAiController(FindObjectOfType<AiController>());
			base.Run(routine);
		}

		void Jump()
		{
			GUILayout.Label("Jump", RentetorGUIStyles.BoldTitleCentered);
			// Three grids are drawn in a fixed order, one per target kind.
			Jump(OneilAttack.EJumpTarget.Valid);
			Jump(OneilAttack.EJumpTarget.Fallback);
			Jump(OneilAttack.EJumpTarget.All);
		}

		void Jump(OneilAttack.EJumpTarget target)
		{
			GUILayout.Label(target.ToString());
			// The target dictionary and its key list are both pooled and freed after the grid. The
			// clicked label is used as the key that picks the target passed to `Jump`.
			using (_controller.PoolJumpTargets(target, out var dico))
			using (dico.Keys.Pool(out var labels))
			{
				if (ImguiGridLayout.ButtonGrid(WindowRect.width, labels, label => label, out var selected)) 
					Run(_controller.Jump(dico[selected]));
			}
		}
	}
}
