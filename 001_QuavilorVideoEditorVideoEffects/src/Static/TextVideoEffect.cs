/*
 * Draws an outlined text caption over each video frame and removes it once a set duration has
 * passed. SetProperties must be called before SetEncodingProperties, which binds the stored
 * property set to the text settings. SetEncodingProperties also scales the font, margin and layout
 * box to the frame size and builds a fade animation whose callback writes textOpacity.
 * ProcessFrame advances that animation with the input frame, copies the input into the output
 * through an image brush, and then draws the text's outline and fill while opacity is above zero.
 */
using System;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.UI;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed partial class TextVideoEffect : IBasicVideoEffect
    {

        // This effect's properties.
        private IPropertySet properties = null;
        // It's useful to hold on to the CanvasDevice, because it's expensive to create.
        private CanvasDevice canvasDevice = null;
        private VideoEncodingProperties encodingProperties;
        /// <summary>
        /// Created in SetEncodingProperties. ProcessFrame calls into it, so a frame processed
        /// before that call throws and the exception is only logged.
        /// </summary>
        private AnimatedPropertyCollection animationContainer;
        /// <summary>
        /// Reference frame height that the font size and margin are designed for: 960 for 4:3 or
        /// 3:4 frames, 720 otherwise.
        /// </summary>
        private double baseHeight;
        private CanvasStrokeStyle stroke;


        // State variables.
        private float textOpacity = 1.0f;
        private string text = string.Empty;
        private CanvasTextFormat canvasTextFormat = new CanvasTextFormat();
        TextEffectProperties textEffectProperties = new TextEffectProperties();

        // Property describing the encoding type the effect supports
        public System.Collections.Generic.IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get { return Commons.SupportedEncodingProperties; } }

        public MediaMemoryTypes SupportedMemoryTypes { get { return Commons.SupportedMemoryTypes; } }

        public bool TimeIndependent { get { return false; } }

        public bool IsReadOnly { get { return false; } }

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        public void SetProperties(IPropertySet configuration)
        {
            this.properties = configuration;
        }


        /// <summary>
        /// Used when the effect is disabled . In our case we offload the effect to the GPU, so this doesn't apply.
        /// </summary>
        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            // Without a stored property set, the text settings keep their own defaults.
            if (this.properties != null)
            {
                ((IEffectProperties)this.textEffectProperties).PropertySet = this.properties;
            }

            canvasRect.Width = this.encodingProperties.Width;
            canvasRect.Height = this.encodingProperties.Height;
            
            var aspectRatio = (float)this.encodingProperties.Width / (float)this.encodingProperties.Height;
            // The ratio is compared exactly as floats. A 640x480 frame gives 4/3 and takes 960,
            // while 1280x720 gives about 1.78 and takes 720.
            if (aspectRatio == 4.0f / 3.0f || aspectRatio == 0.75f)
            {
                baseHeight = 960;
            }
            else
            {
                baseHeight = 720;
            }
            // The frame's height relative to the base height: 480 / 960 = 0.5 for 640x480, and 720
            // / 720 = 1 for 1280x720.
            var scale = (float)(canvasRect.Height / baseHeight);

            this.text = this.textEffectProperties.Text;
            this.textColor = this.textEffectProperties.ForegroundColor;
            this.outlineColor = this.textEffectProperties.OutlineColor;


            // This gives a margin of 10 pixels at scale 0.5 and 20 pixels at scale 1.
            var textMargin = 20.0f * scale;

            // The relative position and width are fractions of the frame. For 1280x720 with x 0.1,
            // y 0.8 and width 0.5, the box is X 148, Y 596 and width 620, with height 720 - 596 -
            // 20 = 104, so it ends one margin above the bottom edge.
            this.textRect.X = canvasRect.Width * this.textEffectProperties.xRelativePos + textMargin;
            this.textRect.Y = canvasRect.Height * this.textEffectProperties.yRelativePos + textMargin;
            this.textRect.Width = canvasRect.Width * this.textEffectProperties.RelativeWidth - textMargin;
            this.textRect.Height = canvasRect.Height - this.textRect.Y - textMargin;

            this.canvasTextFormat.FontFamily = this.textEffectProperties.FontFamily;
            // A font size of 36 becomes 18 at scale 0.5, so the text keeps the same share of the
            // frame.
            this.canvasTextFormat.FontSize = this.textEffectProperties.FontSize * scale;
            this.canvasTextFormat.WordWrapping = CanvasWordWrapping.Wrap;
            this.canvasTextFormat.HorizontalAlignment = CanvasHorizontalAlignment.Left;
            this.canvasTextFormat.VerticalAlignment = CanvasVerticalAlignment.Top;
            this.stroke = new CanvasStrokeStyle
            {
                DashStyle = CanvasDashStyle.Solid

            };

            // Animation for this example is very simple. Just fade-out after some time.
            this.animationContainer = new AnimatedPropertyCollection(this.textEffectProperties.Start);
            // The callback stores each interpolated value in textOpacity, which ProcessFrame
            // reads.
            var fadeAnimation = new FloatAnimatedProperty(value => { this.textOpacity = value; });

            fadeAnimation.AddKeyFrame(TimeSpan.Zero, 1.0f);
            fadeAnimation.AddKeyFrame(this.textEffectProperties.Duration, 1.0f);
            // Opacity stays at 1 from zero until Duration, then falls to 0 over the next 0.1
            // seconds. After that the text is no longer drawn.
            fadeAnimation.AddKeyFrame(this.textEffectProperties.Duration + TimeSpan.FromSeconds(.1), 0.0f);

            this.animationContainer.Add(fadeAnimation);
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Must run before drawing, so textOpacity matches this frame's time.
                this.animationContainer.ProcessFrame(context.InputFrame);

                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                
                using (var imageBrush = new CanvasImageBrush(this.canvasDevice, inputBitmap))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {

                    // Fills the full frame rectangle with a brush made from the input image. This
                    // copies the input frame into the output, so the text lands on the current
                    // video frame rather than on the old output.
                    ds.FillRectangle(canvasRect, imageBrush);
                    if (textOpacity > 0.0f)
                    {
                        // The layout wraps the text within the box's width and height. Its using
                        // declaration disposes it at the end of the if block.
                        using var textLayout = new CanvasTextLayout(ds, this.text, this.canvasTextFormat, (float)textRect.Width, (float)textRect.Height);

                        using CanvasGeometry textGeometry = CanvasGeometry.CreateText(textLayout);
                        // The outline is stroked 1 pixel wide along the glyph geometry before the
                        // fill, so the fill drawn next covers the inner side of the stroke.
                        ds.DrawGeometry(textGeometry, (float)textRect.X, (float)textRect.Y, outlineColor, 1.0f, this.stroke);
                        ds.DrawTextLayout(textLayout, (float)textRect.X, (float)textRect.Y, textColor);
                    }            
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the method name and swallows it, so a failure on one
                // frame does not stop later frames.
                Logger.Log(string.Format("text effect exception: {0}", ex.ToString()), Category.Exception, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }


        }


    }

    
}
