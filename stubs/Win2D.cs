// Stand-in for Win2D (Microsoft.Graphics.Canvas), a renderer over Direct2D that runs only on Windows.
// Nothing is drawn and no pixel is computed: a bitmap or render target wraps a Direct3D surface, and a
// drawing session appends each call, with its arguments, to its target's surface.
using System;
using System.Collections.Generic;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.UI;

namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasResourceCreator
    {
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

    public class CanvasBitmap : IDirect3DSurface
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

        public static new CanvasRenderTarget CreateFromDirect3D11Surface(ICanvasResourceCreator resourceCreator, IDirect3DSurface surface)
        {
            return new CanvasRenderTarget(surface);
        }

        public CanvasDrawingSession CreateDrawingSession()
        {
            return new CanvasDrawingSession(this);
        }
    }

    public sealed class CanvasDrawingSession : IDisposable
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
            Record("Clear", color);
        }

        public void Dispose()
        {
        }
    }
}
