/*
 * Checks the two 360-degree video effects by running frames through Host and inspecting the single
 * draw call each frame leaves on the output surface: which bitmap was drawn, the view matrices and
 * the projection. LookAt builds each expected view and AssertNear compares it loosely. The tests
 * also trace how the spin eases toward the SpinX and SpinY targets frame by frame, how the pause
 * stages stored under ReturningFromPause advance one per frame, and how absent Width, Height and
 * spin entries read as zero.
 */
using System;
using System.Numerics;
using EffectsLibrary;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Xunit;

namespace Tests
{
    public class EffectsLibraryTests
    {
        /// <summary>
        /// X degrees turn the look direction around the Y axis on the horizontal plane. Y degrees
        /// raise it by tan, so that over a horizontal distance of one it climbs at exactly that
        /// angle. At (0, 0) the target is (0, 0, 1).
        /// </summary>
        private static Matrix4x4 LookAt(double spinXDegrees, double spinYDegrees)
        {
            Vector3 target = new Vector3((float)Math.Sin(Math.PI * spinXDegrees / 180), (float)Math.Tan(Math.PI * spinYDegrees / 180), (float)Math.Cos(Math.PI * spinXDegrees / 180));
            return Matrix4x4.CreateLookAt(Vector3.Zero, target, Vector3.UnitY);
        }

