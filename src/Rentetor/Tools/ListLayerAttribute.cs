using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Shows a string field as a choice among the names the given method lists (an editor aid).
    /// </summary>
    public class ListLayerAttribute : PropertyAttribute
    {
        public ListLayerAttribute(string method)
        {
        }
    }
}
