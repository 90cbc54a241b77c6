// Namespaces that the project's files name in a using and take nothing from. A namespace reaches
// another assembly only through a type in it, so each holds one internal marker.
namespace System.Runtime.InteropServices.WindowsRuntime
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.ApplicationModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.System
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Storage
{
    internal static class NamespaceMarker
    {
    }
}
