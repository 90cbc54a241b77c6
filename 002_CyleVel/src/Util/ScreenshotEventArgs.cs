/*
 * Event-argument class carrying one ImageStream, which is set by the constructor and exposed
 * through a read-only property.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;
using Windows.Graphics.Imaging;

namespace CyleVel.Util
{
    public sealed class ScreenshotEventArgs
    {
        public ScreenshotEventArgs(ImageStream param) { ImageStream = param; }

        public ImageStream ImageStream { get; }
    }
}
