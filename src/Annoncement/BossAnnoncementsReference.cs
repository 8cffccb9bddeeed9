/*
 * Asset type that holds a reference to the active BossAnnoncements component.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.Annoncement
{
    [CreateAssetMenu(menuName = "MetalSlug/Bosses/BossAnnoncements")]
    public class BossAnnoncementsReference : Reference<BossAnnoncements> { }
}
