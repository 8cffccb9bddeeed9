/*
 * Runs the boss's four-turn attack cycle. Turn 0 picks bite or missiles and prepares it; turn 1
 * performs that attack, then picks and prepares another; turn 2 performs it and charges the death
 * ray; turn 3 fires the ray. ChosenWeapon carries the pick from the preparing turn to the
 * performing turn, and it is saved and restored along with the choice weights. Index 0 means the
 * bite, handed to the controller's Sand part, and 1 means missiles. All map, camera, audio and hit
 * work goes through context, which must be set before any turn runs.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.Tools.Audio;
using Rentetor.Tools;
using UnityEngine;
using System.Collections;
using Rentetor.MetalSlug.SpecialActions;
using Rentetor.MetalSlug.Weapons;
using System.Collections.Generic;
using Rentetor.Helpers;
using Rentetor.MetalSlug.Missions;
using System;
using Rentetor.MetalSlug.Fx;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [Serializable]
    internal class AnAttack
    {
        [Header("Attack choice")]
        [SerializeField]
        private AttackChoice _attackChoice;

        [Header("Death Ray")]
        [SerializeField]
        private WeaponSheet _weaponDeathRay;

        [SerializeField]
        private AudioEvent _sfxDeathRayPrepare;

        [Header("Missiles")]

        [SerializeField]
        private int _missilesCount = 7;

        [SerializeField]
        private int _missilesInBiteZone = 5;

        [SerializeField]
        private int _missilesOutsideBiteZone = 7;

        [SerializeField]
        private FxSortHandle _missileFx;
        [SerializeField]
        private WeaponSheet _weaponMissile;
        [SerializeField]
        private AudioEvent _sfxMissiles;
        [SerializeField]
        private AudioEvent _sfxMissilesDelayedHit;
        [SerializeField]
        private Vector2Int _missileDelay = new Vector2Int(1, 5);

        [Header("Camera Offsets")]
        [SerializeField]
        private Vector2 _deathRayPrepareCamOffset;
        [SerializeField]
        private Vector2 _deathRayPerformCamOffset;
        [SerializeField]
        private Vector2 _missilesPrepareCamOffset;

        [SerializeField]
        private int _deathRayPrepareFramesBeforeFocusCenter = 7;
        [SerializeField]
        private int _deathRayFramesBeforeFocusCenter = 7;
        [SerializeField]
        private int _missilesPrepareFramesBeforeFocusCenter = 3;

        [Header("Narration")]
        [SerializeField]
        private BossMargaretReaction _laserReaction;

        public AnContext context;

        private int ChosenWeapon { get; set; }

        /// <summary>
        /// Weighted choice between bite and missiles that discourages repeats: each pick lowers the
        /// chosen weapon's weight by one step and refills the other weapon to its maximum.
        /// </summary>
        [Serializable]
        private class AttackChoice
        {
            [SerializeField]
            private float _biteMaxWeight = 10;
            [SerializeField]
            private float _missilesMaxWeight = 10;
            [SerializeField]
            private float _maxConsecutiveUses = 2;

            public float BiteWeight { get; set; }
            public float MissilesWeight { get; set; }

            private readonly List<int> _weapons = new List<int>() { 0, 1 };

            public int Choose()
            {
                CheckNotZero();
                int weapon = GetWeaponChoice();
                ApplyWeaponChoice(weapon);
                return weapon;
            }

            public void Reset()
            {
                BiteWeight = _biteMaxWeight;
                MissilesWeight = _missilesMaxWeight;
            }

            private void CheckNotZero()
            {
                // Refills both weights from their maximums when neither has any left; otherwise
                // GetWeaponChoice would return missiles by default.
                if (BiteWeight == 0 && MissilesWeight == 0)
                {
                    BiteWeight = _biteMaxWeight;
                    MissilesWeight = _missilesMaxWeight;
                }
            }

            private int GetWeaponChoice()
            {
                // A zero weight means that weapon has reached its consecutive-use limit, so the
                // other weapon is forced without a random draw.
                if (BiteWeight == 0)
                {
                    return 1;
                }
                else if (MissilesWeight == 0)
                {
                    return 0;
                }
                return _weapons.Random(GetWeight);
            }

            private float GetWeight(int weapon)
            {
                return weapon == 0 ? BiteWeight : MissilesWeight;
            }

            private void ApplyWeaponChoice(int weapon)
            {
                if (weapon == 0)
                {
                    BiteWeight = Math.Max(0, BiteWeight - Step(0));
                    MissilesWeight = _missilesMaxWeight;
                }
                else
                {
                    MissilesWeight = Mathf.Max(0, MissilesWeight - Step(1));
                    BiteWeight = _biteMaxWeight;
                }
            }

            /// <summary>
            /// With a maximum of 10 and _maxConsecutiveUses of 2 the step is 5: bite drops from 10
            /// to 5, then to 0, and the third pick is forced to missiles, which refills bite to 10.
            /// A limit of zero or less makes the step equal the current weight, so a single use
            /// empties it and the weapons alternate.
            /// </summary>
            private float Step(int weapon)
            {
                if (_maxConsecutiveUses > 0)
                {
                    return (weapon == 0 ? _biteMaxWeight : _missilesMaxWeight) / _maxConsecutiveUses;
                }
                return weapon == 0? BiteWeight : MissilesWeight;
            }
        }

        /// <summary>
        /// Starts both weights at their maximums; Restore overwrites them when a save is loaded.
        /// </summary>
        public void Init()
        {
            _attackChoice.Reset();
        }

        /// <summary>
        /// Rebuilds turn state from a save; if the save was taken while the laser was charging, the
        /// charge animation plays again so the boss is shown charging.
        /// </summary>
        public IEnumerator Restore(AeshiNeroData data)
        {
            ChosenWeapon = data.chosenWeapon;
            _attackChoice.BiteWeight = data.biteWeight;
            _attackChoice.MissilesWeight = data.missilesWeight;
            if(data.chargingLaser)
            {
                yield return context.instance.DeathRayChargeAnim();
            }
        }

        public void GetSaveData(out int chosenWeapon, out float biteWeight, out float missilesWeight)
        {
            chosenWeapon = ChosenWeapon;
            biteWeight = _attackChoice.BiteWeight;
            missilesWeight = _attackChoice.MissilesWeight;
        }

        /// <summary>
        /// This is not an iterator, so the weapon is chosen as soon as the method is called, not
        /// when the returned coroutine first advances.
        /// </summary>
        public IEnumerator Turn0_PickAttackAndPrepare()
        {
            ChosenWeapon = _attackChoice.Choose();
            if (ChosenWeapon == 0)
            {
                return context.controller.Sand.Turn1_PrepareBite();
            }
            return MissilesPrepare();
        }

        public IEnumerator Turn1_PerformAttack_PickAttackAndPrepare()
        {
            if (ChosenWeapon == 0)
            {
                yield return context.controller.Sand.Turn2_PerformBite();
            }
            else
            {
                yield return Missiles();
            }
            // Picking again here sets ChosenWeapon for turn 2, which performs this new pick.
            ChosenWeapon = _attackChoice.Choose();
            if (ChosenWeapon == 0)
            {
                yield return context.controller.Sand.Turn1_PrepareBite();
            }
            else
            {
                yield return MissilesPrepare();
            }
        }

        public IEnumerator Turn2_PerformAttack_PrepareLaser()
        {
            if (ChosenWeapon == 0)
            {
                yield return context.controller.Sand.Turn2_PerformBite();
            }
            else
            {
                yield return Missiles();
            }
            yield return DeathRayPrepare();
        }

        /// <summary>
        /// Also not an iterator; it only hands back the DeathRay coroutine.
        /// </summary>
        public IEnumerator Turn3_PerformLaser()
        {
            return DeathRay();
        }

        public IEnumerator DeathRayPrepare()
        {
            yield return context.flow.FocusBoss(_deathRayPrepareCamOffset);
            // Called for its effect; DeathRay fetches the same dummy again.
            context.controller.GetDummy(_weaponDeathRay);
            var tacticMap = context.tacticMap;
            var aeshiNero = context.instance;

            context.audioPlayer.SafePlay(_sfxDeathRayPrepare);
            yield return aeshiNero.DeathRayChargeAnim();

            // The ray targets the tile next to the boss in the direction it faces. DeathRay
            // recomputes this neighbour from the current node and direction, so a move or turn
            // between the two turns changes where the ray lands.
            var target = tacticMap.Neighbour(aeshiNero.CurrentNode, aeshiNero.CurrentDirection);
            yield return context.AnnounceDelayedHit(_weaponDeathRay, target);

            yield return Tick.WaitForFrames(_deathRayPrepareFramesBeforeFocusCenter);
            yield return context.MargaretReaction(_laserReaction);
            yield return context.flow.FocusMissionCenter();
        }

        public IEnumerator DeathRay()
        {
            yield return context.flow.FocusBoss(_deathRayPerformCamOffset);
            var tacticMap = context.tacticMap;
            var aeshiNero = context.instance;
            var target = tacticMap.Neighbour(aeshiNero.CurrentNode, aeshiNero.CurrentDirection);
            var dummy = context.controller.GetDummy(_weaponDeathRay);
            // Drops the delayed hit that DeathRayPrepare announced for this dummy before the ray
            // itself is created.
            context.delayedHits.ClearHits(dummy);
            context.tacticMap.ClearAllView();
            var source = aeshiNero.CurrentNode;
            var attack = context.attackFactory.CreateAttack(tacticMap, dummy, source, target);
            // If no attack can be created, the ray is skipped, but the view is still cleared
            // below.
            if (attack != null)
            {
                using (attack)
                {
                    attack.IgnoreCameraFocus = true;
                    attack.RangeContext.ClearOtherDirections(attack.Direction);
                    Debug.Log("AN ATTACK", aeshiNero);

                    aeshiNero.OnPerformDeathRay();
                    // Started as a separate coroutine so the camera can return to the mission
                    // center a fixed number of frames into the ray. The final yield then waits for
                    // the attack to finish before the using block disposes it.
                    var playAttack = CoroutineHelper.StartCoroutine(context.attackManager.Attack(attack));
                    yield return Tick.WaitForFrames(_deathRayFramesBeforeFocusCenter);
                    yield return context.flow.FocusMissionCenter();
                    yield return playAttack;
                }
            }
            context.tacticMap.ClearView();
        }

        public IEnumerator MissilesPrepare()
        {
            using var _1 = PoolableList<DelayedHit>.Pool(out var hits);
            // The candidates are all graph nodes minus the nodes that context.PoolNodes returns;
            // all three pooled lists are released when the coroutine ends.
            using var graphNodes_ = context.Graph.PoolAllNodes(out var graphNodes);
            using var _2 = context.PoolNodes(out var toRemove);
            context.ClearDelayedHits();
            graphNodes.RemoveRange(toRemove);

            // FillHits builds the missile hits from the remaining nodes, using _missilesCount as
            // the count it is given.
            yield return BossAttackHelper.FillHits(context, _weaponMissile, _missilesCount, graphNodes, hits);

            var tacticMap = context.tacticMap;
            tacticMap.ClearAllView();
            yield return context.flow.FocusBoss(_missilesPrepareCamOffset);
            // The launch animation runs while the sound plays, and the targets are announced only
            // after the animation ends.
            var missileAnimation = CoroutineHelper.StartCoroutine(context.instance.MissilesAnim());
            context.audioPlayer.SafePlay(_sfxMissiles);
            yield return missileAnimation;
            yield return context.AnnounceDelayedHits(hits);
            yield return Tick.WaitForFrames(_missilesPrepareFramesBeforeFocusCenter);
            yield return context.flow.FocusMissionCenter();
        }

        public IEnumerator Missiles()
        {
            yield return context.flow.FocusMissionCenter();
            context.Graph.ClearAllView();
            // Attacks for the missile weapon are pooled and then released when the coroutine ends;
            // PerformAndFreeAttacks receives the _missileDelay pair and the effect handle.
            using var _1 = context.PoolAttacks(_weaponMissile, out var attacks);
            context.ClearDelayedHits(_weaponMissile, true);

            yield return context.PerformAndFreeAttacks(attacks, _missileDelay, _missileFx);
            context.Graph.ClearView();
        }
    }
}
