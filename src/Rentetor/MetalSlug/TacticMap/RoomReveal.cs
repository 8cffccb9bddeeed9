namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// How the next room reveals show: with the water effect or the plain one.
    /// </summary>
    public static class RoomReveal
    {
        public static bool UseWaterFx { get; set; }
    }
}
