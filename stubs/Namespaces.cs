// Namespaces that the project's files name in a using and take nothing from. A namespace reaches
// another assembly only through a type in it, so each holds one internal marker.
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

namespace Windows.Media.Capture
{
    internal static class NamespaceMarker
    {
    }
}

namespace Lumia.Imaging.Adjustments
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Media.Playback
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Media.SpeechSynthesis
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Media.Transcoding
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.Storage.Pickers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.UI.Popups
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.UI.Xaml.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    internal static class NamespaceMarker
    {
    }
}

namespace Windows.UI.Xaml.Navigation
{
    internal static class NamespaceMarker
    {
    }
}
