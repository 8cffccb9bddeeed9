/*
 * Scriptable object that keeps a stack of map nodes the boss is drawn to, plus a single on-screen
 * sign marking the top one, which Node reads as the current point of interest. The attack
 * post-processor checks IsActive and IsValidTarget, then pushes a node through
 * SetCurrentPointOfInterest. That call plays an effect at the node and fades the sign to its new
 * place. PopPointOfInterest falls back to the previous node, and Clear empties the stack and hides
 * the sign.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    [CreateAssetMenu(fileName = "AeshiNeroSoundDetection", menuName = "MetalSlug/Bosses/AeshiNero/AeshiNeroSoundDetection")]
    internal class AeshiNeroSoundDetection : RentetorScriptableObject
    {
        [SerializeField] private BossSheet _aeshiNero;
        [SerializeField] private bool _forceActive;
        [SerializeField] private FxHandle _fx;
        [SerializeField] private SpriteRenderer _currentTargetSignPrefab;
        [SerializeField] private float _lerpSignDuration = 1f;

        private bool _active = true;
        private SpriteRenderer _sign;
        /// <summary>
        /// Created lazily by Stack with an initial capacity of 100; it is the only store of points
        /// of interest.
        /// </summary>
        private Stack<Node> _stack;

        private Stack<Node> Stack => _stack ??= new Stack<Node>(100);

        internal Node Node => Stack.Count > 0 ? Stack.Peek() : null;
        /// <summary>
        /// Set by SetActive; IsActive answers false while it is off.
        /// </summary>
        internal bool Active => _active;
        /// <summary>
        /// How many points of interest are stacked.
        /// </summary>
        internal int Count => Stack.Count;

        /// <summary>
        /// The flag is set as soon as the method is called; the returned routine is null, so there
        /// is nothing to wait for.
        /// </summary>
        internal IEnumerator SetActive(bool active)
        {
            _active = active;

            return null;
        }

        internal bool IsActive(TacticMapGraph tacticMap)
        {
            if (!Active)
            {
                return false;
            }

            // Example: with the flag on, a map without the boss still counts as active when
            // _forceActive is set.
            return _forceActive || tacticMap.HasBoss(_aeshiNero);
        }

        internal bool IsValidTarget(TacticMapGraph tacticMap, Node target)
        {
            // Example: a plain obstacle is rejected, while a destructible obstacle and a node with
            // no obstacle are both accepted.
            if (tacticMap.TryFindPropModule<Obstacle>(target, out _) &&
                !tacticMap.TryFindPropModule<Destructible>(target, out _))
            {
                return false;
            }

            return true;
        }

        internal IEnumerator SetCurrentPointOfInterest(TacticMapGraph tacticMap, Node node)
        {
            Stack.Push(node);
            // The effect starts at the node just pushed and runs on its own coroutine, alongside
            // the sign fade.
            CoroutineHelper.StartCoroutine(_fx.Get(Node.ElevatedPosition).Play());
            // The first call creates the sign fully transparent; later calls fade the existing
            // sign out before moving it.
            if (_sign.IsNull())
            {
                _sign = Instantiate(_currentTargetSignPrefab);
                _sign.SetAlpha(0);
            }
            else
            {
                yield return _sign.LerpAlpha(0, _lerpSignDuration);
            }

            var position = Node.ElevatedPosition;

            // When the map has a boss spawn node and the target is not aligned with it, the sign
            // goes to the farthest node aligned with the spawn in the returned direction.
            // Otherwise it stays on the target.
            if (tacticMap.TryGetBossSpawnNode(out var spawnNode))
            {
                var direction = spawnNode.DirectionToNotAligned(Node);

                if (direction != EDirection.None)
                {
                    if (tacticMap.GetFarthestAlignedNode(spawnNode, direction, out var alignedNode))
                    {
                        position = alignedNode.ElevatedPosition;
                    }
                }
            }

            _sign.transform.position = position;

            yield return _sign.LerpAlpha(1, _lerpSignDuration);
        }

        internal void PopPointOfInterest()
        {
            if (Stack.Count == 0)
            {
                return;
            }

            Stack.Pop();
            if (_sign == null)
            {
                _sign = Instantiate(_currentTargetSignPrefab);
                _sign.SetAlpha(0);
            }

            // With nothing left the sign is hidden; otherwise it jumps to the new top node at full
            // alpha without fading.
            if (Stack.IsNullOrEmpty())
            {
                _sign.SetAlpha(0);
                return;
            }

            _sign.transform.position = Node.ElevatedPosition;
            _sign.SetAlpha(1);
        }

        internal void Clear()
        {
            Stack.Clear();
            if (_sign != null)
            {
                _sign.SetAlpha(0);
            }
        }
    }
}
