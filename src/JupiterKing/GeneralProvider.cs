/*
 * Abstract scriptable asset whose subclasses return the boss sheet identifying a general.
 */
using Rentetor.MetalSlug.LevelBuilding;
using Rentetor.Tools.Asset;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public abstract class GeneralProvider : RentetorScriptableObject
    {
        public abstract BossSheet GetGeneral();
    }
}
