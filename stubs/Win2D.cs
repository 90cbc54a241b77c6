// Stand-in for Win2D (Microsoft.Graphics.Canvas), a renderer over Direct2D that runs only on Windows.
// Nothing is drawn and no pixel is computed: a bitmap or render target wraps a Direct3D surface, and a
// drawing session appends each call, with its arguments, to its target's surface.
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Effects;
using Windows.Graphics.Imaging;
using Windows.UI;

namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasResourceCreator
    {
    }

    /// <summary>
    /// What a drawing session draws and an effect reads: a bitmap or an effect.
    /// </summary>
    public interface ICanvasImage : IGraphicsEffectSource
    {
    }

    public enum CanvasImageInterpolation
    {
        NearestNeighbor,
        Linear,
    }

    public sealed class CanvasDevice : ICanvasResourceCreator, IDirect3DDevice
    {
        private static readonly CanvasDevice sharedDevice = new CanvasDevice();

        public static CanvasDevice CreateFromDirect3D11Device(IDirect3DDevice direct3DDevice)
        {
            return new CanvasDevice();
        }

        public static CanvasDevice GetSharedDevice()
        {
            return sharedDevice;
        }

        public void Dispose()
        {
        }
    }

    public class CanvasBitmap : IDirect3DSurface, ICanvasImage
    {
        private readonly IDirect3DSurface surface;
        private readonly Color[] colors;

        internal CanvasBitmap(IDirect3DSurface surface)
        {
            this.surface = surface;
        }

        private CanvasBitmap(IDirect3DSurface surface, Color[] colors) : this(surface)
        {
            this.colors = colors;
        }

        public BitmapSize SizeInPixels => new BitmapSize { Width = (uint)surface.Width, Height = (uint)surface.Height };

        int IDirect3DSurface.Width => surface.Width;
        int IDirect3DSurface.Height => surface.Height;
        IList<DrawCall> IDirect3DSurface.DrawCalls => surface.DrawCalls;

        public Rect Bounds => new Rect(0, 0, surface.Width, surface.Height);

        public static CanvasBitmap CreateFromDirect3D11Surface(ICanvasResourceCreator resourceCreator, IDirect3DSurface surface)
        {
            return new CanvasBitmap(surface);
        }

        public static CanvasBitmap CreateFromColors(ICanvasResourceCreator resourceCreator, Color[] colors, int widthInPixels, int heightInPixels)
        {
            return new CanvasBitmap(new Direct3DSurface(widthInPixels, heightInPixels), colors);
        }

        public static CanvasBitmap CreateFromSoftwareBitmap(ICanvasResourceCreator resourceCreator, SoftwareBitmap sourceBitmap)
        {
            // Only the size is kept and no pixel of the source bitmap is copied, where Win2D
            // copies the pixels into the new bitmap.
            return new CanvasBitmap(new Direct3DSurface(sourceBitmap.PixelWidth, sourceBitmap.PixelHeight));
        }

        /// <summary>
        /// The colours it was made from; no pixel is computed, so a bitmap over a frame gives default colours.
        /// </summary>
        public Color[] GetPixelColors()
        {
            return colors ?? new Color[surface.Width * surface.Height];
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return GetType().Name + "(" + surface.Width + "x" + surface.Height + ")";
        }
    }

    public sealed class CanvasRenderTarget : CanvasBitmap
    {
        private CanvasRenderTarget(IDirect3DSurface surface) : base(surface)
        {
        }

        /// <summary>
        /// A new surface of the given size, in pixels at 96 DPI.
        /// </summary>
        public CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height) : this(new Direct3DSurface((int)Math.Round(width), (int)Math.Round(height)))
        {
        }

        /// <summary>
        /// The dpi argument is ignored, so the surface is width by height pixels at any DPI, where
        /// Win2D scales the pixel size by dpi / 96; for example, a width of 50 at 192 DPI gives 100
        /// pixels in Win2D but 50 here.
        /// </summary>
        public CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height, float dpi) : this(resourceCreator, width, height)
        {
        }

        public static new CanvasRenderTarget CreateFromDirect3D11Surface(ICanvasResourceCreator resourceCreator, IDirect3DSurface surface)
        {
            return new CanvasRenderTarget(surface);
        }

        public CanvasDrawingSession CreateDrawingSession()
        {
            return new CanvasDrawingSession(this);
        }
    }

    public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable
    {
        private readonly IDirect3DSurface target;

        internal CanvasDrawingSession(IDirect3DSurface target)
        {
            this.target = target;
        }

        internal void Record(string name, params object[] args)
        {
            target.DrawCalls.Add(new DrawCall(name, args));
        }

        public void Clear(Color color)
        {
            Record(nameof(Clear), color);
        }

        public void DrawImage(ICanvasImage image)
        {
            Record(nameof(DrawImage), image);
        }

        public void DrawImage(ICanvasImage image, Vector2 offset)
        {
            Record(nameof(DrawImage), image, offset);
        }

        public void DrawImage(ICanvasImage image, float x, float y)
        {
            Record(nameof(DrawImage), image, x, y);
        }

        public void DrawImage(ICanvasImage image, float x, float y, Rect sourceRectangle)
        {
            Record(nameof(DrawImage), image, x, y, sourceRectangle);
        }

        public void DrawImage(ICanvasImage image, float x, float y, Rect sourceRectangle, float opacity)
        {
            Record(nameof(DrawImage), image, x, y, sourceRectangle, opacity);
        }

        public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle, float opacity)
        {
            Record(nameof(DrawImage), image, destinationRectangle, sourceRectangle, opacity);
        }

        public void FillRectangle(Rect rect, ICanvasBrush brush)
        {
            Record(nameof(FillRectangle), rect, brush);
        }

        public void FillRectangle(Rect rect, Color color)
        {
            Record(nameof(FillRectangle), rect, color);
        }

        public void FillCircle(Vector2 centerPoint, float radius, ICanvasBrush brush)
        {
            Record(nameof(FillCircle), centerPoint, radius, brush);
        }

        public void FillGeometry(CanvasGeometry geometry, Color color)
        {
            Record(nameof(FillGeometry), geometry, color);
        }

        public void DrawGeometry(CanvasGeometry geometry, Color color)
        {
            Record(nameof(DrawGeometry), geometry, color);
        }

        public void DrawGeometry(CanvasGeometry geometry, float x, float y, Color color, float strokeWidth, CanvasStrokeStyle strokeStyle)
        {
            Record(nameof(DrawGeometry), geometry, x, y, color, strokeWidth, strokeStyle);
        }

        public void DrawTextLayout(CanvasTextLayout textLayout, Vector2 point, Color color)
        {
            Record(nameof(DrawTextLayout), textLayout, point, color);
        }

        public void DrawTextLayout(CanvasTextLayout textLayout, float x, float y, Color color)
        {
            Record(nameof(DrawTextLayout), textLayout, x, y, color);
        }

        public CanvasSpriteBatch CreateSpriteBatch()
        {
            return new CanvasSpriteBatch(this);
        }

        /// <summary>
        /// Nothing is ended or flushed here, and a disposed session still records its calls, where
        /// a disposed Win2D session throws ObjectDisposedException when used.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Sprites drawn through the batch are recorded on its drawing session's target.
    /// </summary>
    public sealed class CanvasSpriteBatch : IDisposable
    {
        private readonly CanvasDrawingSession drawingSession;

        internal CanvasSpriteBatch(CanvasDrawingSession drawingSession)
        {
            this.drawingSession = drawingSession;
        }

        public void Draw(CanvasBitmap bitmap, Vector2 offset, Vector4 tint)
        {
            // The sprite is recorded at once, in order with the session's other calls, where Win2D
            // draws a batch's sprites only when the batch is disposed.
            drawingSession.Record("CanvasSpriteBatch.Draw", bitmap, offset, tint);
        }

        public void Dispose()
        {
        }
    }
}
