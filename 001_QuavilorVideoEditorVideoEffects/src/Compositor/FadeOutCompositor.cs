/*
 * Blends overlay frames over the background with an opacity that grows with the time since each
 * overlay's delay. CompositeFrame draws the background and then, when fading is enabled and the
 * frame has a relative time, draws every overlay surface with an opacity from
 * GetRelativeTransparency. SetEncodingProperties must be called first to create the canvas device
 * and set canvasRect to the frame size. Close disposes the device, and failures are logged rather
 * than thrown.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    /// <summary>
    /// Implemenation of fade to black transition effect.
    /// </summary>
    sealed partial class FadeOutCompositor : IVideoCompositor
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
        public bool EnableFadeOut
        {
            // Fading counts as enabled unless a configuration exists and holds an EnableFadeOut
            // entry equal to false; a non-bool entry makes the cast throw, and CompositeFrame's
            // catch logs that.
            get
            {
                return properties is null
                    || !properties.TryGetValue(nameof(EnableFadeOut), out object isFade)
                    || (bool)isFade;
            }
        }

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

            // Covers the whole output frame and serves as the source rectangle for each overlay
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
                // set context target and draw background, then overlay
                using CanvasRenderTarget output = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface);
                using CanvasBitmap background = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.BackgroundFrame.Direct3DSurface);
                using CanvasDrawingSession ds = output.CreateDrawingSession();
                ds.DrawImage(background);

                // When fading is off, there are no overlays, or the frame has no relative time,
                // only the background is drawn.
                if (!EnableFadeOut
                    || context.SurfacesToOverlay.Count == 0
                    || !context.OutputFrame.RelativeTime.HasValue)
                    return;

                foreach (IDirect3DSurface surfaceToOverlay in context.SurfacesToOverlay)
                {
                    using CanvasBitmap overlayBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, surfaceToOverlay);
                    MediaOverlay overlay = context.GetOverlayForSurface(surfaceToOverlay);
                    var transparency = GetRelativeTransparency(context.OutputFrame.RelativeTime.Value, overlay.Delay);
                    // Stretches the canvasRect region of the overlay bitmap into the overlay's
                    // Position rectangle at the computed opacity.
                    ds.DrawImage(overlayBitmap, overlay.Position, canvasRect, transparency);
                }
            }
            catch (Exception error)
            {
                Logger.Log($"fade to black compositor exception: {error}");
            }
        }

        /// <summary>
        /// Opacity is twice the seconds elapsed since the overlay's delay: with a 2 s delay, a
        /// frame at 2.25 s gives 0.5 and one at 2.5 s gives 1. Nothing clamps the value here, so
        /// frames before the delay give negative values and frames more than half a second after it
        /// give values above 1.
        /// </summary>
        private float GetRelativeTransparency(TimeSpan relativeTime, TimeSpan delay) => (float)((relativeTime - delay).TotalSeconds * 2);
    }
}
