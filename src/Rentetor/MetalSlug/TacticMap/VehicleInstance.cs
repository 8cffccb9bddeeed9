namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// A vehicle on the map, a unit of its own (the one a unit's Vehicle gives); none takes part
    /// in the boss fights of this module.
    /// </summary>
    public class VehicleInstance : CharacterInstance
    {
    }
}
