/*
 * Tests call a Start method once to hand over the PropertySet and encoding properties, then call
 * Run, Composite or Play once per frame. Every call builds fresh frames, so only the PropertySet
 * and the effect's own state carry over between frames. Draw results are read back from the output
 * frame's surface. Wraps identifies which frame a drawn bitmap came from, and Near compares 2D
 * transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Does the media pipeline's part for a test: starts an effect, a compositor or an audio effect
    /// and runs 1280x720 frames, or float samples, through it.
    /// </summary>
    internal static class Host
    {
        public static VideoFrame Frame(double seconds)
        {
            // Every frame is a 1280x720 BGRA Direct3D surface, stamped with the given time as
            // RelativeTime.
            VideoFrame frame = VideoFrame.CreateAsDirect3D11SurfaceBacked(DirectXPixelFormat.B8G8R8A8UIntNormalized, 1280, 720);
            frame.RelativeTime = TimeSpan.FromSeconds(seconds);
            return frame;
        }

        public static T Start<T>(T effect, PropertySet properties) where T : IBasicVideoEffect
        {
            // The caller's own PropertySet is passed, so entries a test changes after Start reach
            // the effect on later frames.
            effect.SetProperties(properties);
            effect.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
            return effect;
        }

        public static ProcessVideoFrameContext Run(IBasicVideoEffect effect, double seconds)
        {
            // Input and output are separate new frames with the same time, so the output starts
            // with no draw calls.
            ProcessVideoFrameContext context = new ProcessVideoFrameContext(Frame(seconds), Frame(seconds));
            effect.ProcessFrame(context);
            return context;
        }

        public static IList<DrawCall> Draws(this ProcessVideoFrameContext context)
        {
            return context.OutputFrame.Direct3DSurface.DrawCalls;
        }

        public static T StartCompositor<T>(T compositor, PropertySet properties) where T : IVideoCompositor
        {
            compositor.SetProperties(properties);
            compositor.SetEncodingProperties(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720), new CanvasDevice());
            return compositor;
        }

        /// <summary>
        /// A 1280x720 clip placed at the given position, with its settings as user data.
        /// </summary>
        public static MediaOverlay Overlay(Rect position, double delaySeconds, params string[] userData)
        {
            MediaClip clip = MediaClip.CreateFromColor(Colors.White, TimeSpan.FromSeconds(3));
            clip.UserData["ClipRect"] = "0,0,1280,720";
            // Each setting is split on '=', and a later "ClipRect=..." setting replaces the
            // full-frame default. A setting without '=' makes pair[1] throw, and any text after a
            // second '=' is dropped.
            foreach (string[] pair in userData.Select(setting => setting.Split('=')))
            {
                clip.UserData[pair[0]] = pair[1];
            }
            // The overlay has opacity 1 and starts delaySeconds into the composition.
            return new MediaOverlay(clip, position, 1) { Delay = TimeSpan.FromSeconds(delaySeconds) };
        }

        /// <summary>
        /// Composites one frame; each overlay gets a 1280x720 surface of its own.
        /// </summary>
        public static CompositeVideoFrameContext Composite(IVideoCompositor compositor, double seconds, params MediaOverlay[] overlays)
        {
            // ToArray creates one surface per overlay, in overlay order, before the compositor
            // runs.
            CompositeVideoFrameContext context = new CompositeVideoFrameContext(overlays.Select(overlay => Frame(seconds).Direct3DSurface).ToArray(), Frame(seconds), Frame(seconds), overlays);
            compositor.CompositeFrame(context);
            return context;
        }

        public static IList<DrawCall> Draws(this CompositeVideoFrameContext context)
        {
            return context.OutputFrame.Direct3DSurface.DrawCalls;
        }

        public static T StartAudio<T>(T effect, PropertySet properties) where T : IBasicAudioEffect
        {
            // This is 48 kHz mono 32-bit PCM, relabelled as Float so the effect is told the
            // samples are 32-bit floats.
            AudioEncodingProperties encodingProperties = AudioEncodingProperties.CreatePcm(48000, 1, 32);
            encodingProperties.Subtype = MediaEncodingSubtypes.Float;
            effect.SetProperties(properties);
            effect.SetEncodingProperties(encodingProperties);
            return effect;
        }

        /// <summary>
        /// Runs one audio frame of the given samples and returns the output samples.
        /// </summary>
        public static float[] Play(IBasicAudioEffect effect, TimeSpan? time, params float[] samples)
        {
            // The output has the input's length and starts as zeros. A null time leaves the input
            // frame without a RelativeTime.
            AudioFrame output = new AudioFrame(new float[samples.Length]);
            effect.ProcessFrame(new ProcessAudioFrameContext(new AudioFrame(samples) { RelativeTime = time }, output));
            return output.Samples;
        }

        public static void Near(Matrix3x2 expected, object actual)
        {
            Matrix3x2 difference = expected - (Matrix3x2)actual;
            // All six entries are summed, with a looser bound of 1e-2 than the 4x4 check.
            Assert.True(Math.Abs(difference.M11) + Math.Abs(difference.M12) + Math.Abs(difference.M21) + Math.Abs(difference.M22) + Math.Abs(difference.M31) + Math.Abs(difference.M32) < 1e-2, "expected " + expected + ", was " + actual);
        }

        /// <summary>
        /// A bitmap made from a surface shares that surface's list of draw calls.
        /// </summary>
        public static bool Wraps(object bitmap, VideoFrame frame)
        {
            // This compares list references, not contents, so two frames holding equal calls still
            // differ.
            return ((IDirect3DSurface)bitmap).DrawCalls == frame.Direct3DSurface.DrawCalls;
        }
    }
}
