/*
 * Fades an optional overlay image over the video. Each frame draws the input unchanged and then
 * the overlay on top, at an opacity that moves linearly from OpacityFrom to OpacityTo over
 * Duration, starting at StartTime. SetEncodingProperties must run after SetProperties and before
 * any frame, because it applies the configuration, creates the device, registers the opacity
 * animation and turns the overlay into a GPU bitmap. Without an overlay bitmap, the output is just
 * the input redrawn.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Windows.UI;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;

namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    public sealed partial class FadeEffect : IBasicVideoEffect
    {
        #region private variables
        private float opacityLevel;
        private FadeEffectProperties fadeEffectProperties = new FadeEffectProperties();
        private IPropertySet properties;
        private AnimatedPropertyCollection animationContainer;
        private CanvasBitmap fadeBitmap;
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
                // A new list with one entry, uncompressed ARGB32 at 1280x720, is built on every
                // read.
                List<VideoEncodingProperties> encodingProperties = new List<VideoEncodingProperties>();
                encodingProperties.Add(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720));
                return encodingProperties;
            }
        }
        public MediaMemoryTypes SupportedMemoryTypes
        {
            get
            {
                return MediaMemoryTypes.Gpu;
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
            this.fadeBitmap?.Dispose();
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
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            if (this.properties != null)
            {
                ((IEffectProperties)this.fadeEffectProperties).PropertySet = this.properties;
            }
            this.animationContainer = new AnimatedPropertyCollection(fadeEffectProperties.StartTime);
            // Linear easing means that halfway through Duration the opacity sits at the midpoint,
            // for example 0.5 for a fade from 0 to 1.
            var opacityProperty = new FloatAnimatedProperty(fadeEffectProperties.OpacityFrom, fadeEffectProperties.OpacityTo, fadeEffectProperties.Duration, Easings.Linear, (value) => this.opacityLevel = value);
            this.animationContainer.Add(opacityProperty);

            // canvasRect takes the output size and serves as the source rectangle when the overlay
            // is drawn.
            this.canvasRect.Width = encodingProperties.Width;
            this.canvasRect.Height = encodingProperties.Height;

            // With no overlay software bitmap, fadeBitmap is not set here, and ProcessFrame skips
            // the overlay while it is null.
            if (fadeEffectProperties.FadeSoftwareBitmap != null)
            {
                this.fadeBitmap = CanvasBitmap.CreateFromSoftwareBitmap(this.canvasDevice, this.fadeEffectProperties.FadeSoftwareBitmap);
            }
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Runs before drawing so that opacityLevel holds this frame's value.
                this.animationContainer.ProcessFrame(context.InputFrame);

                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    ds.Clear(Colors.Transparent);
                    // The input is drawn at full strength; only the overlay on top of it is faded.
                    ds.DrawImage(inputBitmap);

                    // An opacity of zero or below skips the overlay draw entirely.
                    if (this.fadeBitmap != null && this.opacityLevel > 0)
                    {
                        // Draws the canvasRect region of the overlay at the top-left corner, so
                        // only the part of the overlay matching the output size is used, blended
                        // at opacityLevel.
                        ds.DrawImage(fadeBitmap, 0, 0, canvasRect, this.opacityLevel);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so a failing frame does not propagate into the media
                // pipeline.
                Logger.Log(String.Format("fade effect exception: {0}", ex.ToString()), Category.Exception, "ProcessFrame");
            }
        }
        #endregion
    }
}
