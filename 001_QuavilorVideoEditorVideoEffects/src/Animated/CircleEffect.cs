/*
 * Reveals or hides the input video through an animated circle: pixels inside the circle show the
 * frame, and everything outside is cleared to transparent. SetEncodingProperties must run after
 * SetProperties and before any frame, because it applies the configuration, creates the Win2D
 * device and registers a cubic ease-in-out animation of the radius. On each frame, the animation
 * container is advanced first, and its callback writes radiusAnimated. A circle of that radius is
 * then filled at the configured anchor with a brush made from the input frame.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Windows.UI;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;

namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    public sealed class CircleEffect : IBasicVideoEffect
    {
        #region private variables
        /// <summary>
        /// Current circle radius. Only the animation callback registered in SetEncodingProperties
        /// writes it, and ProcessFrame reads it when drawing.
        /// </summary>
        private float radiusAnimated;
        /// <summary>
        /// Starts with default values and reflects the caller's configuration only after
        /// SetEncodingProperties attaches the stored property set to it.
        /// </summary>
        private CircleEffectProperties circleEffectProperties = new CircleEffectProperties();
        private IPropertySet properties;
        private AnimatedPropertyCollection animationContainer;
        #endregion

        #region private readonly variables
        private CanvasDevice canvasDevice;
        private VideoEncodingProperties encodingProperties;
        #endregion

        #region IBasicVideoEffect Members        
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties
        {
            get
            {
                return Commons.SupportedEncodingProperties;
            }
        }
        public MediaMemoryTypes SupportedMemoryTypes
        {
            get
            {
                return Commons.SupportedMemoryTypes;
            }
        }
        public bool TimeIndependent
        {
            get
            {
                return false;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public void Close(MediaEffectClosedReason reason)
        {
            this.canvasDevice?.Dispose();
        }
        public void SetProperties(IPropertySet configuration)
        {
            this.properties = configuration;
        }
        public void DiscardQueuedFrames()
        {
        }
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // Any device from an earlier call is disposed before a new one is made for the given
            // Direct3D device, so repeated format changes do not keep old devices.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            if (this.properties != null)
            {
                ((IEffectProperties)this.circleEffectProperties).PropertySet = this.properties;
            }
            // A new container replaces any earlier one, so the radius animation is not registered
            // twice when this method runs again.
            this.animationContainer = new AnimatedPropertyCollection(circleEffectProperties.StartTime);

            float radius = 0;
            var position = this.circleEffectProperties.Position;
            uint height = this.circleEffectProperties.ImageHeight;
            uint width = this.circleEffectProperties.ImageWidth;
            if (position == CircleEffectProperties.CirclePosition.Center || position == CircleEffectProperties.CirclePosition.CenterScaleIn)
            {
                // Centered circle: the radius is half the diagonal, which is enough to reach every
                // corner from the middle. The halves use unsigned integer division, so an odd size
                // drops half a pixel. For 1280x720 this gives sqrt(640² + 360²) ≈ 734.3.
                radius = (float)Math.Sqrt((height / 2) * (height / 2) + (width / 2) * (width / 2));
            }
            else
            {
                // Corner-anchored circle: the radius is the full diagonal, so a circle centered on
                // one corner reaches the opposite one. For 1280x720 this gives sqrt(1280² + 720²)
                // ≈ 1468.6.
                radius = (float)Math.Sqrt((height * height) + (width * width));
            }
            // The plain positions grow from 0 to the full radius and reveal the frame. Every other
            // position, including each ScaleIn variant, runs the same curve in reverse and shrinks
            // to nothing.
            if (position == CircleEffectProperties.CirclePosition.Center || position == CircleEffectProperties.CirclePosition.LeftUp
                || position == CircleEffectProperties.CirclePosition.LeftDown || position == CircleEffectProperties.CirclePosition.RightUp
                || position == CircleEffectProperties.CirclePosition.RightDown)
            {
                this.animationContainer.Add(new FloatAnimatedProperty(0, radius, this.circleEffectProperties.Duration, Easings.CubicEaseInOut, (value) => this.radiusAnimated = value));
            }
            else
            {
                this.animationContainer.Add(new FloatAnimatedProperty(radius, 0, this.circleEffectProperties.Duration, Easings.CubicEaseInOut, (value) => this.radiusAnimated = value));
            }
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Must come before drawing so that radiusAnimated holds the value for this frame's
                // time.
                this.animationContainer.ProcessFrame(context.InputFrame);

                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasImageBrush brush = new CanvasImageBrush(this.canvasDevice, inputBitmap))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    var position = this.circleEffectProperties.Position;

                    // Clearing first leaves everything outside the circle transparent. A position
                    // that matches no case below leaves the whole frame transparent.
                    ds.Clear(Colors.Transparent);

                    switch (position)
                    {
                        case CircleEffectProperties.CirclePosition.Center:
                        case CircleEffectProperties.CirclePosition.CenterScaleIn:
                            ds.FillCircle(new Vector2(((float)this.circleEffectProperties.ImageWidth) / 2F, ((float)this.circleEffectProperties.ImageHeight) / 2), this.radiusAnimated, brush);
                            break;
                        case CircleEffectProperties.CirclePosition.LeftUp:
                        case CircleEffectProperties.CirclePosition.LeftUpScaleIn:
                            ds.FillCircle(new Vector2(0, 0), this.radiusAnimated, brush);
                            break;
                        case CircleEffectProperties.CirclePosition.RightUp:
                        case CircleEffectProperties.CirclePosition.RightUpScaleIn:
                            // Corner anchors use ImageWidth and ImageHeight from the properties
                            // rather than the encoding size, so the circle sits on the frame
                            // corner only when the two match.
                            ds.FillCircle(new Vector2(this.circleEffectProperties.ImageWidth, 0), this.radiusAnimated, brush);
                            break;
                        case CircleEffectProperties.CirclePosition.LeftDown:
                        case CircleEffectProperties.CirclePosition.LeftDownScaleIn:
                            ds.FillCircle(new Vector2(0, this.circleEffectProperties.ImageHeight), this.radiusAnimated, brush);
                            break;
                        case CircleEffectProperties.CirclePosition.RightDown:
                        case CircleEffectProperties.CirclePosition.RightDownScaleIn:
                            ds.FillCircle(new Vector2(this.circleEffectProperties.ImageWidth, this.circleEffectProperties.ImageHeight), this.radiusAnimated, brush);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failing frame does not propagate
                // into the media pipeline.
                Logger.Log(String.Format("circle effect exception: {0}", ex.ToString()), Category.Exception, "ProcessFrame");
            }
        }
        #endregion
    }
}
