/*
 * Specializes the shared boss context for this boss's instance, controller and save data, and
 * exposes its graph under the tacticMap name that the attack code uses.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.MetalSlug.Fx;
using Rentetor.MetalSlug.Missions;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.MetalSlug.Bosses.AeshiNero
{
    public class AnContext : BossContext<AeshiNeroInstance, AeshiNeroController, AeshiNeroData>
    {
        internal TacticMapGraph tacticMap => Graph;
    }
}
