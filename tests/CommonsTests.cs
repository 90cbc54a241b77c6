/*
 * Xunit tests for the shared helpers that the video effects use: the geometry in Commons (fitting,
 * overlay scale, Ken Burns start and end values), the Easings curves, AnimatedPropertyCollection
 * with its animated and key-framed float properties, the property classes that read a PropertySet
 * by member name, and the trace a failing MoveEffect frame writes. The animation tests feed frames
 * made by Host.Frame to the collection's ProcessFrame and read back the values its setter
 * callbacks received. The last test swaps in a TraceListener to capture the logged exception line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffects.Animated;
using Quavilor.VideoEditor.VideoEffectsAnimation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Media.Effects;
using Windows.UI;
using Xunit;

namespace Tests
{
    public class CommonsTests
    {
        /// <summary>
        /// First row: scale = min(1280/1000, 720/1000) = 0.72, giving a 720×720 image at x = 100 +
        /// (1280 − 720)/2 = 380 and y = 50. Second row: min(1280/1920, 720/480) = 2/3, giving
        /// 1280×320 at y = (720 − 320)/2 = 200.
        /// </summary>
        [Theory]
        [InlineData(1000, 1000, 100, 50, 280 + 100, 50, 720, 720, 0.72)]
        [InlineData(1920, 480, 0, 0, 0, 200, 1280, 320, 2 / 3.0)]
        public void FitRectKeepsTheAspectAndCentresTheImageInTheCanvas(double imageWidth, double imageHeight, double canvasX, double canvasY, double x, double y, double width, double height, double scale)
        {
            Rect image = new Rect(0, 0, imageWidth, imageHeight);
            Rect canvas = new Rect(canvasX, canvasY, 1280, 720);

            Assert.Equal(scale, Commons.GetScale(image, canvas), 6);
            Rect fitted = Commons.FitRect(image, canvas);
            // Rounding to six places keeps floating-point error in the fitted rectangle from
            // failing the exact comparison.
            Assert.Equal(new[] { x, y, width, height }, new[] { fitted.X, fitted.Y, fitted.Width, fitted.Height }.Select(value => Math.Round(value, 6)));
        }

        [Fact]
        public void GetOverlayScaleIsThePositionSizeAgainstTheCanvas()
        {
            // Width 640/1280 = 0.5 and height 180/720 = 0.25; the position's offset of 100,100
            // does not enter the scale.
            Assert.Equal(new System.Numerics.Vector2(0.5f, 0.25f), Commons.GetOverlayScale(new Rect(0, 0, 1280, 720), new Rect(100, 100, 640, 180)));
        }

        /// <summary>
        /// In the landscape rows only the scale moves, from 1 to 1.2, with no pan. In the other
        /// rows the scale stays 1 and y pans by half of 720 (±360): from −360 to 360, or the
        /// reverse when upside is set.
        /// </summary>
        [Theory]
        [InlineData(false, true, 0, 0, 1.2f)]
        [InlineData(true, true, 0, 0, 1.2f)]
        [InlineData(false, false, -360, 360, 1)]
        [InlineData(true, false, 360, -360, 1)]
        public void KenBurnsZoomsLandscapeAndPansTheRestTopToBottomOrUpsideBottomToTop(bool upside, bool isLandscape, float yFrom, float yTo, float scaleTo)
        {
            // Every output is checked, so a stray x pan or a non-unit starting scale fails the
            // test.
            Commons.ComputeKenBurns(upside, 2, 720, 720, isLandscape, out float xFrom, out float actualYFrom, out float xTo, out float actualYTo, out float scaleFrom, out float actualScaleTo);

            Assert.Equal(new[] { 0, yFrom, 0, yTo, 1, scaleTo }, new[] { xFrom, actualYFrom, xTo, actualYTo, scaleFrom, actualScaleTo });
        }

        /// <summary>
        /// The cubic values match 4p³ below the midpoint and 1 − 4(1 − p)³ above it: 4·0.25³ =
        /// 0.0625, and 1 − 0.0625 = 0.9375.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0)]
        [InlineData(0.25, 0.25, 0.0625)]
        [InlineData(0.5, 0.5, 0.5)]
        [InlineData(0.75, 0.75, 0.9375)]
        [InlineData(1, 1, 1)]
        public void EasingsMapProgressOntoTheShareOfTheChange(float progress, float linear, float cubic)
        {
            Assert.Equal(linear, Easings.Linear(progress));
            Assert.Equal(cubic, Easings.CubicEaseInOut(progress), 6);
        }

        [Fact]
        public void AnimationsHoldTheirEndsBeforeTheStartAndAfterTheEndOnTheCollectionsClock()
        {
            List<float> values = new List<float>();
            // The collection is built with a 1 s offset, so the 2 s animation from 10 to 20 runs
            // from 1 s to 3 s. At 0.5 s it holds 10, at 2 s it is halfway at 15, and at 3 s and 4
            // s it holds 20.
            AnimatedPropertyCollection animations = new AnimatedPropertyCollection(TimeSpan.FromSeconds(1))
            {
                new FloatAnimatedProperty(10, 20, TimeSpan.FromSeconds(2), Easings.Linear, values.Add),
            };

            foreach (double seconds in new[] { 0.5, 2, 3, 4 })
            {
                animations.ProcessFrame(Host.Frame(seconds));
            }
            // One value per processed frame is expected, so the setter also runs before the start
            // and after the end, not only inside the animation.
            Assert.Equal(new[] { 10f, 15, 20, 20 }, values);
        }

        [Fact]
        public void KeyFramesJoinLinearlyAndRepeatedTimesHoldTheValue()
        {
            // Starting at NaN makes a frame that sets nothing fail the comparison instead of
            // passing with a stale value.
            float value = float.NaN;
            FloatAnimatedProperty animation = new FloatAnimatedProperty(newValue => value = newValue);
            animation.AddKeyFrame(TimeSpan.FromSeconds(1), 0);
            // A second key frame at the same time must not break the interpolation across a
            // zero-length span; at 0 s, before the first key, the value is also held at 0.
            animation.AddKeyFrame(TimeSpan.FromSeconds(1), 0);
            animation.AddKeyFrame(TimeSpan.FromSeconds(1.5), 100);
            animation.AddKeyFrame(TimeSpan.FromSeconds(2), 40);
            AnimatedPropertyCollection animations = new AnimatedPropertyCollection(TimeSpan.Zero) { animation };

            // 1.25 s is halfway from 0 at 1 s to 100 at 1.5 s, giving 50. 1.75 s is halfway from
            // 100 down to 40, giving 70. 3 s is past the last key, which holds 40.
            Assert.Equal(new[] { 0f, 0, 50, 100, 70, 40 }, new[] { 0, 1, 1.25, 1.5, 1.75, 3 }.Select(seconds =>
            {
                animations.ProcessFrame(Host.Frame(seconds));
                return value;
            }));
        }

        [Fact]
        public void PropertyClassesReadMembersByNameAndFallBackToDefaults()
        {
            CircleEffectProperties circle = new CircleEffectProperties();
            Assert.Equal((CircleEffectProperties.CirclePosition.Center, 1280u, 720u, TimeSpan.Zero, TimeSpan.FromSeconds(2)), (circle.Position, circle.ImageWidth, circle.ImageHeight, circle.StartTime, circle.Duration));
            // Position is given as a string and read as the enum value, and ImageWidth is given as
            // 640f and read as 640u. ImageHeight has no key and keeps its default 720.
            circle.PropertySet = new PropertySet { ["Position"] = "RightUp", ["ImageWidth"] = 640f, ["Duration"] = TimeSpan.FromSeconds(5) };
            Assert.Equal((CircleEffectProperties.CirclePosition.RightUp, 640u, 720u, TimeSpan.FromSeconds(5)), (circle.Position, circle.ImageWidth, circle.ImageHeight, circle.Duration));

            // With no PropertySet assigned, each property returns its default.
            Assert.Equal((90f, 1f, TimeSpan.MaxValue), (new RotateEffectProperties().Angle, new VolumeEffectProperties().Volume, new VolumeEffectProperties().Duration));
            Assert.Equal((0f, 1f, 1f, 1f), (new FadeEffectProperties().OpacityFrom, new FadeEffectProperties().OpacityTo, new KenBurnsEffectProperties().ScaleFinal, new ZoomEffectProperties().Scale));
            Assert.Equal((Colors.White, Colors.Black), (new TextEffectProperties().ForegroundColor, new TextEffectProperties().OutlineColor));

            // Without a "Collection" key the collection is empty rather than null.
            CaptionEffectPropertiesCollection captions = new CaptionEffectPropertiesCollection { PropertySet = new PropertySet() };
            Assert.Empty(captions.Collection);
            // The list is assigned after the wrapper was created, so Collection is read from the
            // current PropertySet when accessed; the empty second entry yields an empty Text and
            // all the defaults below.
            captions.PropertySet["Collection"] = new List<PropertySet> { new PropertySet { ["Text"] = "Hi" }, new PropertySet() };
            Assert.Equal(new[] { "Hi", "" }, captions.Collection.Select(caption => caption.Text));
            CaptionEffectProperties defaults = captions.Collection[1];
            Assert.Equal((new Point(0.1, 0.8), 0.8, Colors.Transparent, Commons.BaloonStyle.None, TimeSpan.Zero), (defaults.RelativePosition, defaults.RelativeWidth, defaults.BackgroundColor, defaults.BaloonStyle, defaults.Delay));
        }

        [Fact]
        public void AFrameThatFailsIsLoggedAndSwallowed()
        {
            // The listener is removed in the finally block so that it does not keep collecting
            // lines for the tests that run after this one.
            Recorder recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            try
            {
                MoveEffect effect = Host.Start(new MoveEffect(), new PropertySet());
                ProcessVideoFrameContext context = new ProcessVideoFrameContext(Host.Frame(0), Host.Frame(0));
                // Clearing RelativeTime makes MoveEffect fail inside ProcessFrame. The asserts
                // expect no draw on the context and a logged line that names the
                // InvalidOperationException, with no exception reaching the test.
                context.InputFrame.RelativeTime = null;

                effect.ProcessFrame(context);

                Assert.Empty(context.Draws());
                Assert.Contains(recorder.Lines, line => line.StartsWith("Exception: ProcessFrame: move effect exception: System.InvalidOperationException"));
            }
            finally
            {
                Trace.Listeners.Remove(recorder);
            }
        }

        /// <summary>
        /// Only WriteLine messages are kept, because the assertion matches lines by their start;
        /// Write is ignored. The lock guards the list against WriteLine calls arriving on other
        /// threads.
        /// </summary>
        private sealed class Recorder : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                lock (Lines)
                {
                    Lines.Add(message);
                }
            }
        }
    }
}
