namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Open while the AI acts with one unit. It holds nothing: disposing it does nothing, and the
    /// unit's action ends with the routine the boss runs in it.
    /// </summary>
    public class AiExecutionContext : System.IDisposable
    {
        public AiExecutionContext(CharacterInstance unit)
        {
        }

        public void Dispose()
        {
        }
    }
}
