/*
 * Declares an empty scriptable-object type with no members.
 */
namespace Rentetor.MetalSlug.Bosses.DragonNosuke
{
    internal class DnMovement : RentetorScriptableObject
    {
    }
}
