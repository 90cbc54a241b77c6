// Stand-in for the Windows Runtime's media pipeline types (Windows.Media and below). The host, the
// example or a test, makes the frames and contexts that the pipeline would hand to an effect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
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
            // The pixel format is ignored in this stub, and the surface holds no pixels; on
            // Windows the frame's surface is made in the given format.
            return new VideoFrame(new Direct3DSurface(width, height));
        }
    }

    public enum AudioBufferAccessMode
    {
        Read,
        Write,
    }

    public sealed class AudioFrame
    {
        // Made by the pipeline on Windows; here the host makes it from its samples, which are copied
        // into pinned memory so that a pointer handed out to them stays valid.
        public AudioFrame(float[] samples)
        {
            Samples = GC.AllocateArray<float>(samples.Length, pinned: true);
            samples.CopyTo(Samples, 0);
        }

        // Stand-in member: the frame's samples, as the host reads them back.
        public float[] Samples { get; }
        public TimeSpan? RelativeTime { get; set; }

        public AudioBuffer LockBuffer(AudioBufferAccessMode mode)
        {
            return new AudioBuffer(Samples);
        }
    }

    public sealed class AudioBuffer : IDisposable
    {
        private readonly float[] samples;

        internal AudioBuffer(float[] samples)
        {
            this.samples = samples;
        }

        public uint Length => (uint)(samples.Length * sizeof(float));

        public IMemoryBufferReference CreateReference()
        {
            return new MemoryBufferReference(Marshal.UnsafeAddrOfPinnedArrayElement(samples, 0), Length);
        }

        /// <summary>
        /// Disposing does nothing in this stub; on Windows, disposing the buffer releases the lock
        /// that LockBuffer took on the frame.
        /// </summary>
        public void Dispose()
        {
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

    public interface IBasicAudioEffect : IMediaExtension
    {
        IReadOnlyList<AudioEncodingProperties> SupportedEncodingProperties { get; }
        bool UseInputFrameForOutput { get; }
        void Close(MediaEffectClosedReason reason);
        void DiscardQueuedFrames();
        void ProcessFrame(ProcessAudioFrameContext context);
        void SetEncodingProperties(AudioEncodingProperties encodingProperties);
    }

    public sealed class ProcessAudioFrameContext
    {
        // Made by the pipeline on Windows; here the host makes it.
        public ProcessAudioFrameContext(AudioFrame inputFrame, AudioFrame outputFrame)
        {
            InputFrame = inputFrame;
            OutputFrame = outputFrame;
        }

        public AudioFrame InputFrame { get; }
        public AudioFrame OutputFrame { get; }
    }

    public interface IVideoCompositor : IMediaExtension
    {
        bool TimeIndependent { get; }
        void Close(MediaEffectClosedReason reason);
        void CompositeFrame(CompositeVideoFrameContext context);
        void DiscardQueuedFrames();
        void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device);
    }

    public sealed class CompositeVideoFrameContext
    {
        private readonly IReadOnlyList<MediaOverlay> overlays;

        // Made by the pipeline on Windows; here the host makes it, with the overlay of each surface
        // at the same index.
        public CompositeVideoFrameContext(IReadOnlyList<IDirect3DSurface> surfacesToOverlay, VideoFrame backgroundFrame, VideoFrame outputFrame, IReadOnlyList<MediaOverlay> overlays)
        {
            SurfacesToOverlay = surfacesToOverlay;
            BackgroundFrame = backgroundFrame;
            OutputFrame = outputFrame;
            this.overlays = overlays;
        }

        public IReadOnlyList<IDirect3DSurface> SurfacesToOverlay { get; }
        public VideoFrame BackgroundFrame { get; }
        public VideoFrame OutputFrame { get; }

        public MediaOverlay GetOverlayForSurface(IDirect3DSurface surfaceToOverlay)
        {
            return overlays[SurfacesToOverlay.ToList().IndexOf(surfaceToOverlay)];
        }
    }
}

namespace Windows.Media.MediaProperties
{
    public static class MediaEncodingSubtypes
    {
        public static string Argb32 => "ARGB32";
        public static string Float => "Float";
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

    public sealed class AudioEncodingProperties
    {
        public string Subtype { get; set; }
        public uint SampleRate { get; set; }
        public uint ChannelCount { get; set; }
        public uint BitsPerSample { get; set; }

        public static AudioEncodingProperties CreatePcm(uint sampleRate, uint channelCount, uint bitsPerSample)
        {
            return new AudioEncodingProperties { Subtype = "PCM", SampleRate = sampleRate, ChannelCount = channelCount, BitsPerSample = bitsPerSample };
        }
    }
}
