namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Open while the AI acts with one unit; disposing it ends that unit's action.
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
