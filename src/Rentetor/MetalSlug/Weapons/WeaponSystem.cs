namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>
    /// The kind of a weapon, which decides how it is refilled.
    /// </summary>
    public enum WeaponSystem
    {
        None,
        Gun,
        Heavy,
        Grenade,
        Special,
    }
}
