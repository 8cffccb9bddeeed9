/*
 * Draws an IMGUI debug window for the Paqar boss that triggers its turn, totem actions and attacks
 * by hand. Each button passes a coroutine from the serialized PaqarController, its Totems or its
 * Attack to Run. Run first gives the controller the scene's AiController and then starts the
 * routine through the base class. The window can be activated only when the current tactic map
 * contains the boss of the referenced sheet. Crush targets appear as two button grids, one with
 * reachable targets only and one with all targets, and a click prepares a crush at that target.
 */
using System.Collections;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.MetalSlug.Bosses.Paqar
{
    internal class PaqarAdminInterface : BaseAdminInterface
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AssetReferenceT<BossSheet> _sheetRef;
        [SerializeField] private PaqarController _controller;

        protected override void DrawTool(int windowID)
        {
            Controls();
        }

        public override bool CanBeActivated
        {
            get
            {
                // The sheet is loaded synchronously each time the property is read and is released
                // right after the check.
                var bossSheet = _sheetRef.LoadAssetAsync().WaitForCompletion();
                // TacticMap is checked for null first, so HasBoss is called only when a map
                // exists.
                var isValid = _flow.TacticMap != null && _flow.TacticMap.HasBoss(bossSheet);
                _sheetRef.ReleaseAsset();
                return isValid;
            }
        }

        private void Controls()
        {
            // The sections are drawn top to bottom in this order, with small gaps between them.
            PlayTurn();
            GUILayout.Space(5);
            Totems();
            GUILayout.Space(5);
            Attack();
        }

        private void PlayTurn()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Force Turn"))
                {
                    Run(_controller.ForceTurn());
                }

                // Shows the context's turn, which is the flow's turn count plus the offset that
                // Force Turn raises.
                GUILayout.Label($"Next: {_controller.Turn}");
            }
        }

        protected override void Run(IEnumerator routine)
        {
            // The scene is searched on every Run, so the controller always gets the AiController
            // present at that moment, or null if there is none.
            _controller.SetAiController(FindObjectOfType<AiController>());
            base.Run(routine);
        }

        private void Totems()
        {
            GUILayout.Label("Totems", RentetorGUIStyles.BoldTitleCentered);
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Spawn");
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Totems.SpawnPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Totems.SpawnPerform());
                }
            }

            if (GUILayout.Button("Swap"))
            {
                Run(_controller.Totems.Swap());
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Canines");
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Totems.CaninesPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Totems.CaninesPerform());
                }
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Phoenix");
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Totems.PhoenixPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Totems.PhoenixPerform());
                }
            }
        }

        private void Attack()
        {
            GUILayout.Label("Attack", RentetorGUIStyles.BoldTitleCentered);
            if (GUILayout.Button("Clean"))
            {
                // Runs at once rather than through Run, since it returns no coroutine.
                _controller.Attack.CleanDelayedHits();
            }

            Thunder();
            Crush();
        }

        private void Crush()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Prepare Crush"))
                {
                    Run(_controller.Attack.CrushPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.CrushPerform());
                }
            }

            // The reachable targets are drawn first, then the full set.
            CrushTargets(true);
            CrushTargets(false);
        }

        private void CrushTargets(bool reachableOnly)
        {
            GUILayout.Label(reachableOnly ? "Reachable Crush Targets" : "All Crush Targets", RentetorGUIStyles.BoldTitleCentered);
            // targets maps each label to a crush target, and labels is a pooled list of its keys;
            // both are released when the grid has been drawn.
            using (_controller.Attack.PoolCrushTargets(reachableOnly, out var targets))
            using (targets.Keys.Pool(out var labels))
            {
                // Each key is shown as its own button text, and the grid takes the window's width;
                // a click returns the chosen key.
                if (ImguiGridLayout.ButtonGrid(WindowRect.width, labels, label => label, out var key))
                {
                    Run(_controller.Attack.CrushPrepare(targets[key]));
                }
            }
        }

        private void Thunder()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Prepare Thunder"))
                {
                    Run(_controller.Attack.ThunderPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.ThunderPerform());
                }
            }
        }
    }
}
