// The boss files import this namespace; nothing of it is called in this module.
namespace Rentetor.Tools.Ds
{
}
