// The game's scriptable object helpers (Rentetor.Helpers.ScriptableObjects); the AeshiNero files
// import the namespace and call nothing from it.
namespace Rentetor.Helpers.ScriptableObjects
{
}
