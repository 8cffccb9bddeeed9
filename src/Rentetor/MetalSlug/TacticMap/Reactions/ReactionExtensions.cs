namespace Rentetor.MetalSlug.TacticMap.Reactions
{
    /// <summary>
    /// Helpers for reactions.
    /// </summary>
    public static class ReactionExtensions
    {
    }
}
