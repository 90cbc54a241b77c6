/*
 * Draws one styled caption into a Win2D drawing session. DrawCanvas narrows the text area, lays
 * out the text and optionally fills a background and draws a speech balloon shape. It then renders
 * the text into two offscreen targets. Those feed pixel shaders read from app package assets, a
 * stroke shader chosen by width and an inner-shadow shader, and a shadow, translate and composite
 * chain. The resulting images are drawn in a fixed order so later layers cover earlier ones.
 * Shader bytes are read once and cached in static fields shared by all calls.
 */
namespace Quavilor.VideoEditor.VideoEffects.Static {
    using Microsoft.Graphics.Canvas;
    using Microsoft.Graphics.Canvas.Effects;
    using Microsoft.Graphics.Canvas.Geometry;
    using Microsoft.Graphics.Canvas.Text;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using Windows.Foundation;
    using Windows.Graphics.Effects;
    using Windows.Storage;
    using Windows.Storage.Streams;
    using Windows.UI;
    using Quavilor.VideoEditor.Libraries.Services.Common;
    using static Quavilor.VideoEditor.Libraries.Services.Common.Commons;

    internal sealed class CaptionRenderer {
        /// <summary>
        /// Eight colors cycled by character index when hasMultipleColor is set.
        /// </summary>
        private static List<Color> multipleColors = new List<Color> {
            Color.FromArgb(255, 239, 44, 193),
            Color.FromArgb(255, 255, 65, 180),
            Color.FromArgb(255, 255, 115, 119),
            Color.FromArgb(255, 255, 171, 78),
            Color.FromArgb(255, 255, 233, 0),
            Color.FromArgb(255, 56, 213, 48),
            Color.FromArgb(255, 0, 152, 207),
            Color.FromArgb(255, 159, 151, 142)
        };

        /// <summary>
        /// One cache slot per rounded stroke width 1 to 5, filled on first use from Stroke1.bin to
        /// Stroke5.bin.
        /// </summary>
        private static byte[][] StrokeEffectBytes = new byte[5][];

        private static byte[] innershadowEffectBytes;

        public static byte[] ReadAllBytes(string filename) {
            Task<StorageFile> fileTask = Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appx:///" + filename)).AsTask();
            fileTask.Wait();
            Task<IBuffer> task = Windows.Storage.FileIO.ReadBufferAsync(fileTask.Result).AsTask();
            task.Wait();
            return task.Result.ToArray();
        }

        /// <summary>
        /// For example 90 becomes about 1.5708; the balloon arcs pass start and sweep angles
        /// through this.
        /// </summary>
        public static float DegreesToRadians(float angle) {
            return angle * (float)Math.PI / 180f;
        }

        public static void DrawCanvas(CanvasDrawingSession ds, string text, CanvasTextFormat canvasTextFormat, Rect textRect, Color textColor, Rect bgRect, bool hasBackground, Color fillColor, bool hasStroke, Color strokeColor, float strokeWidth, bool hasUnderline, bool hasStrikethrough, bool hasShadow, bool isInnerShadow, bool hasMultipleColor, Color shadowColor, float shadowDistance, int baloonStyle, Color baloonColor) {
            // Forwards with isPreview false and scale 1, so balloon sizes and padding use their
            // base values.
            DrawCanvas(ds, text, canvasTextFormat, textRect, textColor, bgRect, hasBackground, fillColor, hasStroke, strokeColor, strokeWidth, hasUnderline, hasStrikethrough, hasShadow, isInnerShadow, hasMultipleColor, shadowColor, shadowDistance, baloonStyle, baloonColor, isPreview: false, 1.0);
        }

