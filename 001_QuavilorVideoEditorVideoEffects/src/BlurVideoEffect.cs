/*
 * Blurs each video frame by running a Gaussian blur over the input surface and drawing the result
 * into the output surface. SetEncodingProperties must run before ProcessFrame, because it builds
 * the canvasDevice that both frame surfaces are wrapped with. Close releases that device, and
 * errors during a frame are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Graphics.Effects;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects
{
    /// <summary>
    /// implementation of blur effect.
    /// </summary>
    sealed class BlurVideoEffect : IBasicVideoEffect
    {
        /// <summary>
        /// Input fields
        /// </summary>
        private IPropertySet properties;
        /// <summary>
        /// Created from the Direct3D device passed to SetEncodingProperties; every bitmap and
        /// render target in ProcessFrame is made on it.
        /// </summary>
        private CanvasDevice canvasDevice;
        private VideoEncodingProperties encodingProperties;

        /// <summary>
        /// IBasicVideoEffect implementations.
        /// </summary>
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;
        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;
        public bool TimeIndependent => false;
        /// <summary>
        /// False because the effect writes into the output frame rather than only reading the
        /// input.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Method to close effect
        /// </summary>
        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        /// <summary>
        /// Method to set configuration
        /// </summary>
        public void SetProperties(IPropertySet configuration)
        {
            // Store configuration
            this.properties = configuration;
        }

        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, Windows.Graphics.DirectX.Direct3D11.IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // Releasing any earlier device first keeps repeated calls from leaking it.
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        /// <summary>
        /// Compute per frame.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                using CanvasBitmap input = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface);
                using CanvasRenderTarget output = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface);
                using CanvasDrawingSession ds = output.CreateDrawingSession();

                // Speed optimization trades some blur quality for faster rendering on a path that
                // runs once per frame; the blur amount is left at the effect's own setting.
                var blur = new GaussianBlurEffect()
                {
                    Optimization = EffectOptimization.Speed,
                    Source = input,
                };

                // Drawing the effect runs the blur and writes it into the output surface; the
                // using declarations then dispose session, target and bitmap in reverse order, so
                // the drawing session ends first.
                ds.DrawImage(blur);
            }
            catch (Exception error)
            {
                Logger.Log($"blur effect exception: {error}");
            }
        }
    }
}
