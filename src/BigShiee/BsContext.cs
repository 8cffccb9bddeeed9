/*
 * Adds the room spawner and attack handler to Big Shiee's shared boss context.
 */
using Rentetor.MetalSlug.TacticMap;

namespace Rentetor.MetalSlug.Bosses.BigShiee
{
    internal class BsContext : BossContext<BigShieeInstance, BigShieeController, BigShieeData>
    {
        internal BsRoomSpawner roomSpawner;
        internal BsAttack attack;
    }
}
