/*
 * Xunit tests for the video compositors. Each test starts a compositor with a PropertySet,
 * composites one frame at a given time over zero or more overlays made by Host.Overlay, and
 * inspects the recorded draw calls. Draws() returns those calls in order; each has a name and an
 * argument list, and the first argument is the image drawn: the background, an effect graph built
 * around the overlay surface, or a clear colour. Host.Wraps and IsOverlay identify which surface
 * an argument holds, so the tests can check draw order and layering without pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.VideoEditor.VideoEffects.Compositor;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.UI;
using Xunit;

namespace Tests
{
    public class CompositorTests
    {
        /// <summary>
        /// Middle is 640×360 and centred in the 1280×720 Canvas, so an overlay placed there scales
        /// by 0.5 on each axis.
        /// </summary>
        private static readonly Rect Middle = new Rect(320, 180, 640, 360);
        private static readonly Rect Canvas = new Rect(0, 0, 1280, 720);

        /// <summary>
        /// Only the first overlay's surface is identified this way; tests with two overlays tell
        /// the second one apart by its scale or rectangle.
        /// </summary>
        private static bool IsOverlay(object bitmap, CompositeVideoFrameContext context)
        {
            return ((IDirect3DSurface)bitmap).DrawCalls == context.SurfacesToOverlay[0].DrawCalls;
        }

        [Fact]
        public void ChromaKeyCompositorDrawsTheBackgroundThenTheKeyedOverlayScaledToItsPlace()
        {
            // The Tolerance set here must come back unchanged on the ChromaKeyEffect below.
            ChromaKeyCompositor compositor = Host.StartCompositor(new ChromaKeyCompositor(), new PropertySet { ["Tolerance"] = 0.3f });

            // The effect graph is checked layer by layer: a chroma key with feathering around a
            // ScaleEffect around the overlay surface.
            CompositeVideoFrameContext context = Host.Composite(compositor, 0, Host.Overlay(Middle, 0));
            Assert.Equal(2, context.Draws().Count);
            Assert.True(Host.Wraps(context.Draws()[0].Args[0], context.BackgroundFrame));
            ChromaKeyEffect key = (ChromaKeyEffect)context.Draws()[1].Args[0];
            Assert.Equal(0.3f, key.Tolerance);
            Assert.True(key.Feather);
            // The scale 0.5 comes from Middle against Canvas, as in Commons.GetOverlayScale.
            ScaleEffect scale = (ScaleEffect)key.Source;
            Assert.Equal(new Vector2(0.5f, 0.5f), scale.Scale);
            Assert.True(IsOverlay(scale.Source, context));

            // The background is drawn once, under every overlay, and also with no overlay.
            IList<DrawCall> two = Host.Composite(compositor, 0, Host.Overlay(Middle, 0), Host.Overlay(Canvas, 0)).Draws();
            // Three draws mean the background once, then one keyed overlay each; their scales are
            // 0.5 for Middle and 1 for Canvas.
            Assert.Equal(3, two.Count);
            Assert.Contains("Scale=<0.5, 0.5>", two[1].ToString());
            Assert.Contains("Scale=<1, 1>", two[2].ToString());
            // With no overlays the background is still drawn, as the only draw.
            CompositeVideoFrameContext none = Host.Composite(compositor, 0);
            Assert.True(Host.Wraps(Assert.Single(none.Draws()).Args[0], none.BackgroundFrame));
        }

        [Theory]
        [InlineData(typeof(FadeOutCompositor), 0, 0.5f, 1)]
        [InlineData(typeof(TransitionFadeCompositor), 1, 0.5f, 0)]
        public void FadeCompositorsFadeTheOverlayInOrOutOverHalfASecondAfterItsDelay(Type compositorClass, float atDelay, float aQuarterSecondOn, float halfASecondOn)
        {
            IVideoCompositor compositor = Host.StartCompositor((IVideoCompositor)Activator.CreateInstance(compositorClass), new PropertySet());
            MediaOverlay overlay = Host.Overlay(Middle, 1);

            // Args[3] of the overlay draw is its opacity. The overlay starts 1 s in, so at 1, 1.25
            // and 1.5 s the fade is 0, halfway and complete. FadeOutCompositor goes 0, 0.5, 1 and
            // TransitionFadeCompositor goes 1, 0.5, 0.
            Assert.Equal(new[] { atDelay, aQuarterSecondOn, halfASecondOn }, new[] { 1, 1.25, 1.5 }.Select(seconds => (float)Host.Composite(compositor, seconds, overlay).Draws()[1].Args[3]));
            CompositeVideoFrameContext context = Host.Composite(compositor, 1.25, overlay);
            Assert.Equal(2, context.Draws().Count);
            Assert.True(Host.Wraps(context.Draws()[0].Args[0], context.BackgroundFrame));
            Assert.True(IsOverlay(context.Draws()[1].Args[0], context));
            // The overlay draw carries Middle and then Canvas as its two rectangles, ahead of the
            // opacity.
            Assert.Equal(new object[] { Middle, Canvas }, context.Draws()[1].Args.Skip(1).Take(2));
        }

        [Fact]
        public void FadeCompositorsDrawOnlyTheBackgroundWhenFadingIsOffOrThereIsNothingToFade()
        {
            // With EnableFadeOut false the overlay is not drawn at all, only the background.
            FadeOutCompositor compositor = Host.StartCompositor(new FadeOutCompositor(), new PropertySet { ["EnableFadeOut"] = false });
            CompositeVideoFrameContext off = Host.Composite(compositor, 1, Host.Overlay(Middle, 0));
            Assert.True(Host.Wraps(Assert.Single(off.Draws()).Args[0], off.BackgroundFrame));

            // An empty set clears the false flag, so the single draws below come from the missing
            // overlays and the missing time, not from fading being off.
            compositor.SetProperties(new PropertySet());
            Assert.Single(Host.Composite(compositor, 1).Draws());
            // The context is built by hand so that OutputFrame.RelativeTime can be cleared before
            // compositing; without a time the overlay is skipped.
            CompositeVideoFrameContext untimed = new CompositeVideoFrameContext(new[] { Host.Frame(0).Direct3DSurface }, Host.Frame(0), Host.Frame(0), new[] { Host.Overlay(Middle, 0) });
            untimed.OutputFrame.RelativeTime = null;
            compositor.CompositeFrame(untimed);
            Assert.Single(untimed.Draws());
            CompositeVideoFrameContext none = Host.Composite(Host.StartCompositor(new TransitionFadeCompositor(), new PropertySet()), 1);
            Assert.True(Host.Wraps(Assert.Single(none.Draws()).Args[0], none.BackgroundFrame));
        }

        [Fact]
        public void KenBurnsCompositorZoomsTheFittedOverlayFromTheClipSettingsAndFadesTheBackgroundOut()
        {
            KenBurnsCompositor compositor = Host.StartCompositor(new KenBurnsCompositor(), new PropertySet());
            // The trailing strings are Key=Value clip settings: Ken Burns is on, starting at 1 s
            // and lasting 2 s.
            MediaOverlay overlay = Host.Overlay(Canvas, 1, "HasKenburns=True", "KenburnsStartTime=0:0:1", "KenburnsDuration=0:0:2");

            CompositeVideoFrameContext context = Host.Composite(compositor, 1.25, overlay);
            // The order is: clear the frame to black, draw the transformed overlay, then draw the
            // background over it.
            Assert.Equal(new[] { "Clear", "DrawImage", "DrawImage" }, context.Draws().Select(draw => draw.Name));
            Assert.Equal(Colors.Black, context.Draws()[0].Args[0]);
            Transform2DEffect transform = (Transform2DEffect)context.Draws()[1].Args[0];
            Assert.True(IsOverlay(transform.Source, context));
            // A landscape clip zooms from 1 to 1.2 over its Ken Burns duration: 1.025 an eighth in.
            Host.Near(Matrix3x2.CreateScale(1.025f, new Vector2(640, 360)), transform.TransformMatrix);
            DrawCall background = context.Draws()[2];
            Assert.True(Host.Wraps(background.Args[0], context.BackgroundFrame));
            // The background covers the whole canvas at opacity 0.5 at 1.25 s, so it lies
            // half-faded over the zoomed overlay.
            Assert.Equal(new object[] { Canvas, Canvas, 0.5f }, background.Args.Skip(1));

            // A second overlay is drawn beside the first, not over a cleared frame.
            Assert.Equal(new[] { "Clear", "DrawImage", "DrawImage", "DrawImage", "DrawImage" }, Host.Composite(compositor, 1.25, overlay, Host.Overlay(Middle, 1)).Draws().Select(draw => draw.Name));
        }

        /// <summary>
        /// An upright 1280×720 frame that is turned 90° fits the 720-high canvas at scale 720/1280,
        /// so it is 405 wide, from 437.5 to 842.5. Each row maps two source corners to their
        /// expected places. For the photo orientations, the corners of that centred column stay
        /// where they are.
        /// </summary>
        [Theory]
        [InlineData("OverlayRotation=90", 0, 0, 842.5, 0, 1280, 720, 437.5, 720)]
        [InlineData("OverlayRotation=180", 0, 0, 1280, 720, 1280, 720, 0, 0)]
        [InlineData("OverlayRotation=270", 0, 0, 437.5, 720, 1280, 720, 842.5, 0)]
        [InlineData("PhotoOrientationValue=Rotate90", 437.5, 0, 437.5, 0, 842.5, 720, 842.5, 720)]
        [InlineData("PhotoOrientationValue=Rotate270", 437.5, 0, 437.5, 0, 842.5, 720, 842.5, 720)]
        public void KenBurnsCompositorTurnsRotatedClipsAndPhotosUprightIntoTheirFittedPlace(string setting, float fromX, float fromY, float toX, float toY, float fromX2, float fromY2, float toX2, float toY2)
        {
            KenBurnsCompositor compositor = Host.StartCompositor(new KenBurnsCompositor(), new PropertySet());

            // Draws()[1] is the overlay's Transform2DEffect; the first draw is the clear.
            Matrix3x2 transform = ((Transform2DEffect)Host.Composite(compositor, 0, Host.Overlay(Canvas, 0, setting)).Draws()[1].Args[0]).TransformMatrix;
            Vector2 first = Vector2.Transform(new Vector2(fromX, fromY), transform);
            Vector2 second = Vector2.Transform(new Vector2(fromX2, fromY2), transform);
            Assert.True(Vector2.Distance(new Vector2(toX, toY), first) < 0.01 && Vector2.Distance(new Vector2(toX2, toY2), second) < 0.01, first + " " + second);
            // The next clip, neither rotated nor a turned photo, keeps none of it.
            Host.Near(Matrix3x2.Identity, ((Transform2DEffect)Host.Composite(compositor, 0, Host.Overlay(Canvas, 0)).Draws()[1].Args[0]).TransformMatrix);
        }

        [Fact]
        public void OverlayBlendCompositorScreensTheBackgroundOverTheScaledOverlay()
        {
            // Here the background is the blend's Foreground and the scaled overlay its Background,
            // in Screen mode.
            OverlayBlendCompositor compositor = Host.StartCompositor(new OverlayBlendCompositor(), new PropertySet());

            CompositeVideoFrameContext context = Host.Composite(compositor, 0, Host.Overlay(Middle, 0));
            Assert.Equal(2, context.Draws().Count);
            Assert.True(Host.Wraps(context.Draws()[0].Args[0], context.BackgroundFrame));
            BlendEffect blend = (BlendEffect)context.Draws()[1].Args[0];
            Assert.Equal(BlendEffectMode.Screen, blend.Mode);
            // The background is drawn plainly first and then again inside the blend, so the draw
            // count stays at two for one overlay.
            Assert.True(Host.Wraps(blend.Foreground, context.BackgroundFrame));
            ScaleEffect scale = (ScaleEffect)blend.Background;
            Assert.Equal(new Vector2(0.5f, 0.5f), scale.Scale);
            Assert.True(IsOverlay(scale.Source, context));
            // Args[3] is the overlay's size at the origin (0,0,640,360), not its Middle position.
            Assert.Equal(new Rect(0, 0, 640, 360), context.Draws()[1].Args[3]);

            // Each overlay's blend covers only its own area, so a smaller second one leaves the first showing.
            IList<DrawCall> two = Host.Composite(compositor, 0, Host.Overlay(Middle, 0), Host.Overlay(new Rect(0, 0, 320, 180), 0)).Draws();
            Assert.Equal(new object[] { new Rect(0, 0, 640, 360), new Rect(0, 0, 320, 180) }, two.Skip(1).Select(draw => draw.Args[3]));
            // With no overlay only the plain background draw remains.
            Assert.Single(Host.Composite(compositor, 0).Draws());
        }
    }
}
