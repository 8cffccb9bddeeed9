/*
 * FSM transition whose run coroutine is the Jupiter King controller's attempt to play the death
 * cinematics.
 */
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public class MordenDeathTransition : TransitionView
    {
        [SerializeField] JupiterKingController _controller;

        protected override IEnumerator GetRun() => _controller.TryPlayDeathCinematics();
    }
}
