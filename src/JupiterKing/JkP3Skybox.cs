/*
 * Animates a layered sky background and a bounce. While the component is enabled, each layer rises
 * by its height and snaps back in an endless loop, and a target transform bobs along a curve
 * whenever the camera is not moving. OnEnable starts one loop per layer and publishes the
 * component through Instance, and OnDisable stops every loop and the bounce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.TacticMap.Cameras;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    internal class JkP3Skybox : MonoBehaviour
    {
        [SerializeField]
        private List<Layer> _layers;

        [SerializeField]
        private TacticMapCamera _camera;

        [SerializeField]
        private Transform _bounceTarget;

        [SerializeField]
        private Values.CurveValue _bounceCurve;

        [SerializeField]
        private Values.BoolValueRef _bounceActiveOption;

        [SerializeField]
        private SpriteRenderer _overlay;

        [SerializeField]
        private JupiterKingController _controller;

        [SerializeField]
        private float _speedFactor = 1f;

        [SerializeField]
        private float _bounceDuration = 1f;

        private List<WaitForRentetorCoroutine> _routines;
        
        private WaitForRentetorCoroutine BounceRoutine { get; set; }

        private Vector3? BounceOrigin { get; set; }
        
        /// <summary>
        /// Created on first use, with capacity for one routine per layer.
        /// </summary>
        private List<WaitForRentetorCoroutine> Routines => _routines ??= new List<WaitForRentetorCoroutine>(_layers.Count);


        public static JkP3Skybox Instance { get; set; }

        /// <summary>
        /// Gives null until a skybox has been enabled.
        /// </summary>
        public static SpriteRenderer Overlay => Instance?._overlay;

        private void OnEnable()
        {
            foreach (var layer in _layers)
            {
                CoroutineHelper.StartAndAddRoutine(Loop(layer), Routines);
            }

            Instance = this;
        }

        private void OnDisable()
        {
            CoroutineHelper.SafeStopIfRunning(Routines);
            Routines.Clear();
            CoroutineHelper.SafeStopIfRunning(BounceRoutine);
            BounceRoutine = null;
        }

        private void Update()
        {
            CheckBounce();
        }

        /// <summary>
        /// Each pass lasts height divided by the scaled speed: height 10, speed 2 and _speedFactor
        /// 1 give a 5 second rise. The layer is then put back at its origin and the next pass
        /// starts, so the randomisation runs again on every pass.
        /// </summary>
        private IEnumerator Loop(Layer layer)
        {
            if (layer.Transform.IsNull())
            {
                yield break;
            }

            if (layer.randomize)
            {
                for (var i = 0; i < layer.Transform.childCount; i++)
                {
                    var child = layer.Transform.GetChild(i);
                    var active = Tools.RandomHelper.FlipCoin();
                    child.SafeSetGameobjectActive(active);
                }

                // Negating the x scale on every pass mirrors the layer on alternate passes.
                layer.Transform.localScale = layer.Transform.localScale.Multiply(-1, 1);
            }
            
            // The origin is read on the first pass only, so a scroll stopped on disable leaves no
            // drift.
            var origin = layer.Origin;
            var destination = origin.AddY(layer.height);
            var speed = layer.speed * _speedFactor;
            var duration = layer.height / speed;
            
            yield return layer.Transform.LerpLocalPosition(duration, destination);
            layer.Transform.localPosition = origin;
            yield return Loop(layer);
        }

        /// <summary>
        /// Runs every frame, so a bounce that has ended is restarted on the next frame for as long
        /// as the camera has no move target.
        /// </summary>
        private void CheckBounce()
        {
            if (_camera.IsNull())
            {
                return;
            }

            if (_camera.HasMoveTarget)
            {
                CoroutineHelper.SafeStopIfRunning(BounceRoutine);
                BounceRoutine = null;
                return;
            }

            if (CoroutineHelper.IsNullOrStopped(BounceRoutine))
            {
                BounceRoutine = CoroutineHelper.StartCoroutine(Bounce());
            }
        }

        private IEnumerator Bounce()
        {
            // The routine ends at once here, and CheckBounce starts it again on the next frame, so
            // this check repeats every frame until both conditions allow a bounce.
            if (!_bounceActiveOption || !_controller.Alive)
            {
                yield break;
            }

            // The origin is read on the first bounce only, so a bounce stopped mid-curve leaves no
            // drift.
            var origin = BounceOrigin ??= _bounceTarget.localPosition;
            
            yield return _bounceTarget.LerpLocalPositionVerticalOffset(_bounceDuration, origin,
                _bounceCurve.GetValue);

            yield return Bounce();
        }

        [Serializable]
        private class Layer
        {
            public GameObject root;
            public float height;
            public bool randomize;
            private Transform _transform;
            public Transform Transform => _transform ??= root?.transform;
            private Vector3? _origin;
            public Vector3 Origin => _origin ??= Transform.localPosition;
            public float speed = 1f;
        }
    }
}