        /// <summary>
        /// Only six entries are compared, and the sum of their absolute differences must stay under
        /// 1e-4, so float rounding in the effect passes.
        /// </summary>
        private static void AssertNear(Matrix4x4 expected, object actual)
        {
            Matrix4x4 difference = expected - (Matrix4x4)actual;
            Assert.True(Math.Abs(difference.M11) + Math.Abs(difference.M13) + Math.Abs(difference.M22) + Math.Abs(difference.M23) + Math.Abs(difference.M31) + Math.Abs(difference.M33) < 1e-4, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void SingleView360EffectDrawsTheFrameOnTheSphereAtTheConfiguredSpin()
        {
            PropertySet properties = new PropertySet { ["Width"] = 800f, ["Height"] = 600f, ["SpinX"] = 40f };
            SingleView360Effect effect = Host.Start(new SingleView360Effect(), properties);

            ProcessVideoFrameContext context = Host.Run(effect, 0);

            DrawCall draw = Assert.Single(context.Draws());
            Assert.Equal("Renderer.Draw", draw.Name);
            Assert.True(Host.Wraps(draw.Args[0], context.InputFrame));
            // The drawn bitmap must be the very object the effect stored back into the shared
            // properties.
            Assert.Same(draw.Args[0], properties["CanvasLastBitmap"]);
            // SpinX was set before Start, and the first frame already shows the full 40 degrees;
            // in the easing test the target is set after Start and only a quarter is reached.
            AssertNear(LookAt(40, 0), draw.Args[1]);
            // Field of view of 1 radian, aspect ratio 800/600 from Width and Height, near plane
            // 0.1 and far plane 10. This is compared exactly.
            Assert.Equal(Matrix4x4.CreatePerspectiveFieldOfView(1, 800f / 600f, .1f, 10), draw.Args[2]);
        }

        [Fact]
        public void MultiView360EffectDrawsFourFixedViewsWithOneProjection()
        {
            PropertySet properties = new PropertySet { ["Width"] = 800f, ["Height"] = 600f };
            MultiView360Effect effect = Host.Start(new MultiView360Effect(), properties);

            ProcessVideoFrameContext context = Host.Run(effect, 0);

            DrawCall draw = Assert.Single(context.Draws());
            Assert.Equal("MultiRenderer.Draw", draw.Name);
            Assert.True(Host.Wraps(draw.Args[0], context.InputFrame));
            // The four views turn 180, 270, 0 and 90 degrees in this argument order, with no
            // pitch.
            AssertNear(LookAt(180, 0), draw.Args[1]);
            AssertNear(LookAt(270, 0), draw.Args[2]);
            AssertNear(LookAt(0, 0), draw.Args[3]);
            AssertNear(LookAt(90, 0), draw.Args[4]);
            for (int i = 5; i < 9; i++)
            {
                Assert.Equal(Matrix4x4.CreatePerspectiveFieldOfView(1, 800f / 600f, .1f, 10), draw.Args[i]);
            }
        }

        [Fact]
        public void SpinEasesAQuarterOfTheWayTowardTheTargetEachFrame()
        {
            PropertySet properties = new PropertySet { ["Width"] = 800f, ["Height"] = 600f };
            SingleView360Effect effect = Host.Start(new SingleView360Effect(), properties);
            // The effect starts from zero spin and covers a quarter of the remaining distance per
            // frame: X goes 10, then 17.5 (10 + 30/4), then 23.125 (17.5 + 22.5/4); Y goes -5,
            // -8.75, -11.5625.
            properties["SpinX"] = 40f;
            properties["SpinY"] = -20f;

            AssertNear(LookAt(10, -5), Host.Run(effect, 0).Draws()[0].Args[1]);
            AssertNear(LookAt(17.5, -8.75), Host.Run(effect, 1).Draws()[0].Args[1]);
            AssertNear(LookAt(23.125, -11.5625), Host.Run(effect, 2).Draws()[0].Args[1]);
        }

        [Fact]
        public void PauseStagesBlankTheTextureThenResumeAtTheTargetSpin()
        {
            PropertySet properties = new PropertySet { ["Width"] = 800f, ["Height"] = 600f };
            SingleView360Effect effect = Host.Start(new SingleView360Effect(), properties);
            Host.Run(effect, 0);
            properties["ReturningFromPause"] = PlaybackState.PausedStageOne;
            properties["SpinX"] = 40f;

            // Stage one draws a blank surface sized from Width and Height instead of the input and
            // keeps the view at zero although SpinX is 40. The state then moves on to stage two.
            DrawCall first = Host.Run(effect, 1).Draws()[0];
            Assert.Equal(800, ((IDirect3DSurface)first.Args[0]).Width);
            Assert.Equal(600, ((IDirect3DSurface)first.Args[0]).Height);
            AssertNear(LookAt(0, 0), first.Args[1]);
            Assert.Equal(PlaybackState.PausedStageTwo, properties["ReturningFromPause"]);

            // Stage two reuses the same blank surface object.
            DrawCall second = Host.Run(effect, 2).Draws()[0];
            Assert.Same(first.Args[0], second.Args[0]);
            Assert.Equal(PlaybackState.ReturningFromPause, properties["ReturningFromPause"]);

            // On resuming, the view jumps straight to the 40-degree target instead of easing, and
            // the state becomes Playing.
            ProcessVideoFrameContext resumed = Host.Run(effect, 3);
            Assert.True(Host.Wraps(resumed.Draws()[0].Args[0], resumed.InputFrame));
            AssertNear(LookAt(40, 0), resumed.Draws()[0].Args[1]);
            Assert.Equal(PlaybackState.Playing, properties["ReturningFromPause"]);
        }

        [Fact]
        public void MissingSizeAndSpinReadAsZero()
        {
            PropertySet properties = new PropertySet();
            SingleView360Effect effect = Host.Start(new SingleView360Effect(), properties);

            // With an empty PropertySet the spin is zero, and the pause blank comes out 0 by 0.
            AssertNear(LookAt(0, 0), Host.Run(effect, 0).Draws()[0].Args[1]);

            properties["ReturningFromPause"] = PlaybackState.PausedStageOne;
            IDirect3DSurface blank = (IDirect3DSurface)Host.Run(effect, 1).Draws()[0].Args[0];
            Assert.Equal(0, blank.Width);
            Assert.Equal(0, blank.Height);
        }
    }
}
