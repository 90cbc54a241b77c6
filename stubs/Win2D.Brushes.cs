// Stand-in for Win2D's brushes (Microsoft.Graphics.Canvas.Brushes): a brush holds the image and the
// settings it is given; nothing is sampled.
using System;
using System.Numerics;

namespace Microsoft.Graphics.Canvas.Brushes
{
    public interface ICanvasBrush : IDisposable
    {
    }

    public sealed class CanvasImageBrush : ICanvasBrush
    {
        public CanvasImageBrush(ICanvasResourceCreator resourceCreator, ICanvasImage image)
        {
            Image = image;
        }

        public ICanvasImage Image { get; }
        public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;
        public CanvasImageInterpolation Interpolation { get; set; } = CanvasImageInterpolation.Linear;

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }
}
