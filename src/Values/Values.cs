// The studio's value assets (Values) live here; the AeshiNero files import the namespace and call
// nothing from it yet.
namespace Values
{
}
