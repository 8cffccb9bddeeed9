/*
 * Draws the IMGUI debug window for the Jupiter King fight, available only when the current tactic
 * map contains one of the configured boss sheets. Each draw lays out phase, turn, move and attack
 * controls and any extra controls from the active phase, and reads choices from the controller
 * each time. Every button starts its routine through Run, which first gives the controller the
 * scene's AiController. Move and attack choice lists are pooled and released when each draw
 * section ends.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using Rentetor.Tools.IMGUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static UnityEngine.GUI;
using static UnityEngine.GUILayout;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    internal class JupiterKingAdminInterface : BaseAdminInterface
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private List<AssetReferenceT<BossSheet>> _sheetsRefs;
        [SerializeField] private JupiterKingController _controller;
        [SerializeField] private StateActivator _nextPhase;

        private List<BossSheet> _bossSheets = new List<BossSheet>();

        protected override void DrawTool(int windowID)
        {
            Phases();
            PlayTurn();
            Space(5);
            Move();
            Attack();

            ExtraControls();
        }

        /// <summary>
        /// Loads every referenced sheet synchronously, checks the map, then releases the assets and
        /// clears the list, so nothing is cached and every query loads the sheets again.
        /// </summary>
        public override bool CanBeActivated
        {
            get
            {
                foreach (var sheetRef in _sheetsRefs)
                {
                    _bossSheets.Add(sheetRef.LoadAssetAsync().WaitForCompletion());
                }
                bool active = _flow.TacticMap != null && _flow.TacticMap.HasAnyBoss(_bossSheets);
                foreach (var sheetRef in _sheetsRefs)
                {
                    sheetRef.ReleaseAsset();
                }

                _bossSheets.Clear();
                return active;
            }
        }

        private void Phases()
        {
            Label("Phases", RentetorGUIStyles.BoldTitleCentered);
            int phase = _controller.CurrentPhase;
            _controller.ForceTrueEnding = Toggle(_controller.ForceTrueEnding, "Force True Ending", skin.button);

            using (new HorizontalScope())
            {
                Label($"Current: {phase}");
                int next = phase + 1;
                // The button appears only while a next phase up to 3 exists. It asks the state
                // activator for its next state rather than switching phase directly.
                if (next <= 3 && Button($"Activate Phase {next}"))
                {
                    _nextPhase.RequestNextState();
                }
            }
        }

        private void PlayTurn()
        {
            Label("Flow", RentetorGUIStyles.BoldTitleCentered);
            using (new HorizontalScope())
            {
                if (Button("Force Turn"))
                {
                    Run(_controller.ForceTurn());
                }
                Label($"Next: {_controller.Turn}");
            }
            using (new HorizontalScope())
            {
                if (Button("Turn Start"))
                {
                    // TurnStart and TurnEnd are called with both arguments null.
                    Run(_controller.TurnStart(null, null));
                }
                if (Button("Turn End"))
                {
                    Run(_controller.TurnEnd(null, null));
                }
            }
        }

        /// <summary>
        /// The AiController is looked up again before every routine, so a debug action uses
        /// whichever controller is in the scene at that moment.
        /// </summary>
        protected override void Run(IEnumerator routine)
        {
            _controller.SetAiController(FindObjectOfType<AiController>());
            base.Run(routine);
        }

        private void Move()
        {
            if (Button("Move"))
            {
                Run(_controller.ForceMove());
            }

            // Both scopes close after the buttons are drawn, returning the pooled move list. A
            // move's routine is created only when its button is clicked.
            using (_controller.PoolMoveTargets(out var moves))
            using (new HorizontalScope())
            {
                foreach (var move in moves)
                {
                    Move(move);
                }
            }
        }

        private void Move(SMoveChoice move)
        {
            if (Button(move.name))
            {
                Run(move.perform());
            }
        }

        private void Attack()
        {
            Label("Attack", RentetorGUIStyles.BoldTitleCentered);
            Label("Latest pick: " + _controller.Weapon);

            using (new HorizontalScope())
            {
                if (Button("Clean"))
                {
                    Run(_controller.CleanAttack());
                }
                if (Button("Repick"))
                {
                    Run(_controller.RepickAttack());
                }
            }

            // A using declaration, so the pooled attack list is returned when the method exits.
            using var pool = _controller.PoolAttacks(out var attackChoices);
            foreach (var choice in attackChoices)
            {
                Attack(choice);
            }
        }
        private void Attack(SAttackChoice attack)
        {
            using (new HorizontalScope())
            {
                Label(attack.name, RentetorGUIStyles.BoldTitle);
                if (Button("Prepare"))
                {
                    Run(attack.prepare());
                }
                if (Button("Perform"))
                {
                    // Chains the boss focus before the attack's perform routine, so the camera is
                    // on the boss when the attack plays.
                    Run(_controller.Focus().Append(attack.perform()));
                }
            }
        }

        private void ExtraControls()
        {
            var controls = _controller.GetExtraControls();
            // The section is skipped entirely when the phase gives no label or no buttons, as with
            // the default struct.
            if (controls.label.IsNullOrEmpty() || controls.buttons.IsNullOrEmpty())
                return;

            Space(5);
            Label(controls.label, RentetorGUIStyles.BoldTitleCentered);
            foreach (var kvp in controls.buttons)
            {
                if (Button(kvp.Key))
                {
                    Run(kvp.Value());
                }
            }
        }
    }
}
