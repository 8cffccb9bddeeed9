/*
 * Debug IMGUI window for the Dragon Nosuke boss. A tester can trigger its turns, a random move,
 * drone spawning, each attack's prepare and perform steps, and the room-collapse visuals. The
 * window is offered only when the current tactic map contains the boss sheet referenced by
 * _sheetRef. Every coroutine button goes through Run, which hands the controller the scene's
 * AiController before the base class runs the routine.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Bosses.JupiterKing;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    internal class DragonNosukeAdminInterface : BaseAdminInterface
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] AssetReferenceT<BossSheet> _sheetRef;
        [SerializeField] DragonNosukeController _controller;

        public override bool CanBeActivated
        {
            get
            {
                // The sheet is loaded synchronously on every read of the property and released
                // right after, so no handle is kept between checks.
                BossSheet bossSheet = _sheetRef.LoadAssetAsync().WaitForCompletion();

                // With no tactic map loaded, the tool cannot be activated.
                bool hasBoss = _flow.TacticMap != null ? _flow.TacticMap.HasBoss(bossSheet) : false;

                _sheetRef.ReleaseAsset();

                return hasBoss;
            }
        }

        protected override void DrawTool(int windowID)
        {
            AttackInfos();
            PlayTurns();
            GUILayout.Space(10);

            if (GUILayout.Button("Move random"))
                Run(_controller.MoveRandom());
            if (GUILayout.Button("Spawn drones"))
                Run(_controller.SpawnDrones());

            GUILayout.Space(10);

            GUILayout.Label("Attacks", RentetorGUIStyles.BoldTitleCentered);
            // The attack list comes from a pool and goes back when the using block ends, so it is
            // rebuilt on every GUI pass.
            using (_controller.Attack.PoolAttacks(out List<SAttackChoice> attacks))
            {
                foreach (SAttackChoice attack in attacks)
                {
                    Attack(attack);
                }
            }

            GUILayout.Space(10);

            GUILayout.Label("Break Room Visuals", RentetorGUIStyles.BoldTitleCentered);
            BreakRoomVisuals();
        }

        private void Attack(SAttackChoice attack)
        {
            using (new GUILayout.HorizontalScope())
            {
                GUILayout.Label(attack.name, RentetorGUIStyles.BoldTitle);
                if (GUILayout.Button("Prepare"))
                    Run(attack.prepare.Invoke());
                if (GUILayout.Button("Perform"))
                    Run(attack.perform.Invoke());
            }
        }

        private void AttackInfos()
        {
            // Shows the two attack names stored in the boss's saved data. Repick replaces them
            // through the attack module.
            _controller.GetAttacks(out string attack1, out string attack2);

            GUILayout.Label($"Picked attacks: 1 = {attack1}, 2 = {attack2}");

            if (GUILayout.Button("Repick attacks"))
                _controller.PickAttacks();
        }

        protected override void Run(IEnumerator routine)
        {
            // The AI controller is looked up in the scene on each click, just before the routine
            // starts.
            _controller.SetAiController(FindObjectOfType<AiController>());
            base.Run(routine);
        }

        private void PlayTurns()
        {
            GUILayout.Label("Play turn (unsafe)");

            using (new GUILayout.HorizontalScope())
            {
                // Each button runs a full turn (focus, start, end) whatever the real turn count
                // is.
                if (GUILayout.Button("1"))
                    Run(_controller.Turn1());

                if (GUILayout.Button("2"))
                    Run(_controller.Turn2());

                if (GUILayout.Button("3"))
                    Run(_controller.Turn3());
            }
        }

        private void BreakRoomVisuals()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Break"))
                    Run(_controller.RoomFall.BreakGround());

                if (GUILayout.Button("Crack"))
                    Run(_controller.RoomFall.CrackGround());

                if (GUILayout.Button("Clear"))
                    _controller.RoomFall.Clear();
            }

            if (GUILayout.Button("Change Room"))
                Run(_controller.RoomFall.CompleteTransition());
        }
    }
}
