/*
 * Draws overlay frames over the background with an opacity that drops as time passes since each
 * overlay's delay, so the overlay fades away and reveals the background. SetEncodingProperties
 * must run first to create the canvas device and size canvasRect to the output frame.
 * CompositeFrame draws the background, then each overlay with an opacity from
 * GetRelativeTransparency, skipping the overlays when there are none or the frame has no relative
 * time. Exceptions are logged, not thrown.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Microsoft.Graphics.Canvas;
using Quavilor.LoggerService;

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    /// <summary>
    /// implementation of fade transition effect.
    /// </summary>
    sealed partial class TransitionFadeCompositor : IVideoCompositor
    {
        /// <summary>
        /// Input fields
        /// </summary>
        private IPropertySet properties;
        private CanvasDevice canvasDevice;
        private VideoEncodingProperties encodingProperties;

        /// <summary>
        /// IVideoCompositor interface implementations.
        /// </summary>
        public bool TimeIndependent => false;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        public void SetProperties(IPropertySet configuration)
        {
            this.properties = configuration;
        }

        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device)
        {
            encodingProperties = backgroundProperties;
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            // Covers the full output frame and is used as the source rectangle of every overlay
            // draw.
            canvasRect = new Rect() { Width = encodingProperties.Width, Height = encodingProperties.Height };
        }

        /// <summary>
        /// Compute per frame.
        /// </summary>
        /// <param name="context"></param>
        public void CompositeFrame(CompositeVideoFrameContext context)
        {
            try
            {
                using CanvasRenderTarget output = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface);
                using CanvasBitmap background = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.BackgroundFrame.Direct3DSurface);
                using CanvasDrawingSession ds = output.CreateDrawingSession();
                // The background is drawn first so that it shows through more and more as the
                // overlay's opacity falls.
                ds.DrawImage(background);

                // With no overlays or no relative time only the background is drawn.
                if (context.SurfacesToOverlay.Count == 0
                    || !context.OutputFrame.RelativeTime.HasValue)
                    return;

                foreach (IDirect3DSurface surfaceToOverlay in context.SurfacesToOverlay)
                {
                    using CanvasBitmap overlayBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, surfaceToOverlay);
                    MediaOverlay overlay = context.GetOverlayForSurface(surfaceToOverlay);
                    var transparency = GetRelativeTransparency(context.OutputFrame.RelativeTime.Value, overlay.Delay);
                    // Stretches the canvasRect region of the overlay into its Position rectangle
                    // at the computed opacity.
                    ds.DrawImage(overlayBitmap, overlay.Position, canvasRect, transparency);
                }
            }
            catch (Exception error)
            {
                Logger.Log($" transition fade compositor exception: {error}");
            }
        }

        /// <summary>
        /// Opacity starts at 1 at the overlay's delay and falls by 2 per second: with a 1 s delay,
        /// a frame at 1.1 s gives 0.8 and one at 1.5 s gives 0. Later frames give negative values
        /// and earlier ones values above 1, because nothing clamps the result here.
        /// </summary>
        private float GetRelativeTransparency(TimeSpan relativeTime, TimeSpan delay) => (float)(1 - ((relativeTime - delay).TotalSeconds * 2));
    }
}
