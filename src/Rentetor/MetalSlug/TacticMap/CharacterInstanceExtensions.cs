namespace Rentetor.MetalSlug.TacticMap
{
    public static class CharacterInstanceExtensions
    {
        /// <summary>
        /// Adds one stack of the status with no source, or takes it off when add is false. An
        /// extension, so that AddStatus(null, status) keeps calling the unit's own method: a status
        /// converts to bool.
        /// </summary>
        public static void AddStatus(this CharacterInstance unit, Status status, bool add = true) => unit.AddStatus(null, status, add);
    }
}
