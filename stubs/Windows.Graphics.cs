// Stand-in for the Windows Runtime's Windows.Graphics namespaces. A Direct3D surface here has a size
// and keeps the list of draw calls made on it, which is how a host reads what a frame received.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Media.Effects;

namespace Windows.Graphics.DirectX
{
    public enum DirectXPixelFormat
    {
        B8G8R8A8UIntNormalized = 87,
    }
}

namespace Windows.Graphics.DirectX.Direct3D11
{
    public interface IDirect3DDevice : IDisposable
    {
    }

    public interface IDirect3DSurface : IDisposable
    {
        // Stand-in members: the surface's size and the draw calls made on it, in order.
        int Width { get; }
        int Height { get; }
        IList<DrawCall> DrawCalls { get; }
    }

    /// <summary>
    /// One call made on a surface: its name and its arguments, and its text as it was made.
    /// </summary>
    public sealed class DrawCall
    {
        private readonly string text;

        public DrawCall(string name, object[] args)
        {
            Name = name;
            Args = args;
            text = Name + "(" + string.Join(", ", Args.Select(arg => arg == null ? "null" : arg is string ? "\"" + arg + "\"" : arg.ToString())) + ")";
        }

        public string Name { get; }
        public object[] Args { get; }

        public override string ToString()
        {
            return text;
        }
    }

    internal sealed class Direct3DSurface : IDirect3DSurface
    {
        internal Direct3DSurface(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public IList<DrawCall> DrawCalls { get; } = new List<DrawCall>();

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return "Direct3DSurface(" + Width + "x" + Height + ")";
        }
    }
}

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat
    {
        Bgra8 = 87,
    }

    public sealed class SoftwareBitmap
    {
        public SoftwareBitmap(BitmapPixelFormat format, int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    public struct BitmapSize
    {
        public uint Width;
        public uint Height;
    }

    /// <summary>
    /// An encoded image; nothing is encoded here, so it holds no bytes, only what it was taken from.
    /// </summary>
    public sealed class ImageStream
    {
        internal ImageStream(TimeSpan timeFromStart, int width, int height, IList<VideoEffectDefinition> videoEffectDefinitions)
        {
            TimeFromStart = timeFromStart;
            Width = width;
            Height = height;
            VideoEffectDefinitions = videoEffectDefinitions;
        }

        // Stand-in members: the time, the size and the effects on the first clip it was taken with.
        public TimeSpan TimeFromStart { get; }
        public int Width { get; }
        public int Height { get; }
        public IList<VideoEffectDefinition> VideoEffectDefinitions { get; }
    }
}
