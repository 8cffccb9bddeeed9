using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.IMGUI
{
    /// <summary>
    /// A debug panel drawn as a window while its behaviour is enabled; the admin menu opens the
    /// panels that can be activated in the current scene.
    /// </summary>
    public abstract class BaseAdminInterface : MonoBehaviour
    {
        [SerializeField] private string _title;
        [SerializeField] private Rect _windowRect = new(10, 10, 320, 480);

        protected Rect WindowRect => _windowRect;

        public virtual bool CanBeActivated => true;

        private void OnGUI()
        {
            _windowRect = UnityEngine.GUI.Window(GetInstanceID(), _windowRect, DrawTool, string.IsNullOrEmpty(_title) ? name : _title);
        }

        protected abstract void DrawTool(int windowID);

        /// <summary>
        /// Runs what a button started, on this panel; a button that did its work at once gives
        /// nothing to run.
        /// </summary>
        protected virtual void Run(IEnumerator routine)
        {
            if (routine != null)
            {
                StartCoroutine(routine);
            }
        }
    }

    public static class RentetorGUIStyles
    {
        public static GUIStyle BoldTitle { get; } = new();
        public static GUIStyle BoldTitleCentered { get; } = new();
    }
}
