// The level building's boss namespace: boss files import it, and nothing of it is used in this module.
namespace Rentetor.MetalSlug.LevelBuilding.Bosses
{
}
