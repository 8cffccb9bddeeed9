namespace Rentetor.MetalSlug.TacticMap.Props
{
    /// <summary>
    /// A hole in the floor: nothing stands on it and attacks leave it out.
    /// </summary>
    public class Hole : PropModule
    {
    }
}
