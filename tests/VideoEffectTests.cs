/*
 * Checks each video effect by the draw calls it makes, not by its pixels. A test starts an effect
 * with a PropertySet through Host.Start, runs it at a time in seconds with Host.Run, and reads the
 * recorded calls from the returned context by name and argument. The same started effect can be
 * run at several times, so animated effects are sampled at their start, middle and end. Host.Wraps
 * links an image or effect source back to the context's input frame, and Host.Near is used for
 * matrices built from floats. The asserted rectangles and centre give a 1280x720 output frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Lumia.Imaging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffects;
using Quavilor.VideoEditor.VideoEffects.Animated;
using Quavilor.VideoEditor.VideoEffects.Static;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media.Effects;
using Windows.UI;
using Xunit;

namespace Tests
{
    public class VideoEffectTests
    {
        /// <summary>
        /// Centre of the 1280x720 frame, and the pivot for the rotations and scales expected below.
        /// </summary>
        private static readonly Vector2 Centre = new Vector2(640, 360);

        /// <summary>
        /// Reads Source by name at run time through dynamic, so one helper serves any effect type
        /// with a Source property; a type without one fails the test with a binder exception.
        /// </summary>
        private static object Source(object effect)
        {
            return ((dynamic)effect).Source;
        }

        /// <summary>
        /// Image-brush fills pass the brush as their last argument; any other last argument makes
        /// the cast throw and the test fail.
        /// </summary>
        private static CanvasImageBrush Brush(DrawCall fill)
        {
            return (CanvasImageBrush)fill.Args.Last();
        }

        [Theory]
        [InlineData(typeof(BlurVideoEffect), typeof(GaussianBlurEffect))]
        [InlineData(typeof(GrayscaleEffect3), typeof(GrayscaleEffect))]
        [InlineData(typeof(InvertVideoEffect), typeof(InvertEffect))]
        [InlineData(typeof(SepiaVideoEffect), typeof(SepiaEffect))]
        public void FilterEffectsDrawTheirWin2DEffectOfTheInputFrame(Type effectClass, Type win2DEffect)
        {
            // Each class is built with its parameterless constructor and run once at time 0 with
            // an empty PropertySet, so this covers default settings only.
            ProcessVideoFrameContext context = Host.Run(Host.Start((IBasicVideoEffect)Activator.CreateInstance(effectClass), new PropertySet()), 0);

            // Only the last draw is checked, so anything drawn before it, such as a clear, does
            // not matter.
            DrawCall draw = context.Draws().Last();
            Assert.Equal("DrawImage", draw.Name);
            Assert.IsType(win2DEffect, draw.Args[0]);
            Assert.True(Host.Wraps(Source(draw.Args[0]), context.InputFrame));
        }

        [Fact]
        public void RotateVideoEffectTurnsTheImageAboutTheCentreAndFitsItIntoTheFrame()
        {
            PropertySet properties = new PropertySet { ["Angle"] = 90f, ["ImageWidth"] = 720f, ["ImageHeight"] = 1280f };
            ProcessVideoFrameContext context = Host.Run(Host.Start(new RotateVideoEffect(), properties), 0);

            Assert.Equal(new[] { "Clear", "FillRectangle" }, context.Draws().Select(draw => draw.Name));
            // Traced: a 720x1280 image fits the 720-high frame as 405x720 (720 × 720/1280),
            // centred at X (1280 − 405)/2 = 437.5. After a quarter turn the picture is 1280 wide,
            // so it is also scaled by 720/1280 = 0.5625 about the centre.
            Assert.Equal(new Rect(437.5, 0, 405, 720), context.Draws()[1].Args[0]);
            CanvasImageBrush brush = Brush(context.Draws()[1]);
            Assert.True(Host.Wraps(brush.Image, context.InputFrame));
            // The rotation is applied first and the scale second, following the order of the
            // Matrix3x2 multiplication.
            Host.Near(Matrix3x2.CreateRotation(MathF.PI / 2, Centre) * Matrix3x2.CreateScale(0.5625f, Centre), brush.Transform);
        }

        [Fact]
        public void RotateVideoEffectAtAHalfTurnOnlyRotates()
        {
            // No image size is given here; the fill is expected to cover the whole frame and the
            // transform to hold no scale, since a half turn keeps width and height.
            ProcessVideoFrameContext context = Host.Run(Host.Start(new RotateVideoEffect(), new PropertySet { ["Angle"] = 180f }), 0);

            Assert.Equal(new Rect(0, 0, 1280, 720), context.Draws()[1].Args[0]);
            Host.Near(Matrix3x2.CreateRotation(MathF.PI, Centre), Brush(context.Draws()[1]).Transform);
        }

        [Fact]
        public void CircleEffectRevealsTheFrameThroughACircleGrowingFromTheCentre()
        {
            CircleEffect effect = Host.Start(new CircleEffect(), new PropertySet { ["Duration"] = TimeSpan.FromSeconds(2) });
            // The final radius is half the frame's diagonal, about 734.3, so the full circle
            // reaches the corners.
            double halfDiagonal = Math.Sqrt(640 * 640 + 360 * 360);

            for (int second = 0; second <= 2; second++)
            {
                ProcessVideoFrameContext context = Host.Run(effect, second);
                DrawCall circle = context.Draws()[1];
                Assert.Equal("FillCircle", circle.Name);
                Assert.Equal(Centre, circle.Args[0]);
                // Sampled at 0, 1 and 2 seconds of a 2 second duration, the expected radius is 0,
                // about 367.2 and about 734.3, checked to two decimals.
                Assert.Equal(halfDiagonal * second / 2, (float)circle.Args[1], 2);
                Assert.True(Host.Wraps(Brush(circle).Image, context.InputFrame));
            }
        }

        [Theory]
        [InlineData("LeftUp", 0, 0, 0, 1000)]
        [InlineData("RightUp", 800, 0, 0, 1000)]
        [InlineData("LeftDown", 0, 600, 0, 1000)]
        [InlineData("RightDown", 800, 600, 0, 1000)]
        [InlineData("CenterScaleIn", 400, 300, 500, 0)]
        [InlineData("LeftUpScaleIn", 0, 0, 1000, 0)]
        [InlineData("RightUpScaleIn", 800, 0, 1000, 0)]
        [InlineData("LeftDownScaleIn", 0, 600, 1000, 0)]
        [InlineData("RightDownScaleIn", 800, 600, 1000, 0)]
        public void CirclePositionsPlaceTheCircleAndGrowOrShrinkIt(string position, float x, float y, float startRadius, float endRadius)
        {
            // The 800x600 image has a diagonal of 1000. A corner circle that grows goes from 0 to
            // that diagonal, and a ScaleIn corner circle shrinks from 1000 to 0. The centre circle
            // starts at half the diagonal, 500, and shrinks to 0.
            PropertySet properties = new PropertySet { ["Position"] = position, ["ImageWidth"] = 800f, ["ImageHeight"] = 600f };
            CircleEffect effect = Host.Start(new CircleEffect(), properties);

            DrawCall start = Host.Run(effect, 0).Draws()[1];
            DrawCall end = Host.Run(effect, 2).Draws()[1];
            Assert.Equal(new object[] { new Vector2(x, y), startRadius }, start.Args.Take(2));
            Assert.Equal(new object[] { new Vector2(x, y), endRadius }, end.Args.Take(2));
        }

        [Fact]
        public void FadeEffectFadesTheOverlayBitmapOverTheFrame()
        {
            PropertySet properties = new PropertySet { ["FadeSoftwareBitmap"] = new SoftwareBitmap(BitmapPixelFormat.Bgra8, 1280, 720), ["OpacityTo"] = 0.8f, ["Duration"] = TimeSpan.FromSeconds(1) };
            FadeEffect effect = Host.Start(new FadeEffect(), properties);

            // At time 0 the overlay is not drawn at all; only the clear and the frame remain.
            Assert.Equal(new[] { "Clear", "DrawImage" }, Host.Run(effect, 0).Draws().Select(draw => draw.Name));
            ProcessVideoFrameContext context = Host.Run(effect, 0.5);
            Assert.True(Host.Wraps(context.Draws()[1].Args[0], context.InputFrame));
            DrawCall overlay = context.Draws()[2];
            Assert.Equal(new Rect(0, 0, 1280, 720), ((CanvasBitmap)overlay.Args[0]).Bounds);
            // The overlay is drawn at offset (0, 0) into the full frame with opacity 0.8 × 0.5 =
            // 0.4, halfway through the one second fade.
            Assert.Equal(new object[] { 0f, 0f, new Rect(0, 0, 1280, 720), 0.4f }, overlay.Args.Skip(1));
        }

        [Fact]
        public void KenBurnsEffectPansAPortraitImageCoveringTheFrameFromTopToBottom()
        {
            PropertySet properties = new PropertySet { ["ImageWidth"] = 720f, ["ImageHeight"] = 1280f, ["Duration"] = TimeSpan.FromSeconds(2) };
            KenBurnsEffect effect = Host.Start(new KenBurnsEffect(), properties);
            // The image fits as 405x720; covering the width takes 1280/405, which leaves the height
            // 1555.6 over 720.
            Matrix3x2 cover = Matrix3x2.CreateScale(1280f / 405, Centre);
            // Half the excess height, (2275.6 − 720) / 2 ≈ 777.8, is how far the covered image can
            // shift either way.
            float overhang = (720 * 1280f / 405 - 720) / 2;

            ProcessVideoFrameContext context = Host.Run(effect, 0);
            Transform2DEffect transform = (Transform2DEffect)context.Draws()[1].Args[0];
            Assert.True(Host.Wraps(transform.Source, context.InputFrame));
            // At 0 s the covered image is shifted down by the overhang, so its top shows. At 1 s
            // it is centred, and at 2 s it is shifted up by the same amount.
            Host.Near(cover * Matrix3x2.CreateTranslation(0, overhang), transform.TransformMatrix);
            Host.Near(cover, ((Transform2DEffect)Host.Run(effect, 1).Draws()[1].Args[0]).TransformMatrix);
            Host.Near(cover * Matrix3x2.CreateTranslation(0, -overhang), ((Transform2DEffect)Host.Run(effect, 2).Draws()[1].Args[0]).TransformMatrix);
        }

        [Fact]
        public void KenBurnsEffect2ZoomsAndPansBetweenTheGivenScalesAndPositions()
        {
            PropertySet properties = new PropertySet
            {
                ["ImageWidth"] = 1000f, ["ImageHeight"] = 1000f, ["ScaleFinal"] = 2f, ["PosFinal"] = new Vector2(100, 50), ["Duration"] = TimeSpan.FromSeconds(2),
            };
            KenBurnsEffect2 effect = Host.Start(new KenBurnsEffect2(), properties);

            // The image fits as 720x720 at X 280, a fit scale of 0.72; halfway the pan is at (36, 18).
            ProcessVideoFrameContext context = Host.Run(effect, 1);
            DrawCall draw = context.Draws()[1];
            Transform2DEffect transform = (Transform2DEffect)draw.Args[0];
            Assert.True(Host.Wraps(transform.Source, context.InputFrame));
            // The scale is 1.5, halfway between 1 and ScaleFinal 2. PosFinal (100, 50) at halfway
            // is (50, 25), which times the fit scale 0.72 gives (36, 18). The translation also
            // takes away the 280 X offset, which comes back as the draw offset checked next.
            Host.Near(Matrix3x2.CreateTranslation(-(36 + 280), -18) * Matrix3x2.CreateScale(1.5f), transform.TransformMatrix);
            Assert.Equal(new Vector2(280, 0), draw.Args[1]);
        }

        [Fact]
        public void MoveEffectSlidesThePictureWithItsBrush()
        {
            MoveEffect effect = Host.Start(new MoveEffect(), new PropertySet { ["Direction"] = "Right" });

            ProcessVideoFrameContext context = Host.Run(effect, 1);
            DrawCall fill = context.Draws()[1];
            // Direction Right at 1 s puts the fill rectangle at X 640. Translating the brush by
            // the same 640 keeps the picture fixed inside the moving rectangle.
            Assert.Equal(new Rect(640, 0, 1280, 720), fill.Args[0]);
            Assert.True(Host.Wraps(Brush(fill).Image, context.InputFrame));
            Assert.Equal(Matrix3x2.CreateTranslation(640, 0), Brush(fill).Transform);
        }

        [Theory]
        [InlineData("Down", 0, 0, 0, -720)]
        [InlineData("Up", 0, 720, 0, 0)]
        [InlineData("TopRight", 0, -720, 0, 0)]
        [InlineData("BottomRight", 0, 0, 0, 720)]
        [InlineData("Left", 0, 0, -1280, 0)]
        [InlineData("DownToLeft", 0, 0, 1280, 0)]
        [InlineData("DownToRight", -1280, 0, 0, 0)]
        public void MoveDirectionsSlideBetweenTheirEdges(string direction, double startX, double startY, double endX, double endY)
        {
            MoveEffect effect = Host.Start(new MoveEffect(), new PropertySet { ["Direction"] = direction });

            // Each case compares the fill rectangle at 0 s and at 2 s. The size stays 1280x720,
            // and only the origin moves, by a full frame width or height.
            Assert.Equal(new Rect(startX, startY, 1280, 720), Host.Run(effect, 0).Draws()[1].Args[0]);
            Assert.Equal(new Rect(endX, endY, 1280, 720), Host.Run(effect, 2).Draws()[1].Args[0]);
        }

        [Fact]
        public void CaptionEffectFadesAStyledCaptionInHoldsItAndFadesItOut()
        {
            PropertySet caption = new PropertySet
            {
                ["Text"] = "Hello", ["BackgroundColor"] = Colors.Black, ["BaloonStyle"] = Commons.BaloonStyle.Basic, ["HasStroke"] = true,
                ["HasShadow"] = true, ["HasUnderline"] = true, ["HasStrikethrough"] = true, ["HasMultipleColor"] = true,
            };
            CaptionEffect effect = Host.Start(new CaptionEffect(), new PropertySet { ["Collection"] = new List<PropertySet> { caption } });

            // The caption colour's alpha, the W of the third sprite argument, is 0.5 at 0.25 s, 1
            // at 1.5 s and 0.5 again at 2.75 s. By 3.5 s only the frame draw remains.
            Assert.Equal(new[] { 0.5f, 1, 0.5f }, new[] { 0.25, 1.5, 2.75 }.Select(seconds => ((Vector4)Host.Run(effect, seconds).Draws()[1].Args[2]).W));
            Assert.Single(Host.Run(effect, 3.5).Draws());

            ProcessVideoFrameContext context = Host.Run(effect, 1);
            // The first draw is the frame fill; the second draws the caption surface as a sprite.
            Assert.True(Host.Wraps(Brush(context.Draws()[0]).Image, context.InputFrame));
            DrawCall sprite = context.Draws()[1];
            Assert.Equal("CanvasSpriteBatch.Draw", sprite.Name);
            // 1280x720 is two thirds of 1920x1080, so the padding is 13.3 inside the rect at (0.1, 0.8).
            Assert.Equal(128 + 40 / 3.0, ((Vector2)sprite.Args[1]).X, 3);
            // 128 and 576 are 0.1 × 1280 and 0.8 × 720; Y gets the same padding as X.
            Assert.Equal(576 + 40 / 3.0, ((Vector2)sprite.Args[1]).Y, 3);
            // The sprite's surface records its own draw calls, which show the order in which the
            // caption was built.
            IList<DrawCall> drawn = ((IDirect3DSurface)sprite.Args[0]).DrawCalls;
            Assert.Equal(new[] { "FillRectangle", "FillGeometry", "DrawImage", "DrawImage", "DrawTextLayout" }, drawn.Select(draw => draw.Name));
            Assert.Equal(Colors.Black, drawn[0].Args[1]);
            Assert.IsType<CompositeEffect>(drawn[2].Args[0]);
            Assert.IsType<PixelShaderEffect>(drawn[3].Args[0]);
            string layout = drawn[4].Args[0].ToString();
            Assert.Contains("\"Hello\"", layout);
            // Underline and strikethrough span characters 0 to 5, all of "Hello". With
            // HasMultipleColor set, a colour is applied to the one-character range starting at 0.
            Assert.Contains("SetUnderline(0, 5, True), SetStrikethrough(0, 5, True), SetColor(0, 1, #FFEF2CC1)", layout);

            // Without a stroke, an inner shadow is drawn over the drop shadow.
            caption["HasStroke"] = false;
            caption["IsInnerShadow"] = true;
            effect = Host.Start(new CaptionEffect(), new PropertySet { ["Collection"] = new List<PropertySet> { caption } });
            drawn = ((IDirect3DSurface)Host.Run(effect, 1).Draws()[1].Args[0]).DrawCalls;
            Assert.Equal(new[] { typeof(CompositeEffect), typeof(PixelShaderEffect) }, drawn.Skip(2).Select(draw => draw.Args[0].GetType()));
        }

        [Fact]
        public void TitleTextEffectDrawsAnOutlinedTitleAndSubtitleThatFadeInAndOut()
        {
            TitleTextEffect effect = Host.Start(new TitleTextEffect(), new PropertySet { ["MainText"] = "Title", ["SubText"] = "Subtitle" });

            ProcessVideoFrameContext hidden = Host.Run(effect, 0);
            // At 0 s no text is drawn; only the clear and the frame fill remain.
            Assert.Equal(new[] { "Clear", "FillRectangle" }, hidden.Draws().Select(draw => draw.Name));
            Assert.True(Host.Wraps(Brush(hidden.Draws()[1]).Image, hidden.InputFrame));
            // After the clear: the frame, then the title and the subtitle.
            IList<DrawCall> draws = Host.Run(effect, 0.25).Draws().Skip(1).ToList();
            // The 19 draws are the frame fill, then nine for the title and nine for the subtitle.
            // In each group, eight outline copies come first and the text itself comes last.
            Assert.Equal(19, draws.Count);
            // 1280x720 scales the layout by 2: a 60 margin, the title above the line at 720/1.9.
            Assert.All(draws.Skip(1).Take(9), draw => Assert.Contains("\"Title\"", draw.Args[0].ToString()));
            // draws[9] is the title text at (60, 0) and draws[18] the subtitle at (60, 720/1.9 ≈
            // 378.9), both white at alpha 127 this early in the fade.
            Assert.Equal(new object[] { 60f, 0f, Color.FromArgb(127, 255, 255, 255) }, draws[9].Args.Skip(1));
            Assert.Equal(new object[] { 60f, (float)(720 / 1.9), Color.FromArgb(127, 255, 255, 255) }, draws[18].Args.Skip(1));
            // The eight title outline copies each sit at a different offset, and all 16 outline
            // copies are black at alpha 127.
            Assert.Equal(8, draws.Skip(1).Take(8).Select(draw => ((float)draw.Args[1], (float)draw.Args[2])).Distinct().Count());
            Assert.All(draws.Skip(1).Take(8).Concat(draws.Skip(10).Take(8)), draw => Assert.Equal(Color.FromArgb(127, 0, 0, 0), draw.Args[3]));
            // At 1 s the clear is counted again, so index 10 is the title text, now at full alpha
            // 255. At 3 s only the clear and the frame remain.
            Assert.Equal(255, ((Color)Host.Run(effect, 1).Draws()[10].Args[3]).A);
            Assert.Equal(2, Host.Run(effect, 3).Draws().Count);
        }

        [Fact]
        public void GrayscaleEffect2CompositesALuminanceTintWithTheFrame()
        {
            ProcessVideoFrameContext context = Host.Run(Host.Start(new GrayscaleEffect2(), new PropertySet()), 0);

            // The frame is read twice. It is read once through luminance-to-alpha and a linear
            // transfer as Source1, and once directly as Source2 of the arithmetic composite.
            ArithmeticCompositeEffect composite = (ArithmeticCompositeEffect)context.Draws()[1].Args[0];
            LinearTransferEffect tint = (LinearTransferEffect)composite.Source1;
            Assert.True(Host.Wraps(((LuminanceToAlphaEffect)tint.Source).Source, context.InputFrame));
            Assert.True(Host.Wraps(composite.Source2, context.InputFrame));
            Assert.Equal(new[] { 1, 1, 1, 0.2f, 0.2f, 0.2f, 2 }, new[] { tint.RedOffset, tint.GreenOffset, tint.BlueOffset, tint.RedSlope, tint.GreenSlope, tint.BlueSlope, tint.AlphaSlope });
        }

        [Fact]
        public void ChromaKeyVideoEffectKeysOutNearBlackThroughLumia()
        {
            ProcessVideoFrameContext context = Host.Run(Host.Start(new ChromaKeyVideoEffect(), new PropertySet()), 0);

            // The whole frame goes through one Lumia render call, with no Win2D draws.
            DrawCall render = Assert.Single(context.Draws());
            Assert.Equal("Direct3DSurfaceRenderer.RenderAsync", render.Name);
            Lumia.Imaging.Compositing.ChromaKeyEffect key = (Lumia.Imaging.Compositing.ChromaKeyEffect)render.Args[0];
            Assert.Equal(Colors.Black, key.Color);
            // The key colour is black with a colour distance of 0.25, so only pixels within that
            // distance of black are keyed out.
            Assert.Equal(0.25, key.ColorDistance);
            // Assert.Same requires the image source to hold the input frame's own surface object.
            Assert.Same(context.InputFrame.Direct3DSurface, ((Direct3DSurfaceImageSource)key.Source).Direct3DSurface);
        }

        [Fact]
        public void StampVideoEffectPosterizesTheGreyFrameToTwoLevels()
        {
            ProcessVideoFrameContext context = Host.Run(Host.Start(new StampVideoEffect(), new PropertySet()), 0);

            // There is a single draw with no clear. Saturation 0 turns the frame grey, and two
            // levels per channel then leave each channel at its lowest or highest value.
            PosterizeEffect poster = (PosterizeEffect)Assert.Single(context.Draws()).Args[0];
            Assert.Equal(new[] { 2, 2, 2 }, new[] { poster.RedValueCount, poster.GreenValueCount, poster.BlueValueCount });
            SaturationEffect grey = (SaturationEffect)poster.Source;
            Assert.Equal(0, grey.Saturation);
            Assert.True(Host.Wraps(grey.Source, context.InputFrame));
        }

        [Fact]
        public void TintVideoEffectTintsTheFrameBlue()
        {
            ProcessVideoFrameContext context = Host.Run(Host.Start(new TintVideoEffect(), new PropertySet()), 0);

            TintEffect tint = (TintEffect)Assert.Single(context.Draws()).Args[0];
            // Red and green are 128, while blue and alpha are 255.
            Assert.Equal(Color.FromArgb(255, 128, 128, 255), tint.Color);
            Assert.True(Host.Wraps(tint.Source, context.InputFrame));
        }

        [Fact]
        public void TextVideoEffectDrawsOutlinedTextThatDisappearsAfterDuration()
        {
            TextVideoEffect effect = Host.Start(new TextVideoEffect(), new PropertySet { ["Text"] = "Hello", ["Duration"] = TimeSpan.FromSeconds(1) });

            ProcessVideoFrameContext context = Host.Run(effect, 0.5);
            IList<DrawCall> draws = context.Draws();
            // At 0.5 s of a 1 s duration, the draws are the frame fill, the text outline and then
            // the filled text.
            Assert.Equal(new[] { "FillRectangle", "DrawGeometry", "DrawTextLayout" }, draws.Select(draw => draw.Name));
            Assert.True(Host.Wraps(Brush(draws[0]).Image, context.InputFrame));
            // Both text draws use position (20, 20); the outline is black with stroke width 1, and
            // the fill is white.
            Assert.Equal(new object[] { 20f, 20f, Colors.Black, 1f }, draws[1].Args.Skip(1).Take(4));
            Assert.Equal(new object[] { 20f, 20f, Colors.White }, draws[2].Args.Skip(1));
            Assert.Contains("\"Hello\"", draws[1].Args[0].ToString());
            // At 1.1 s, past the one second duration, only the frame fill remains.
            Assert.Single(Host.Run(effect, 1.1).Draws());
        }

        [Fact]
        public void ZoomEffectScalesTheFrameAboutXAndY()
        {
            ProcessVideoFrameContext context = Host.Run(Host.Start(new ZoomEffect(), new PropertySet { ["Scale"] = 2f, ["X"] = 100f, ["Y"] = 50f }), 0);

            DrawCall fill = context.Draws()[1];
            Assert.Equal(new Rect(0, 0, 1280, 720), fill.Args[0]);
            Assert.True(Host.Wraps(Brush(fill).Image, context.InputFrame));
            // Scaling by 2 about (100, 50) keeps that point fixed and maps (200, 100) to (300,
            // 150).
            Assert.Equal(Matrix3x2.CreateScale(2, new Vector2(100, 50)), Brush(fill).Transform);
            // Nearest-neighbour sampling repeats pixels when the frame is enlarged instead of
            // blending them.
            Assert.Equal(CanvasImageInterpolation.NearestNeighbor, Brush(fill).Interpolation);
        }
    }
}
