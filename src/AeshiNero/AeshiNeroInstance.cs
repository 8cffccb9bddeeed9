/*
 * Boss unit that alternates between being buried in sand, with no node and a hidden renderer, and
 * standing on the map. DiveInSand, HiddenOut and ExitSand move it between these states and keep
 * InSand and the private exit flag in step with what Show may display. ChargingLaser is raised
 * when the charge animation finishes and lowered when the ray fires; while it is raised, hits only
 * blink the sprite. After the unit enters or leaves the sand, other units' transparency is
 * rechecked through the hover helper when one exists.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    public class AeshiNeroInstance : BossInstance
    {
        [SerializeField] private AudioEvent _sfxDiveInSand;
        [SerializeField] private AudioEvent _sfxExitSand;

        private bool _readyToExit;

        public bool InSand { get; private set; }
        public bool ChargingLaser { get; private set; }

        public override void SetDirection(EDirection direction)
        {
            _view.BossSetDirection(direction);
        }

        public IEnumerator DiveInSand(TacticMapGraph tacticMap, bool playAnim = true)
        {
            if (playAnim)
            {
                _audioPlayer.SafePlay(_sfxDiveInSand);
                yield return _view.BossPlay("in");
            }

            ClearNodesCache();
            InSand = true;
            _readyToExit = false;
            Hide();

            // Frees the boss's nodes on the map and detaches it from any node, so while buried it
            // stands on no node.
            ClearNodes(tacticMap);
            SetNode(null);
            UnitsTransparency();
        }

        public IEnumerator HiddenOut(TacticMapGraph tacticMap, Node currentNode, EDirection direction, bool restore = false)
        {
            ClearNodesCache();
            _view.SetNode(currentNode, true);
            _view.BossSetDirection(direction);
            // InSand is cleared first so that Show is not stopped by its buried check. It is set
            // back right after, together with the exit flag, so the boss counts as buried but
            // ready to surface.
            InSand = false;
            _view.Renderer.sprite = null;
            if (!restore)
            {
                Show();
            }

            InSand = true;
            _readyToExit = true;
            yield return _view.BossPlay("hiddenOut", "hidden");
            // After the peek animation the boss again stands on no node, and it stays in sand
            // until ExitSand.
            SetNode(null);
        }

        public IEnumerator ExitSand(TacticMapGraph tacticMap, Node currentNode, bool playAnim = true)
        {
            ClearNodesCache();
            _view.SetNode(currentNode, true);

            InSand = false;
            _readyToExit = false;
            Show();
            // Nodes are set up only after the view has been placed on currentNode and shown.
            SetupNodes(tacticMap);

            if (playAnim)
            {
                _audioPlayer.SafePlay(_sfxExitSand);
                yield return _view.BossPlay("out", "idle");
            }

            _view.BossLoopAnim(false, _view.CurrentDirection);
            UnitsTransparency();
        }

        public IEnumerator DeathRayChargeAnim()
        {
            yield return _view.BossPlay("attackLaserStart", "attackLaserCharge");
            // Set only after the charge animation, so hits during the start animation still get
            // the normal hit reaction.
            ChargingLaser = true;
        }

        public void OnPerformDeathRay()
        {
            ChargingLaser = false;
            _view.SetFallbackIdle();
        }

        public override IEnumerator PlayHit()
        {
            if (ChargingLaser)
            {
                // While charging, a 0.3-second blink replaces the base hit reaction.
                yield return _view.HitBlink(0.3f);
            }
            else
            {
                yield return base.PlayHit();
            }
        }

        public override IEnumerator PlayDeath()
        {
            _audioPlayer.SafePlay(_sfxDeath);
            yield return _view.BossPlay("death", "deathLoop");
        }

        public IEnumerator MissilesAnim()
        {
            yield return _view.BossPlay("attack");
        }

        public override void Show()
        {
            // A buried boss stays hidden unless HiddenOut has marked it ready to exit.
            if (InSand && !_readyToExit)
            {
                return;
            }

            _view.Renderer.SafeSetGameobjectActive(true);
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
            _view.Renderer.SafeSetGameobjectActive(false);
        }

        protected override IEnumerator OnRestore(BossData data, TacticMapGraph graph)
        {
            ChargingLaser = data.aeshiNero.chargingLaser;
            yield break;
        }

        private void UnitsTransparency()
        {
            if (BossHover.Instance.IsNull())
            {
                return;
            }

            BossHover.Instance.CheckAllUnits();
        }
    }
}
