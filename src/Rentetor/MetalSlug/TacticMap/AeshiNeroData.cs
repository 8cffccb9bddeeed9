using System;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// What a save keeps of the AeshiNero boss: the weapon chosen for the next attack, the weights
    /// of the bite and missiles choice, and whether the laser is charging.
    /// </summary>
    [Serializable]
    public struct AeshiNeroData
    {
        public int chosenWeapon;
        public float biteWeight;
        public float missilesWeight;
        public bool chargingLaser;
    }
}
