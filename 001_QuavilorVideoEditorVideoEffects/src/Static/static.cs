/*
 * Three Win2D video effects for the Windows media pipeline: a caption overlay, a two-line title
 * overlay, and a luminance-masking effect. Each follows the same call order. SetProperties stores
 * the configuration property set. SetEncodingProperties wraps the pipeline's Direct3D device in a
 * CanvasDevice and precomputes layout and fade keyframes from the stored properties. ProcessFrame
 * advances the animations to the input frame's time, copies the input surface onto the output
 * surface and draws on top of it. Close releases the device and any cached text resources, and any
 * exception in ProcessFrame is logged instead of being thrown back into the pipeline.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
namespace Quavilor.VideoEditor.VideoEffects.Static
{
    sealed partial class CaptionEffect : IBasicVideoEffect
    {
        /// <summary>
        /// The supported formats and memory types come from the shared Commons values, so all
        /// effects here accept the same input.
        /// </summary>
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;

        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;

        /// <summary>
        /// False because the caption fades are computed from each frame's time, so frames cannot be
        /// treated as interchangeable.
        /// </summary>
        public bool TimeIndependent => false;

        /// <summary>
        /// False because every frame writes a new output surface instead of passing the input
        /// through unchanged.
        /// </summary>
        public bool IsReadOnly => false;
        CanvasDevice canvasDevice;

        /// <summary>
        /// One entry per caption, in the order the property collection yields them. That order is
        /// also the index into captionCache.
        /// </summary>
        List<CaptionData> captionDataList;
        /// <summary>
        /// Parallel to captionDataList: slot i holds the pre-rendered bitmap of caption i, or null
        /// until it is first needed.
        /// </summary>
        CanvasBitmap[] captionCache;

        /// <summary>
        /// Besides ending the effect, this is also called from SetEncodingProperties to release the
        /// previous device, text formats and cached bitmaps before they are rebuilt.
        /// </summary>
        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();

            if (captionDataList != null)
            {
                foreach (CaptionData effectCaptionTextBO in captionDataList)
                {
                    effectCaptionTextBO.canvasTextFormat?.Dispose();
                }
            }
            if (captionCache != null)
            {
                foreach (CanvasBitmap bitmap in captionCache)
                {
                    bitmap?.Dispose();
                }
            }
        }

        /// <summary>
        /// Only stores the set. It is read in SetEncodingProperties, so it must be called before
        /// that method for captions to appear.
        /// </summary>
        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
            properties = configuration;
        }
        public void DiscardQueuedFrames()
        {
        }
        Windows.Foundation.Collections.IPropertySet properties;
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, Windows.Graphics.DirectX.Direct3D11.IDirect3DDevice device)
        {
            // With no property set, the method returns before Close runs, so the device, list and
            // cache from any earlier call stay as they were.
            if (properties == null)
            {
                return;
            }

            // The caption list, the device and the cache are all rebuilt here, after the previous
            // ones are released. ProcessFrame and Close depend on these fields.
            Close(MediaEffectClosedReason.Done);
            captionDataList = new List<CaptionData>();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            CaptionEffectPropertiesCollection captionEffectPropertiesCollectionBO = new CaptionEffectPropertiesCollection();
            ((IEffectProperties)captionEffectPropertiesCollectionBO).PropertySet = properties;

            // The full frame in pixels. It is used both for caption placement and, in
            // ProcessFrame, as the area the input frame is copied into.
            canvasRect = new Rect(0, 0, encodingProperties.Width, encodingProperties.Height);

            foreach (CaptionEffectProperties captionEffectProperties in captionEffectPropertiesCollectionBO.Collection)
            {
                var data = new CaptionData();
                data.captionText = captionEffectProperties.Text;
                // The scale depends only on the frame size. It multiplies the padding and the font
                // size, so captions keep their proportion to the frame at any resolution.
                double encodingScale = this.GetEncodingScale(encodingProperties);

                Point relativePosition = captionEffectProperties.RelativePosition;

                // The position is relative to the frame. At 1920x1080 with RelativePosition (0.1,
                // 0.8), the rectangle starts at X = 192, Y = 864.
                data.textRect = new Rect()
                {
                    X = canvasRect.Width * relativePosition.X,
                    Y = canvasRect.Height * relativePosition.Y
                };
                data.textRect.Width = canvasRect.Width * captionEffectProperties.RelativeWidth;
                // The height runs from the caption's top edge to the bottom of the frame, so text
                // may wrap downward into all remaining space.
                data.textRect.Height = canvasRect.Height - data.textRect.Y;

                // 20 units of padding, scaled by the encoding scale.
                data.padding = 20 * encodingScale;

                data.textRect.X += data.padding;
                data.textRect.Y += data.padding;
                // Padding moves the top-left corner inward and shrinks each dimension by twice the
                // padding. With a scale of 1, RelativeWidth 0.5 and the position above: X = 212, Y
                // = 884, Width = 960 - 40 = 920, Height = 216 - 40 = 176.
                data.textRect.Width -= Math.Max(0, data.padding * 2);
                data.textRect.Height -= Math.Max(0, data.padding * 2);

                // The background rectangle shares the text rectangle's left, top and width, but
                // starts with zero height.
                data.bgRect = new Rect(data.textRect.X, data.textRect.Y, data.textRect.Width, 0);

                // The font size is multiplied by the same encoding scale as the padding. Text is
                // wrapped and anchored top-left inside textRect.
                data.canvasTextFormat = new CanvasTextFormat()
                {
                    FontFamily = captionEffectProperties.FontFamily,
                    FontSize = captionEffectProperties.FontSize * (float)encodingScale,
                    FontWeight = captionEffectProperties.FontWeight,
                    FontStyle = captionEffectProperties.FontStyle,
                    WordWrapping = CanvasWordWrapping.Wrap,
                    HorizontalAlignment = CanvasHorizontalAlignment.Left,
                    VerticalAlignment = CanvasVerticalAlignment.Top
                };

                data.foregroundColor = captionEffectProperties.ForegroundColor;
                data.backgroundColor = captionEffectProperties.BackgroundColor;
                // Only a color exactly equal to Colors.Transparent turns the background off. Any
                // other fully transparent ARGB value still counts as having a background.
                data.hasBackground = data.backgroundColor != Windows.UI.Colors.Transparent;

                data.HasStroke = captionEffectProperties.HasStroke;
                data.StrokeColor = captionEffectProperties.StrokeColor;
                data.StrokeWidth = captionEffectProperties.StrokeWidth;
                data.HasUnderline = captionEffectProperties.HasUnderline;
                data.HasStrikethrough = captionEffectProperties.HasStrikethrough;
                data.HasShadow = captionEffectProperties.HasShadow;
                data.IsInnerShadow = captionEffectProperties.IsInnerShadow;
                data.HasMultipleColor = captionEffectProperties.HasMultipleColor;
                data.ShadowColor = captionEffectProperties.ShadowColor;
                data.ShadowDistance = captionEffectProperties.ShadowDistance;
                data.ShadowOpacity = captionEffectProperties.ShadowOpacity;
                data.BaloonStyle = captionEffectProperties.BaloonStyle;
                data.BaloonColor = captionEffectProperties.BaloonColor;

                var clipStart = captionEffectProperties.ClipStart;
                var clipDuration = captionEffectProperties.ClipDuration;
                var delay = captionEffectProperties.Delay;
                // Each caption fades in over 0.5 s, stays fully opaque for 2 s, then fades out
                // over 0.5 s.
                var fade = TimeSpan.FromSeconds(0.5);
                var show = TimeSpan.FromSeconds(2);

                var keyframe = TimeSpan.Zero;

                // The container is given the clip's start. The keyframes below are offsets counted
                // from zero.
                data.animationContainer = new AnimatedPropertyCollection(clipStart);

                // The callback captures this iteration's data, so each animation writes only its
                // own caption's textAlpha.
                var anim = new FloatAnimatedProperty((value) =>
                {
                    data.textAlpha = value;
                });

                anim.AddKeyFrame(keyframe, 0);
                // With a delay, an extra zero keyframe holds the caption invisible until the delay
                // ends. With Delay = 1 s the keyframes are 0 s→0, 1 s→0, 1.5 s→255, 3.5 s→255 and
                // 4 s→0. Without a delay they are 0, 0.5, 2.5 and 3 s.
                if (delay > TimeSpan.Zero)
                {
                    keyframe += delay;
                    anim.AddKeyFrame(keyframe, 0);
                }
                keyframe += fade;
                anim.AddKeyFrame(keyframe, 255);
                keyframe += show;
                anim.AddKeyFrame(keyframe, 255);
                keyframe += fade;
                anim.AddKeyFrame(keyframe, 0);
                // When the clip lasts longer than the fade-out, a final zero keyframe at
                // ClipDuration keeps alpha at 0 until the end. For example, with the 4 s timeline
                // above and a 10 s clip, there is one more keyframe at 10 s.
                if (clipDuration > keyframe)
                {
                    anim.AddKeyFrame(clipDuration, 0);
                }
                data.animationContainer.Add(anim);
                captionDataList.Add(data);
            }

            // A fresh array of nulls, so every caption is rendered again on first use after the
            // layout or device changes.
            captionCache = new CanvasBitmap[captionDataList.Count];
        }

        /// <summary>
        /// Runs once per video frame. The animations must be advanced before drawing so each
        /// textAlpha matches this frame's time.
        /// </summary>
        public void ProcessFrame(ProcessVideoFrameContext context)
        {

            try
            {
                // If the early return in SetEncodingProperties left captionDataList null, the loop
                // throws here and the frame ends in the catch handler below.
                foreach (CaptionData effectCaptionTextBO in captionDataList)
                {
                    effectCaptionTextBO.animationContainer.ProcessFrame(context.InputFrame);
                }

                // The input and output Direct3D surfaces are wrapped as Win2D objects on the same
                // device, and all of them are disposed when the frame ends.
                using (var inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface))
                using (var rendertarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (var brush = new Microsoft.Graphics.Canvas.Brushes.CanvasImageBrush(canvasDevice, inputBitmap))
                using (var drawingSession = rendertarget.CreateDrawingSession())
                {
                    // Filling the full frame rectangle with an image brush over the input bitmap
                    // copies the video into the output before any caption is drawn.
                    drawingSession.FillRectangle(this.canvasRect, brush);

                    // Advances once per caption, visible or not, so it always points at the cache
                    // slot of the current caption.
                    int captionCacheIndex = 0;

                    using (var spriteBatch = drawingSession.CreateSpriteBatch())
                    {
                        foreach (CaptionData effectCaptionTextBO in captionDataList)
                        {
                            // At zero alpha the caption is neither rendered nor drawn. A caption
                            // that never becomes visible never gets a cache entry.
                            if (effectCaptionTextBO.textAlpha > 0)
                            {
                                // A caption's text and style do not change between
                                // SetEncodingProperties calls. Each caption is therefore rendered
                                // once, on its first visible frame, and reused afterwards.
                                if (captionCache[captionCacheIndex] == null)
                                {
                                    // The bitmap is exactly the size of the text rectangle. At 96
                                    // DPI, device-independent units equal pixels, so its size
                                    // matches the frame coordinates.
                                    var renderTargetNative = new CanvasRenderTarget(canvasDevice,
                                        (float)effectCaptionTextBO.textRect.Width,
                                        (float)effectCaptionTextBO.textRect.Height,
                                        96);
                                    using (var drawingSessionNative = renderTargetNative.CreateDrawingSession())
                                    {
                                        // Inside its own bitmap the caption is drawn at the
                                        // origin. Its frame position is applied only when the
                                        // sprite is placed.
                                        CaptionRenderer.DrawCanvas(
                                            drawingSessionNative,
                                            effectCaptionTextBO.captionText,
                                            effectCaptionTextBO.canvasTextFormat,
                                            new Rect(0, 0, effectCaptionTextBO.textRect.Width, effectCaptionTextBO.textRect.Height),
                                            effectCaptionTextBO.foregroundColor,
                                            new Rect(
                                                0,
                                                0,
                                                effectCaptionTextBO.bgRect.Width,
                                                effectCaptionTextBO.bgRect.Height),
                                            effectCaptionTextBO.hasBackground,
                                            effectCaptionTextBO.backgroundColor,
                                            effectCaptionTextBO.HasStroke,
                                            effectCaptionTextBO.StrokeColor,
                                            effectCaptionTextBO.StrokeWidth,
                                            effectCaptionTextBO.HasUnderline,
                                            effectCaptionTextBO.HasStrikethrough,
                                            effectCaptionTextBO.HasShadow,
                                            effectCaptionTextBO.IsInnerShadow,
                                            effectCaptionTextBO.HasMultipleColor,
                                            effectCaptionTextBO.ShadowColor,
                                            effectCaptionTextBO.ShadowDistance,
                                            (int)effectCaptionTextBO.BaloonStyle,
                                            effectCaptionTextBO.BaloonColor
                                        );
                                    }
                                    captionCache[captionCacheIndex] = renderTargetNative;
                                }
                                // The cached bitmap is placed at textRect's top-left corner. The
                                // animation's 0–255 value is scaled into the sprite tint's alpha
                                // channel, so 255 draws the caption fully opaque.
                                spriteBatch.Draw(
                                    captionCache[captionCacheIndex],
                                    new System.Numerics.Vector2((float)effectCaptionTextBO.textRect.X, (float)effectCaptionTextBO.textRect.Y),
                                    new System.Numerics.Vector4(1, 1, 1, effectCaptionTextBO.textAlpha / 255)
                                );
                            }
                            captionCacheIndex++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one caused by a null list or a lost device, is logged
                // with the full exception text. No exception reaches the media pipeline.
                Logger.Log(String.Format("caption effect exception: {0}", ex.ToString()), Category.Error);
            }
        }

        /// <summary>
        /// Returns the color's RGB with alpha rounded up to a byte, so 127.2 becomes 128.
        /// </summary>
        Windows.UI.Color SetTransparency(float alpha, Windows.UI.Color color)
        {
            return Windows.UI.Color.FromArgb((byte)Math.Ceiling(alpha), color.R, color.G, color.B);
        }

        /// <summary>
        /// Chooses a reference size from the frame's aspect ratio and returns how many times larger
        /// the frame is than that reference.
        /// </summary>
        double GetEncodingScale(VideoEncodingProperties encodingProperties)
        {
            Tuple<float, float> widthHeight = LocalSettings.p16_9;
            float ratio = (float)encodingProperties.Width / (float)encodingProperties.Height;
            // The float comparison is exact. Sizes whose width-to-height ratio is exactly 4:3,
            // 3:4, 1:2 or 2:1 match their branch, because each division rounds to the same float.
            // A size like 1366x768 falls through to the 16:9 reference.
            if (ratio == 4f / 3f || ratio == 3f / 4f)
            {
                widthHeight = LocalSettings.p4_3;
            }
            else if (ratio == 1f / 2f || ratio == 2f)
            {
                widthHeight = LocalSettings.p2_1;
            }
            // The larger of the width ratio and the height ratio is used. A frame that is
            // relatively wider than the reference is scaled by its width, and a taller one by its
            // height.
            return (float)Math.Max(encodingProperties.Width / widthHeight.Item1, encodingProperties.Height / widthHeight.Item2);
        }
    }
    sealed partial class TitleTextEffect : IBasicVideoEffect
    {
        /// <summary>
        /// Uses the same shared format and memory lists as the caption effect.
        /// </summary>
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;

        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;

        public bool TimeIndependent => false;

        public bool IsReadOnly => false;

        CanvasDevice canvasDevice;
        VideoEncodingProperties encodingProperties;
        string mainText = string.Empty;
        string subText = string.Empty;

        /// <summary>
        /// The current text alpha on a 0–255 scale, written by the fade animation each frame.
        /// </summary>
        float textOpacity = 255;
        CanvasStrokeStyle stroke;
        AnimatedPropertyCollection animationContainer;

        /// <summary>
        /// These formats are created once and changed in place on every SetEncodingProperties call.
        /// </summary>
        CanvasTextFormat mainTextFormat = new CanvasTextFormat();
        CanvasTextFormat subTextFormat = new CanvasTextFormat();
        TitleTextEffectProperties effectProperties = new TitleTextEffectProperties();

        /// <summary>
        /// White text with a black outline is the starting point. SetEncodingProperties then
        /// replaces the text color from the properties, while the outline color stays black.
        /// </summary>
        public TitleTextEffect()
        {
            textColor = Windows.UI.Colors.White;
            outlineColor = Windows.UI.Colors.Black;
        }

        /// <summary>
        /// Only the device is released here. The text formats live as long as the effect object.
        /// </summary>
        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
            properties = configuration;
        }
        public void DiscardQueuedFrames()
        {
        }
        Windows.Foundation.Collections.IPropertySet properties;
        /// <summary>
        /// Stores the frame size, replaces the Win2D device and recomputes the fonts, layout
        /// rectangles and fade keyframes.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;

            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            // Without a property set, effectProperties keeps whatever values it already holds,
            // from a previous call or from its construction.
            if (properties != null)
            {
                ((IEffectProperties)effectProperties).PropertySet = properties;
            }

            this.canvasRect.Width = encodingProperties.Width;
            this.canvasRect.Height = encodingProperties.Height;

            
            // The scale is the frame height divided by a reference height: 480 for 4:3 and 3:4
            // frames, otherwise 360. A 1920x1080 frame gives 3, a 960x720 frame gives 1.5, and a
            // 720x960 portrait frame gives 2.
            float encodingScale = 1;
            float ratio = ((float)encodingProperties.Width / (float)encodingProperties.Height);
            if (ratio == 4f / 3f || ratio == 3f / 4f)
            {
                encodingScale = (float)canvasRect.Height / 480;
            }
            else
            {
                encodingScale = (float)canvasRect.Height / 360;
            }

            textColor = effectProperties.ForegroundColor;
            mainText = effectProperties.MainText;

            // The main title is centered and bottom-aligned, so its last line sits against the
            // bottom of mainTextRect.
            mainTextFormat.FontFamily = effectProperties.FontFamily;
            mainTextFormat.FontSize = effectProperties.FontSize * encodingScale;
            mainTextFormat.WordWrapping = CanvasWordWrapping.Wrap;
            mainTextFormat.HorizontalAlignment = CanvasHorizontalAlignment.Center;
            mainTextFormat.VerticalAlignment = CanvasVerticalAlignment.Bottom;
            if (effectProperties.IsBold == true)
            {
                mainTextFormat.FontWeight = Windows.UI.Text.FontWeights.Bold;
            }

            // The main area covers the top part of the frame, with 30 scaled units of margin on
            // each side. At 1920x1080 and scale 3 it is about 568.4 high, X = 90 and Width = 1920
            // - 180 = 1740.
            mainTextRect.Width = this.canvasRect.Width;
            mainTextRect.Height = this.canvasRect.Height / 1.9;
            mainTextRect.X = 30 * encodingScale;
            mainTextRect.Width -= 2 * mainTextRect.X;

            subText = effectProperties.SubText;
            // The subtitle always uses Segoe UI with its own scaled size, centered and
            // top-aligned.
            subTextFormat.FontFamily = "Segoe UI";
            subTextFormat.FontSize = effectProperties.SubFontSize * encodingScale;
            subTextFormat.WordWrapping = CanvasWordWrapping.Wrap;
            subTextFormat.HorizontalAlignment = CanvasHorizontalAlignment.Center;
            subTextFormat.VerticalAlignment = CanvasVerticalAlignment.Top;

            // The subtitle area starts where the main area ends and fills the rest of the frame
            // with the same side margins. At 1080 high it starts at Y ≈ 568.4 and is about 511.6
            // high, so the two lines meet near 53% of the height.
            subTextRect.Width = this.canvasRect.Width;
            subTextRect.Height = this.canvasRect.Height - mainTextRect.Height;
            subTextRect.Y = mainTextRect.Height;
            subTextRect.X = 30 * encodingScale;
            subTextRect.Width -= 2 * subTextRect.X;

            stroke = new CanvasStrokeStyle()
            {
                DashStyle = CanvasDashStyle.Solid
            };

            // The fade is built from absolute property times. For example, with Start 0 s,
            // TextShow 1 s, fade 0.5 s, TextHide 4 s and Duration 6 s, the title is hidden until 1
            // s, fully opaque from 1.5 s, fading from 4 s and gone at 4.5 s, then stays hidden
            // until 6 s.
            this.animationContainer = new AnimatedPropertyCollection(effectProperties.Start);

            var anim = new FloatAnimatedProperty((value) =>
            {
                textOpacity = value;
            });
            anim.AddKeyFrame(effectProperties.Start, 0);
            anim.AddKeyFrame(effectProperties.TextShow, 0);
            anim.AddKeyFrame(effectProperties.TextShow + effectProperties.TextFadeDuration, 255);

            anim.AddKeyFrame(effectProperties.TextHide, 255);
            anim.AddKeyFrame(effectProperties.TextHide + effectProperties.TextFadeDuration, 0);

            anim.AddKeyFrame(effectProperties.Duration, 0);
            this.animationContainer.Add(anim);
        }

        /// <summary>
        /// Runs once per frame: it advances the fade, copies the input frame, then draws both text
        /// blocks with an outline when they are visible.
        /// </summary>
        public void ProcessFrame(ProcessVideoFrameContext context)
        {

            try
            {
                animationContainer.ProcessFrame(context.InputFrame);

                using (var inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface))
                using (var rendertarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (var brush = new Microsoft.Graphics.Canvas.Brushes.CanvasImageBrush(canvasDevice, inputBitmap))
                using (var drawingSession = rendertarget.CreateDrawingSession())
                {
                    // Clearing first means any part of the output not covered by the brush fill
                    // holds transparent pixels rather than whatever the surface held before.
                    drawingSession.Clear(Windows.UI.Colors.Transparent);
                    // The input frame is copied to the output through the image brush, so the
                    // title is drawn over the video.
                    drawingSession.FillRectangle(this.canvasRect, brush);

                    // At zero opacity no text layouts are built at all.
                    if (textOpacity > 0)
                    {
                        // The byte cast truncates, so an opacity of 127.9 gives alpha 127. Text
                        // and outline fade together because they share this alpha.
                        Windows.UI.Color fadedTextColor = Windows.UI.Color.FromArgb((byte)textOpacity, textColor.R, textColor.G, textColor.B);
                        Windows.UI.Color fadedOutlineColor = Windows.UI.Color.FromArgb((byte)textOpacity, outlineColor.R, outlineColor.G, outlineColor.B);

                        // The layout is built for each frame with the drawing session's device. It
                        // is drawn eight times, one pixel off in every direction, to form the
                        // outline, and then once in the text color.
                        using (var mainTextLayout = new CanvasTextLayout(drawingSession, this.mainText, mainTextFormat, (float)mainTextRect.Width, (float)mainTextRect.Height))
                        {
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X - 1, (float)this.mainTextRect.Y - 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X + 1, (float)this.mainTextRect.Y + 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X + 1, (float)this.mainTextRect.Y - 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X - 1, (float)this.mainTextRect.Y + 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X, (float)this.mainTextRect.Y - 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X, (float)this.mainTextRect.Y + 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X + 1, (float)this.mainTextRect.Y, fadedOutlineColor);
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X - 1, (float)this.mainTextRect.Y, fadedOutlineColor);

                            // The fill must be drawn after the eight outline passes so it lands on
                            // top, leaving only a one-pixel outline ring around each glyph.
                            drawingSession.DrawTextLayout(mainTextLayout, (float)this.mainTextRect.X, (float)this.mainTextRect.Y, fadedTextColor);
                        }
                        // The subtitle uses the same eight-offset outline. The order of the
                        // outline passes does not matter, because they all share one color.
                        using (var subTextLayout = new CanvasTextLayout(drawingSession, this.subText, subTextFormat, (float)subTextRect.Width, (float)subTextRect.Height))
                        {
                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X, (float)this.subTextRect.Y + 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X, (float)this.subTextRect.Y - 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X + 1, (float)this.subTextRect.Y, fadedOutlineColor);
                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X - 1, (float)this.subTextRect.Y, fadedOutlineColor);

                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X + 1, (float)this.subTextRect.Y + 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X - 1, (float)this.subTextRect.Y - 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X + 1, (float)this.subTextRect.Y - 1, fadedOutlineColor);
                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X - 1, (float)this.subTextRect.Y + 1, fadedOutlineColor);

                            drawingSession.DrawTextLayout(subTextLayout, (float)this.subTextRect.X, (float)this.subTextRect.Y, fadedTextColor);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception text instead of being thrown back into
                // the pipeline.
                Logger.Log(String.Format("title text effect exception: {0}", ex.ToString()), Category.Error);
            }
        }
    }
    /// <summary>
    /// Multiplies each frame by a mask built from its own luminance, so darker areas are dimmed or
    /// made transparent and brighter areas are kept.
    /// </summary>
    sealed class GrayscaleEffect2 : IBasicVideoEffect
    {
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;

        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;

        public bool TimeIndependent => false;

        public bool IsReadOnly => false;

        CanvasDevice canvasDevice;
        VideoEncodingProperties encodingProperties;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
            properties = configuration;
        }
        public void DiscardQueuedFrames()
        {
        }
        Windows.Foundation.Collections.IPropertySet properties;
        /// <summary>
        /// No properties are read. Only the frame size and a device built from the pipeline's
        /// Direct3D device are stored.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {

            try
            {

                using (var inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface))
                using (var rendertarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                {
                    using (var drawingSession = rendertarget.CreateDrawingSession())
                    {
                        // The output is cleared to transparent because the effect result is drawn
                        // over it rather than copied in.
                        drawingSession.Clear(Windows.UI.Colors.Transparent);

                        // Turns the frame into black pixels whose alpha is the pixel's luminance.
                        using var blackAndWhiteEffect = new LuminanceToAlphaEffect()
                        {
                            Source = inputBitmap,
                        };

                        // Each channel becomes slope × input + offset. RGB goes from 0 to 0.2 × 0
                        // + 1 = 1 (white), and alpha doubles, so a luminance of 0.25 gives alpha
                        // 0.5.
                        using var adjustEffect = new LinearTransferEffect()
                        {
                            Source = blackAndWhiteEffect,
                            RedOffset = 1,
                            GreenOffset = 1,
                            BlueOffset = 1,
                            RedSlope = 0.2f,
                            GreenSlope = 0.2f,
                            BlueSlope = 0.2f,
                            AlphaSlope = 2
                        };

                        // With its coefficients left at their defaults, the arithmetic composite
                        // multiplies the two sources. The input frame is scaled by the
                        // doubled-luminance mask built above.
                        using var finalEffect = new ArithmeticCompositeEffect
                        {
                            Source1 = adjustEffect,
                            Source2 = inputBitmap
                        };

                        // The graph is only evaluated here. The using declarations dispose the
                        // three effects when the drawing-session block ends.
                        drawingSession.DrawImage(finalEffect);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception text, and the output frame is left
                // however far drawing got.
                Logger.Log(String.Format("grayscale effect exception: {0}", ex.ToString()), Category.Error);
            }
        }
    }
}
