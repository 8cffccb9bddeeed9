// The tactic map's effects namespace: boss files import it, and nothing of it is used in this module.
namespace Rentetor.MetalSlug.TacticMap.FX
{
}
