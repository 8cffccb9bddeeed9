/*
 * Debug window for driving the boss by hand. Each time the tool is drawn it shows three things in
 * turn. First comes a Force Turn button next to the current turn count. Next comes a
 * Prepare/Perform button pair for every attack choice the controller pools. Last come two grids of
 * teleport targets, one with reachable targets only and one with all of them. Every button starts
 * its coroutine through the Run override, which first gives the controller the scene's
 * AiController.
 */
using System;
using System.Collections;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static Rentetor.Tools.ImguiGridLayout;

namespace Rentetor.MetalSlug.Bosses.AbulAbbas
{
    public class AbulAbbasAdminInterface : BaseAdminInterface
    {
        #region FIELDS
        [SerializeField] private TacticMap.Flow.TacticMapFlowManager _flow;
        [SerializeField] private AssetReferenceT<LevelBuilding.BossSheet> _sheetRef;
        [SerializeField] private AbulAbbasController _controller;
        #endregion

        #region OVERRIDDEN API METHODS
        protected override void DrawTool(int windowID)
        {
            Controls();
        }
        #endregion

        #region INTERNAL METHODS
        /// <summary>
        /// The boss sheet is loaded synchronously and released as soon as the check is done. The
        /// result is false when no tactic map is loaded or when the loaded map does not contain
        /// this boss.
        /// </summary>
        public override bool CanBeActivated
        {
            get
            {
                var bossSheet = _sheetRef.LoadAssetAsync().WaitForCompletion();
                var canBeActivated = _flow.TacticMap != null && _flow.TacticMap.HasBoss(bossSheet);
                _sheetRef.ReleaseAsset();
                return canBeActivated;
            }
        }
        #endregion

        #region PRIVATE
        private void Controls()
        {
            PlayTurn();

            GUILayout.Space(5);
            // The pooled list goes back to its pool when the using block ends, so the actions are
            // only read inside it.
            using (_controller.PoolActions(out var actions))
                foreach (var action in actions)
                    Action(action);

            GUILayout.Space(5);
            Teleport();
        }

        private void Action(SAttackChoice action)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label(action.name, RentetorGUIStyles.BoldTitle);
                if (GUILayout.Button("Prepare"))
                    Run(action.prepare());

                if (GUILayout.Button("Perform"))
                    Run(action.perform());
            }
        }

        private void PlayTurn()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Force Turn"))
                    Run(_controller.ForceTurn());

                GUILayout.Label($"Next: {_controller.Turns}");
            }
        }

        protected override void Run(IEnumerator routine)
        {
            // The AiController is looked up in the scene again on every button press, just before
            // the routine starts.
            _controller.SetAiController(FindObjectOfType<TacticMap.Flow.AiController>());
            base.Run(routine);
        }
        #region TELEPORT
        private void Teleport()
        {
            GUILayout.Label("Teleport", RentetorGUIStyles.BoldTitleCentered);
            Teleport(true);
            Teleport(false);
        }

        private void Teleport(bool reachableOnly)
        {
            GUILayout.Label(reachableOnly ? "Reachable Targets" : "All Targets", RentetorGUIStyles.BoldTitleCentered);
            // The target keys are copied into a pooled list for ButtonGrid. The pressed label is
            // then used as the key to fetch the matching target from the targets collection.
            using (_controller.Teleportation.PoolTargets(reachableOnly, out var targets))
            using (PoolableExtensions.Pool(targets.Keys, out var keys))
            {
                // ButtonGrid lays the keys out across the window width, uses each key as its own
                // label, and reports which one was pressed this frame.
                if (ButtonGrid(WindowRect.width, keys, label => label, out string button))
                    Run(_controller.Teleportation.Teleport(targets[button]));
            }
        }
        #endregion
        #endregion
    }
}