        public static void DrawCanvas(CanvasDrawingSession ds, string text, CanvasTextFormat canvasTextFormat, Rect textRect, Color textColor, Rect bgRect, bool hasBackground, Color fillColor, bool hasStroke, Color strokeColor, float strokeWidth, bool hasUnderline, bool hasStrikethrough, bool hasShadow, bool isInnerShadow, bool hasMultipleColor, Color shadowColor, float shadowDistance, int baloonStyle, Color baloonColor, bool isPreview, double scale) {
            // Rounds and clamps the width to 1..5, so strokeIndex stays in 0..4 and one of
            // Stroke1.bin to Stroke5.bin is chosen. For example, 0.3 becomes 1 and 7.6 becomes 5.
            // Math.Round rounds halves to even, so 2.5 becomes 2.
            strokeWidth = (float)Math.Max(Math.Min(Math.Round(strokeWidth), 5.0), 1.0);
            // Takes 10 units of padding off each side at the given scale: at scale 1 a 300-wide
            // rect starts 10 further right and is 280 wide. Widths under 20 clamp to zero.
            textRect.X += 10.0 * scale;
            textRect.Width = Math.Max(0.0, textRect.Width - 20.0 * scale);
            // The layout's LayoutBounds size the background height, the balloon height and both
            // offscreen targets below.
            using (CanvasTextLayout canvasTextLayout = new CanvasTextLayout(ds, text, canvasTextFormat, (float)textRect.Width, (float)textRect.Height)) {
                Rect rect = bgRect;
                // The rect keeps bgRect's position and width but takes the height of the laid-out
                // text.
                rect.Height = canvasTextLayout.LayoutBounds.Height;
                if (hasBackground) {
                    // Outside preview, the background sits 10 units below rect.Y. In preview it
                    // hugs the text instead, starting 2 left of it and 6 wider and taller than the
                    // layout.
                    Rect backgroundRect = new Rect(rect.X, rect.Y + 10.0, rect.Width, rect.Height);
                    if (isPreview) {
                        backgroundRect = new Rect(textRect.X - 2.0, textRect.Y, canvasTextLayout.LayoutBounds.Width + 6.0, canvasTextLayout.LayoutBounds.Height + 6.0);
                    }
                    ds.FillRectangle(backgroundRect, fillColor);
                }
                // Adds the 10-unit offset, so the balloon runs from rect.Y down to the bottom of
                // the background drawn above.
                rect.Height = rect.Height + 10.0;
                // Values other than Basic and Square draw no balloon.
                switch ((BaloonStyle)baloonStyle) {
                    case BaloonStyle.Basic: {
                        // At scale 2 the corner radii are 30 across and 20 down, half the tail
                        // width is 10 and the tail height 20.
                        float cornerRadiusX = (float)Math.Round(15.0 * scale);
                        float cornerRadiusY = (float)Math.Round(10.0 * scale);
                        float tailHalfWidth = (float)Math.Round(5.0 * scale);
                        float tailHeight = (float)Math.Round(10.0 * scale);
                        using (CanvasPathBuilder userPath = new CanvasPathBuilder(ds)) {
                            // The figure starts on the left edge and goes clockwise through the
                            // top-left, top-right and bottom-right arcs. It then makes a tail
                            // pointing down at the horizontal center and closes with the
                            // bottom-left arc; the shape is filled with baloonColor.
                            userPath.BeginFigure(new Vector2((float)rect.X, (float)rect.Y + cornerRadiusY));
                            userPath.AddArc(new Vector2((float)rect.X + cornerRadiusX, (float)rect.Y + cornerRadiusY), cornerRadiusX, cornerRadiusY, DegreesToRadians(180f), DegreesToRadians(90f));
                            userPath.AddArc(new Vector2((float)rect.X + (float)rect.Width - cornerRadiusX, (float)rect.Y + cornerRadiusY), cornerRadiusX, cornerRadiusY, DegreesToRadians(270f), DegreesToRadians(90f));
                            userPath.AddArc(new Vector2((float)rect.X + (float)rect.Width - cornerRadiusX, (float)rect.Y + (float)rect.Height - cornerRadiusY), cornerRadiusX, cornerRadiusY, DegreesToRadians(0f), DegreesToRadians(90f));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width / 2f + tailHalfWidth, (float)rect.Y + (float)rect.Height));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width / 2f, (float)rect.Y + (float)rect.Height + tailHeight));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width / 2f - tailHalfWidth, (float)rect.Y + (float)rect.Height));
                            userPath.AddArc(new Vector2((float)rect.X + cornerRadiusX, (float)rect.Y + (float)rect.Height - cornerRadiusY), cornerRadiusX, cornerRadiusY, DegreesToRadians(90f), DegreesToRadians(90f));
                            userPath.EndFigure(CanvasFigureLoop.Closed);
                            using (CanvasGeometry canvasGeometry = CanvasGeometry.CreatePath(userPath)) {
                                ds.FillGeometry(canvasGeometry, baloonColor);
                            }

