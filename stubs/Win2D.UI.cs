// Stand-in for Win2D's XAML controls (Microsoft.Graphics.Canvas.UI and .UI.Xaml). Nothing is drawn and no
// timer runs: a CanvasAnimatedControl keeps its paused flag and never raises its events by itself.
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI
{
    public sealed class CanvasCreateResourcesEventArgs
    {
    }
}

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public interface ICanvasAnimatedControl : ICanvasResourceCreator
    {
    }

    public sealed class CanvasAnimatedControl : ICanvasAnimatedControl
    {
        public bool Paused { get; set; }

        public event TypedEventHandler<CanvasAnimatedControl, CanvasCreateResourcesEventArgs> CreateResources;
        public event TypedEventHandler<ICanvasAnimatedControl, CanvasAnimatedDrawEventArgs> Draw;
        public event TypedEventHandler<ICanvasAnimatedControl, CanvasAnimatedUpdateEventArgs> Update;
    }

    public sealed class CanvasAnimatedDrawEventArgs
    {
        public CanvasAnimatedDrawEventArgs(CanvasDrawingSession drawingSession)
        {
            DrawingSession = drawingSession;
        }

        public CanvasDrawingSession DrawingSession { get; }
    }

    public sealed class CanvasAnimatedUpdateEventArgs
    {
    }
}
