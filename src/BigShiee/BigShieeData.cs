using System;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    /// <summary>
    /// What a save keeps of the BigShiee fight.
    /// </summary>
    [Serializable]
    public struct BigShieeData
    {
        public string latestWeaponPick;
        public string roomToDropId;
        public string uberCannonTargetRoomToDropId;
        public int hpBeforeMortar;
        public int mortarDamageReductionStepsApplied;
    }
}
