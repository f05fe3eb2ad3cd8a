// Stand-in for Akavache's IObjectWrapper (the library is not served by the package registry).
// Marker interface for the app's own Akavache/ObjectWrapper.cs.
namespace Akavache
{
    public interface IObjectWrapper
    {
    }
}
