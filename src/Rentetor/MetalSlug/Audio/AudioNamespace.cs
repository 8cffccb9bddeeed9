// The game's audio namespace: boss files import it, and nothing of it is used in this module.
namespace Rentetor.MetalSlug.Audio
{
}
