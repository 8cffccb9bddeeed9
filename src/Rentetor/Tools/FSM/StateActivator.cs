using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// Asks the flow's state machine to go on to its next state.
    /// </summary>
    public class StateActivator : MonoBehaviour
    {
        [SerializeField] private FlowPostProcess _nextState;

        public void RequestNextState()
        {
            if (_nextState != null)
            {
                _nextState.PostProcess();
            }
        }
    }
}
