/*
 * Debug window that lets a tester trigger the boss's turns, room replacement and individual
 * attacks by hand. Each IMGUI frame, DrawTool calls Controls, which draws the turn, room and
 * attack sections in that order. Every button passes a coroutine from the serialized controller to
 * Run, which hands the controller the scene's AI controller and then lets the base class start the
 * routine. The window can be activated only while the current tactic map contains the boss of the
 * referenced sheet.
 */
using System;
using System.Collections;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    internal class AeshiNeroAdminInterface : BaseAdminInterface
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AssetReferenceT<BossSheet> _sheetRef;
        [SerializeField] private AeshiNeroController _controller;

        protected override void DrawTool(int windowID) => Controls();

        public override bool CanBeActivated
        {
            get
            {
                // The sheet is loaded synchronously and released right after the check, so the
                // getter holds no asset handle between calls.
                var sheet = _sheetRef.LoadAssetAsync().WaitForCompletion();
                // When no tactic map is loaded, this is false without the sheet being consulted.
                var result = _flow.TacticMap != null && _flow.TacticMap.HasBoss(sheet);
                _sheetRef.ReleaseAsset();

                return result;
            }
        }

        private void Controls()
        {
            PlayTurn();
            RoomSpawner();
            Attack();
        }

        private void PlayTurn()
        {
            GUILayout.Label("Play turn (unsafe)", RentetorGUIStyles.BoldTitleCentered);
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("1"))
                {
                    Run(_controller.Turn1());
                }

                if (GUILayout.Button("2"))
                {
                    Run(_controller.Turn2());
                }

                if (GUILayout.Button("3"))
                {
                    Run(_controller.Turn3());
                }
            }
        }

        /// <summary>
        /// Every button goes through this override, so the controller is handed an AI controller
        /// before any routine starts.
        /// </summary>
        protected override void Run(IEnumerator routine)
        {
            // Looked up on each call rather than cached, so each click uses whichever AI
            // controller is in the scene at that moment.
            _controller.SetAiController(Object.FindObjectOfType<AiController>());

            base.Run(routine);
        }

        private void RoomSpawner()
        {
            GUILayout.Label("Room", RentetorGUIStyles.BoldTitleCentered);
            if (GUILayout.Button("Replace Room"))
            {
                Run(_controller.RoomSpawner.Turn3_ReplaceRoom());
            }

            // The pooled room list is returned when the using block ends, so it is only valid
            // during this draw.
            using (_controller.RoomSpawner.PoolRooms(out var rooms))
            {
                // ButtonGrid returns true on the frame a room button is clicked and writes that
                // room to selected; the identity selector passes each room as is.
                if (ImguiGridLayout.ButtonGrid(WindowRect.width, rooms, r => r, out var selected))
                {
                    Run(_controller.RoomSpawner.ReplaceRoom(selected));
                }
            }
        }

        private void Attack()
        {
            GUILayout.Label("Attack", RentetorGUIStyles.BoldTitleCentered);
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Death Ray");
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Attack.DeathRayPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.DeathRay());
                }
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Missiles");
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Attack.MissilesPrepare());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.Missiles());
                }
            }

            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Bite");
                // The bite is driven by the sand component, not the attack component, through its
                // turn 1 and turn 2 steps.
                if (GUILayout.Button("Prepare"))
                {
                    Run(_controller.Sand.Turn1_PrepareBite());
                }

                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Sand.Turn2_PerformBite());
                }
            }

            if (GUILayout.Button("Show Bite Zone"))
            {
                Run(_controller.Sand.CreateDelayedHitOnBiteZone());
            }
        }
    }
}
