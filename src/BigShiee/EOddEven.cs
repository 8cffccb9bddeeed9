/*
 * A two-value choice between odd and even.
 */
namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    public enum EOddEven
    {
        Odd,
        Even
    }
}
