/*
 * Draws the background frame, then for each overlay surface draws a Screen blend of the background
 * with the surface scaled by Commons.GetOverlayScale, limited to the overlay's size at the canvas
 * origin. SetEncodingProperties must run before CompositeFrame, because it creates the device,
 * canvasRect and the effect chain. In that chain the blend's Background is the scale effect, so
 * changing the scale effect's Source and Scale per overlay changes what the blend reads. Close
 * disposes the device and both effects.
 */
using System;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    internal sealed partial class OverlayBlendCompositor : IVideoCompositor
    {
        private CanvasDevice canvasDevice;
        private VideoEncodingProperties encodingProperties;

        /// <summary>
        /// Created in SetEncodingProperties and left null until then; it is reused for every
        /// overlay with a new Source and Scale each time.
        /// </summary>
        private ScaleEffect scaleEffect;
        private BlendEffect blendEffect;

        public bool TimeIndependent => false;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
            scaleEffect?.Dispose();
            blendEffect?.Dispose();
        }

        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
        }

        public void DiscardQueuedFrames()
        {
        }

        /// <summary>
        /// Each call replaces the device and builds a fresh effect chain that is sized against the
        /// new canvasRect.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device)
        {
            encodingProperties = backgroundProperties;
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
            canvasRect = new Rect()
            {
                Width = encodingProperties.Width,
                Height = encodingProperties.Height
            };

            scaleEffect = new ScaleEffect()
            {
                InterpolationMode = CanvasImageInterpolation.Linear,
            };

            blendEffect = new BlendEffect()
            {
                Background = scaleEffect,
                Mode = BlendEffectMode.Screen
            };
        }

        public void CompositeFrame(CompositeVideoFrameContext context)
        {
            try
            {
                using (CanvasRenderTarget canvasRenderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasBitmap backgroundFrameSurface = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.BackgroundFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = canvasRenderTarget.CreateDrawingSession())
                {
                    // The background fills the whole output first, so everything outside the
                    // blended rectangles shows it unchanged.
                    ds.DrawImage(backgroundFrameSurface);
                    foreach (var surface in context.SurfacesToOverlay)
                    {
                        var overlay = context.GetOverlayForSurface(surface);
                        // Scale that maps the overlay surface to its position's size relative to
                        // the canvas.
                        Vector2 scale = Commons.GetOverlayScale(canvasRect, overlay.Position);

                        using (CanvasBitmap sourceDirect3dSurface = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, surface))
                        {
                            scaleEffect.Source = sourceDirect3dSurface;
                            scaleEffect.Scale = scale;
                            blendEffect.Foreground = backgroundFrameSurface;
                            // Only the scaled overlay's area of the blend, at the origin, is drawn
                            // over the background, so earlier overlays stay outside that area.
                            ds.DrawImage(blendEffect, 0, 0, new Rect(0, 0, overlay.Position.Width, overlay.Position.Height));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and stops this frame's drawing; later frames are still
                // attempted.
                Logger.Log(string.Format("overlay blend compositor exception: {0}", ex.ToString()), Category.ERROR, nameof(CompositeFrame));
            }
        }
    }
}
