/*
 * Draws an IMGUI debug window for the Big Shiee boss whose buttons start the controller's routines
 * by hand: forcing a turn, picking, preparing and performing attacks, spawning and dropping rooms,
 * and playing the uber cannon animations. Every button goes through the overridden Run, which
 * first hands the controller the scene's AiController and then starts the routine through the base
 * class. The window reads the controller's context and the flow manager's tactic map.
 * CanBeActivated gates it on the loaded map holding this boss.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    internal class BigShieeAdminInterface : BaseAdminInterface
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AssetReferenceT<BossSheet> _sheetRef;
        [SerializeField] private BigShieeController _controller;

        protected override void DrawTool(int windowID)
        {
            Controls();
        }

        public override bool CanBeActivated
        {
            get
            {
                // Loads the sheet synchronously through Addressables, blocking until the load
                // completes, and releases it right after the check.
                BossSheet sheet = _sheetRef.LoadAssetAsync().WaitForCompletion();
                // False when no tactic map is loaded yet; the null test comes first so HasBoss is
                // never called on a missing map.
                bool canBeActivated = _flow.TacticMap is not null && _flow.TacticMap.HasBoss(sheet);
                _sheetRef.ReleaseAsset();
                return canBeActivated;
            }
        }

        private void Controls()
        {
            // Reads the controller's context, which only exists after the controller's Init has
            // run.
            GUILayout.Label($"Latest weapon: {_controller.LatestWeapon}");
            PlayTurn();
            GUILayout.Space(5);
            Attack();
            GUILayout.Space(5);
            RoomSpawner();
            GUILayout.Space(5);
            Anims();
        }

        private void PlayTurn()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Force Turn"))
                {
                    // ForceTurn runs a turn start and a turn end and then advances the
                    // controller's turn offset, so the Next label changes parity after each click.
                    Run(_controller.ForceTurn());
                }
                GUILayout.Label($"Next: {_controller.Turn}");
            }
        }

        protected override void Run(IEnumerator routine)
        {
            // The controller is given whatever AiController is found in the scene right before
            // each routine starts.
            _controller.SetAiController(Object.FindObjectOfType<AiController>());
            base.Run(routine);
        }

        private void RoomSpawner()
        {
            GUILayout.Label("Rooms");
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Spawn & Prep. Drop"))
                {
                    Run(_controller.RoomSpawner.SpawnAndPrepareDrop());
                }
                if (GUILayout.Button("Prep. Drop"))
                {
                    Run(_controller.RoomSpawner.PrepareDrop());
                }
                if (GUILayout.Button("Drop"))
                {
                    Run(_controller.RoomSpawner.Drop());
                }
            }

            GUILayout.Label("Water FX");
            if (GUILayout.Button("Spawn All Rooms"))
            {
                Run(_controller.RoomSpawner.SpawnAllRooms());
            }

            GUILayout.Label("Preview by Room:");
            // Borrows a pooled list of the revealed rooms for the duration of this scope.
            using (_flow.TacticMap.RevealedRoomsContext.RevealedRooms.Pool(out List<TacticMapRoom> rooms))
            {
                // pop the origin room
                rooms.RemoveAt(0);
                // Draws one button per remaining room, labelled with its Id and wrapped to the
                // window width. The clicked room comes back through tacticMapRoom and its drop is
                // simulated.
                if (ImguiGridLayout.ButtonGrid(WindowRect.width, rooms, r => r.Id, out TacticMapRoom tacticMapRoom))
                {
                    Run(_controller.RoomSpawner.SimulateDrop(tacticMapRoom));
                }
            }

            if (GUILayout.Button("Spawn and Drop Full Circle"))
            {
                Run(_controller.RoomSpawner.FullCircle());
            }
        }

        private void Attack()
        {
            GUILayout.Label("Attack");
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Repick Attack"))
                {
                    Run(_controller.Attack.Repick());
                }
                if (GUILayout.Button("Clean Attack"))
                {
                    Run(_controller.Attack.CleanAttack());
                }
            }

            Mortar();
            UberCannon();
            ExplosiveVolley();
        }

        private void Mortar()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Prepare Mortar"))
                {
                    Run(_controller.Attack.MortarPrepare());
                }
                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.MortarPerform());
                }
            }
        }

        private void UberCannon()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Prepare UberCannon"))
                {
                    Run(_controller.Attack.UberCannonPrepare());
                }
                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.UberCannonPerform());
                }
            }
        }

        private void ExplosiveVolley()
        {
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Prepare ExplosiveVolley"))
                {
                    Run(_controller.Attack.ExplosiveVolleyPrepare());
                }
                if (GUILayout.Button("Perform"))
                {
                    Run(_controller.Attack.ExplosiveVolleyPerform());
                }
            }
        }

        private void Anims()
        {
            GUILayout.Label("Anims");
            using (new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Show Uber Cannon"))
                {
                    // These buttons call the boss instance directly, bypassing the attack logic;
                    // Show and Hide also switch the instance's cannon flag and reset its nodes.
                    Run(_controller.Instance.PrepareUberCannon(_flow.TacticMap));
                }
                if (GUILayout.Button("Fire"))
                {
                    Run(_controller.Instance.PerformUberCannon());
                }
                if (GUILayout.Button("Hide"))
                {
                    Run(_controller.Instance.HideUberCannon(_flow.TacticMap));
                }
            }
        }
    }
}
