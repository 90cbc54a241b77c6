using System;
using System.Collections.Generic;
using Microsoft.Graphics.Canvas;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace Tests
{
    /// <summary>
    /// Does the media pipeline's part for a test: starts an effect and runs 1280x720 frames through it.
    /// </summary>
    internal static class Host
    {
        public static VideoFrame Frame(double seconds)
        {
            VideoFrame frame = VideoFrame.CreateAsDirect3D11SurfaceBacked(DirectXPixelFormat.B8G8R8A8UIntNormalized, 1280, 720);
            frame.RelativeTime = TimeSpan.FromSeconds(seconds);
            return frame;
        }

        public static T Start<T>(T effect, PropertySet properties) where T : IBasicVideoEffect
        {
            effect.SetProperties(properties);
            effect.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
            return effect;
        }

        public static ProcessVideoFrameContext Run(IBasicVideoEffect effect, double seconds)
        {
            ProcessVideoFrameContext context = new ProcessVideoFrameContext(Frame(seconds), Frame(seconds));
            effect.ProcessFrame(context);
            return context;
        }

        public static IList<DrawCall> Draws(this ProcessVideoFrameContext context)
        {
            return context.OutputFrame.Direct3DSurface.DrawCalls;
        }

        /// <summary>
        /// A bitmap made from a surface shares that surface's list of draw calls.
        /// </summary>
        public static bool Wraps(object bitmap, VideoFrame frame)
        {
            return ((IDirect3DSurface)bitmap).DrawCalls == frame.Direct3DSurface.DrawCalls;
        }
    }
}
