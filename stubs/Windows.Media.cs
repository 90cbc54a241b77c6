// Stand-in for the Windows Runtime's media pipeline types (Windows.Media and below). The host, the
// example or a test, makes the frames and contexts that the pipeline would hand to an effect.
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.MediaProperties;

namespace Windows.Media
{
    public interface IMediaExtension
    {
        void SetProperties(IPropertySet configuration);
    }

    public sealed class VideoFrame
    {
        private VideoFrame(IDirect3DSurface surface)
        {
            Direct3DSurface = surface;
        }

        public IDirect3DSurface Direct3DSurface { get; }
        public TimeSpan? RelativeTime { get; set; }

        public static VideoFrame CreateAsDirect3D11SurfaceBacked(DirectXPixelFormat format, int width, int height)
        {
            return new VideoFrame(new Direct3DSurface(width, height));
        }
    }
}

namespace Windows.Media.Effects
{
    public enum MediaMemoryTypes
    {
        Gpu,
        Cpu,
        GpuAndCpu,
    }

    public enum MediaEffectClosedReason
    {
        Done,
        UnknownError,
        UnsupportedEncodingFormat,
        EffectCurrentlyUnloaded,
    }

    public interface IBasicVideoEffect : IMediaExtension
    {
        bool IsReadOnly { get; }
        IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get; }
        MediaMemoryTypes SupportedMemoryTypes { get; }
        bool TimeIndependent { get; }
        void Close(MediaEffectClosedReason reason);
        void DiscardQueuedFrames();
        void ProcessFrame(ProcessVideoFrameContext context);
        void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device);
    }

    public sealed class ProcessVideoFrameContext
    {
        // Made by the pipeline on Windows; here the host makes it.
        public ProcessVideoFrameContext(VideoFrame inputFrame, VideoFrame outputFrame)
        {
            InputFrame = inputFrame;
            OutputFrame = outputFrame;
        }

        public VideoFrame InputFrame { get; }
        public VideoFrame OutputFrame { get; }
    }
}

namespace Windows.Media.MediaProperties
{
    public static class MediaEncodingSubtypes
    {
        public static string Argb32 => "ARGB32";
    }

    public sealed class VideoEncodingProperties
    {
        public string Subtype { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }

        public static VideoEncodingProperties CreateUncompressed(string subtype, uint width, uint height)
        {
            return new VideoEncodingProperties { Subtype = subtype, Width = width, Height = height };
        }
    }
}
