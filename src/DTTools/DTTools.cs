// The studio's tools: the boss views import these namespaces; nothing of them is called in this module.
namespace DTTools
{
}

namespace DTTools.Extensions
{
}
