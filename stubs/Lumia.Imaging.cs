// Stand-in for the Lumia Imaging SDK (Lumia.Imaging), an image pipeline that renders only on Windows.
// Nothing is rendered: RenderAsync records its source effect, as it stands at that moment, on the
// target surface.
using System;
using System.Threading.Tasks;
using Lumia.Imaging.Compositing;
using Microsoft.Graphics.Canvas;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.UI;

namespace Lumia.Imaging
{
    public interface IImageProvider
    {
    }

    public sealed class Direct3DSurfaceImageSource : IImageProvider
    {
        public IDirect3DSurface Direct3DSurface { get; set; }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }

    public sealed class Direct3DSurfaceRenderer
    {
        public IDirect3DSurface Direct3DSurface { get; set; }
        public IImageProvider Source { get; set; }

        public IAsyncAction RenderAsync()
        {
            Direct3DSurface.DrawCalls.Add(new DrawCall("Direct3DSurfaceRenderer.RenderAsync", new object[] { Copy(Source) }));
            return Task.CompletedTask.AsAsyncAction();
        }

        /// <summary>
        /// A copy of the effect chain, so the record keeps what was rendered after its sources move
        /// on to other frames.
        /// </summary>
        private static IImageProvider Copy(IImageProvider provider)
        {
            switch (provider)
            {
                case ChromaKeyEffect effect:
                    return new ChromaKeyEffect { Color = effect.Color, ColorDistance = effect.ColorDistance, Source = Copy(effect.Source) };
                case Direct3DSurfaceImageSource source:
                    return new Direct3DSurfaceImageSource { Direct3DSurface = source.Direct3DSurface };
            }
            return provider;
        }
    }
}

namespace Lumia.Imaging.Compositing
{
    public sealed class ChromaKeyEffect : IImageProvider
    {
        public Color Color { get; set; }
        public double ColorDistance { get; set; }
        public IImageProvider Source { get; set; }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }
}
