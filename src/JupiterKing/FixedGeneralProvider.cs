/*
 * Gives the general as one fixed boss sheet set in the inspector, the same sheet on every call.
 */
using Rentetor.MetalSlug.LevelBuilding;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    /// <summary>
    /// Always gives the general its data names.
    /// </summary>
    [CreateAssetMenu(fileName = "FixedGeneralProvider", menuName = "MetalSlug/Bosses/Jupiter King/FixedGeneralProvider")]
    public class FixedGeneralProvider : GeneralProvider
    {
        /// <summary>
        /// If left unassigned, GetGeneral returns null.
        /// </summary>
        [SerializeField] private BossSheet _general;

        public override BossSheet GetGeneral() => _general;
    }
}
