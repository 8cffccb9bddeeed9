namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A prop that blocks the way.
    /// </summary>
    public class Obstacle : PropModule
    {
    }
}