                            break;
                        }
                    }
                    case BaloonStyle.Square: {
                        float tailWidth = (float)Math.Round(10.0 * scale);
                        float tailHeight = (float)Math.Round(10.0 * scale);
                        using (CanvasPathBuilder userPath = new CanvasPathBuilder(ds)) {
                            // Rectangle inset by 1 on the top, left and right, with a tail whose
                            // vertical edge sits a fixed 20 units from the right while only its
                            // size scales. It is drawn as a white outline, so baloonColor is not
                            // used here.
                            userPath.BeginFigure(new Vector2((float)rect.X + 1f, (float)rect.Y + 1f));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width - 1f, (float)rect.Y + 1f));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width - 1f, (float)rect.Y + (float)rect.Height));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width - 20f, (float)rect.Y + (float)rect.Height));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width - 20f, (float)rect.Y + (float)rect.Height + tailHeight));
                            userPath.AddLine(new Vector2((float)rect.X + (float)rect.Width - 20f - tailWidth, (float)rect.Y + (float)rect.Height));
                            userPath.AddLine(new Vector2((float)rect.X + 1f, (float)rect.Y + (float)rect.Height));
                            userPath.EndFigure(CanvasFigureLoop.Closed);
                            using (CanvasGeometry canvasGeometry = CanvasGeometry.CreatePath(userPath)) {
                                ds.DrawGeometry(canvasGeometry, Colors.White);
                            }
                        }

                        break;
                    }
                }

                // Set before any drawing of the layout, so every copy of the text below carries
                // the underline and strikethrough.
                canvasTextLayout.SetUnderline(0, text.Length, hasUnderline);
                canvasTextLayout.SetStrikethrough(0, text.Length, hasStrikethrough);
                using CanvasRenderTarget strokeTarget = new CanvasRenderTarget(ds, (float)canvasTextLayout.LayoutBounds.Width + strokeWidth * 2f, (float)canvasTextLayout.LayoutBounds.Height + strokeWidth * 2f);
                using CanvasRenderTarget canvasRenderTarget = new CanvasRenderTarget(ds, (float)canvasTextLayout.LayoutBounds.Width + strokeWidth * 2f, (float)canvasTextLayout.LayoutBounds.Height + strokeWidth * 2f);
                // strokeTarget gets the text in strokeColor when there is a stroke, in textColor
                // when there is only a shadow, and is not drawn into otherwise.
                if (hasStroke) {
                    using (CanvasDrawingSession cds = strokeTarget.CreateDrawingSession()) {
                        cds.Clear(Colors.Transparent);
                        cds.DrawTextLayout(canvasTextLayout, new Vector2((float)canvasTextLayout.LayoutBounds.X + strokeWidth, (float)canvasTextLayout.LayoutBounds.Y + strokeWidth), strokeColor);
                    }
                } else if (hasShadow) {
                    using (CanvasDrawingSession cds = strokeTarget.CreateDrawingSession()) {
                        cds.Clear(Colors.Transparent);
                        cds.DrawTextLayout(canvasTextLayout, new Vector2((float)canvasTextLayout.LayoutBounds.X + strokeWidth, (float)canvasTextLayout.LayoutBounds.Y + strokeWidth), textColor);
                    }
                }
                // canvasRenderTarget gets the text in textColor only as the source for the
                // inner-shadow shader.
                if (isInnerShadow) {
                    using (CanvasDrawingSession cds = canvasRenderTarget.CreateDrawingSession()) {
                        cds.Clear(Colors.Transparent);
                        cds.DrawTextLayout(canvasTextLayout, new Vector2((float)canvasTextLayout.LayoutBounds.X + strokeWidth, (float)canvasTextLayout.LayoutBounds.Y + strokeWidth), textColor);
                    }
                }
                // The rounded width maps to index 0 to 4 and to the asset name, for example width
                // 3 reads Assets/Stroke3.bin. This load happens on every call, also when hasStroke
                // is false, so a missing asset throws even for unstroked text.
                int strokeIndex = (int)strokeWidth - 1;
                if (StrokeEffectBytes[strokeIndex] == null) {
                    StrokeEffectBytes[strokeIndex] = ReadAllBytes("Assets/Stroke" + strokeWidth + ".bin");
                }
                using var strokeEffect = new PixelShaderEffect(StrokeEffectBytes[strokeIndex]);
                strokeEffect.Source1 = strokeTarget;
                using ShadowEffect shadow = new ShadowEffect();
                // Zero blur gives a hard-edged silhouette in shadowColor, taken from the stroked
                // image when there is a stroke and from the plain text target otherwise.
                shadow.BlurAmount = 0f;
                shadow.ShadowColor = shadowColor;
                shadow.Source = (hasStroke ? ((ICanvasImage)strokeEffect) : ((ICanvasImage)strokeTarget));
                using CompositeEffect compositeEffect = new CompositeEffect();
                using Transform2DEffect transform2DEffect = new Transform2DEffect();
                transform2DEffect.Source = shadow;
                // Offsets the shadow by the same amount on both axes, for example 4 moves it 4
                // right and 4 down.
                transform2DEffect.TransformMatrix = System.Numerics.Matrix3x2.CreateTranslation(shadowDistance, shadowDistance);
                // Composite sources stack in order, so the shifted shadow lies under the unshaded
                // strokeTarget text.
                compositeEffect.Sources.Add(transform2DEffect);
                compositeEffect.Sources.Add(strokeTarget);
                // Colors are set after the offscreen targets were drawn, so they only show in the
                // final DrawTextLayout call. Character 9 gets 9 % 8 = 1, the second color.
                if (hasMultipleColor) {
                    for (int i = 0; i < text.Count(); i++) {
                        canvasTextLayout.SetColor(i, 1, multipleColors.ElementAt(i % multipleColors.Count()));
                    }
                }
                // Built only for inner shadow; it is not wrapped in using and is disposed after
                // drawing in that branch.
                PixelShaderEffect pixelShaderEffect = null;
                if (isInnerShadow) {
                    if (innershadowEffectBytes == null) {
                        innershadowEffectBytes = ReadAllBytes("Assets/InnerShadow.bin");
                    }
                    pixelShaderEffect = new PixelShaderEffect(innershadowEffectBytes);
                    pixelShaderEffect.Source1 = canvasRenderTarget;
                }
                // With a stroke, the shadow composite goes down first and the stroke shader output
                // goes on top of it.
                if (hasStroke) {
                    if (hasShadow) {
                        ds.DrawImage(compositeEffect, (float)textRect.X, (float)textRect.Y);
                    }
                    ds.DrawImage(strokeEffect, (float)textRect.X, (float)textRect.Y);
                }
                // The inner shadow image replaces the plain text, over the shadow when there is no
                // stroke to carry it. Shadow without stroke also replaces the text, because the
                // composite already holds the text in textColor.
                if (isInnerShadow) {
                    if (hasShadow && !hasStroke) {
                        ds.DrawImage(compositeEffect, (float)textRect.X, (float)textRect.Y);
                    }
                    ds.DrawImage(pixelShaderEffect, (float)textRect.X, (float)textRect.Y);
                    pixelShaderEffect.Dispose();
                } else if (hasShadow && !hasStroke) {
                    ds.DrawImage(compositeEffect, (float)textRect.X, (float)textRect.Y);
                } else {
                    // Plain text goes last, offset by strokeWidth so it lines up with the text
                    // inside the offscreen images drawn at textRect.
                    ds.DrawTextLayout(canvasTextLayout, (float)textRect.X + strokeWidth, (float)textRect.Y + strokeWidth, textColor);
                }
            }
        }
    }
}
