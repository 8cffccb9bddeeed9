/*
 * Four positions as distinct single-bit flags, so they can be combined bitwise.
 */
namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public enum EJkP3Position
    {
        P1 = 1 << 0,
        P2 = 1 << 1,
        P3 = 1 << 2,
        P4 = 1 << 3
    }
}
