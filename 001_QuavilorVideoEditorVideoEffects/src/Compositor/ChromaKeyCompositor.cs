/*
 * Draws each overlay onto the background frame with one colour keyed out, so the background shows
 * through wherever the overlay matches the key. SetEncodingProperties must come first: it creates
 * the canvas device, records the frame size in canvasRect and builds a two-stage chain in which a
 * ScaleEffect feeds a ChromaKeyEffect. CompositeFrame then draws the background and, for each
 * overlay surface in turn, points the shared ScaleEffect at that overlay with a scale from
 * Commons.GetOverlayScale and draws the keyed result on top.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.LoggerService;

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    /// <summary>
    /// implementaion of overlay chromekey compositor video effect.
    /// </summary>
    sealed partial class ChromaKeyCompositor : IVideoCompositor
    {
        /// <summary>
        /// Input fields
        /// </summary>
        private IPropertySet configuration;
        private CanvasDevice canvasDevice;
        private VideoEncodingProperties encodingProperties;
        private ScaleEffect scaleEffect;
        private ChromaKeyEffect chromaKeyEffect;

        /// <summary>
        /// IVideoCompositor interface implementations.
        /// </summary>
        public bool TimeIndependent => false;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
            scaleEffect?.Dispose();
            chromaKeyEffect?.Dispose();
        }

        public void SetProperties(IPropertySet configuration)
        {
            this.configuration = configuration;
        }

        public void DiscardQueuedFrames()
        {
        }

        /// <summary>
        /// Reads the Tolerance entry from the configuration given to SetProperties and falls back
        /// to 0.1 when there is no configuration or no entry; the stored value must be a boxed
        /// float, since unboxing any other type throws InvalidCastException.
        /// </summary>
        public float Tolerance
        {
            get
            {
                if (configuration != null
                    && configuration.TryGetValue(nameof(Tolerance), out object tolerance))
                    return (float)tolerance;

                return 0.1f;
            }
        }

        public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device)
        {
            encodingProperties = backgroundProperties;
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            // Spans the output frame from the origin, for example 1920 by 1080, and is the
            // reference rectangle passed to GetOverlayScale for every overlay.
            canvasRect = new Rect() { Width = encodingProperties.Width, Height = encodingProperties.Height };

            scaleEffect = new ScaleEffect() { InterpolationMode = CanvasImageInterpolation.Linear };
            // Tolerance is read only here, so a configuration change made later takes effect only
            // when encoding properties are set again.
            chromaKeyEffect = new ChromaKeyEffect()
            {
                Source = scaleEffect,
                Tolerance = Tolerance,
                Feather = true,
            };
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
                // The background goes down first so that every overlay lands on top of it.
                ds.DrawImage(background); // Draw background
                foreach (IDirect3DSurface surfaceToOverlay in context.SurfacesToOverlay)
                {
                    MediaOverlay overlay = context.GetOverlayForSurface(surfaceToOverlay);
                    var overlayScale = Commons.GetOverlayScale(canvasRect, overlay.Position);

                    using CanvasBitmap overlayBitmap = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, surfaceToOverlay);

                    // One effect chain serves every overlay: its source and scale are replaced
                    // before each draw, and the draw uses them at once, so the previous overlay's
                    // values are no longer needed.
                    scaleEffect.Source = overlayBitmap;
                    scaleEffect.Scale = overlayScale;

                    ds.DrawImage(chromaKeyEffect); // Draw overlay over background
                }
            }
            catch (Exception error)
            {
                Logger.Log($"overlay chroma compositor exception: {error}");
            }
        }
    }
}
