using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Shows a picture.
    /// </summary>
    public class SpriteTarget : BaseValueTarget<Sprite>
    {
    }
}
