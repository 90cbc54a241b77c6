/*
 * Inverts the colors of each video frame on the GPU with Win2D. SetEncodingProperties replaces the
 * CanvasDevice with one built from the pipeline's Direct3D device. ProcessFrame uses that device
 * to wrap the input and output surfaces as a bitmap and a render target, then draws the inverted
 * image into the output. Any exception during a frame is logged and not rethrown, so processing
 * continues with the next frame.
 */
using System;
using Microsoft.Graphics.Canvas;
using Quavilor.LoggerService;
using Windows.Media.Effects;
using Windows.Foundation.Collections;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX.Direct3D11;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed class InvertVideoEffect : IBasicVideoEffect
    {
        // This effect's properties.
        private IPropertySet properties = null;
        // It's useful to hold on to the CanvasDevice, because it's expensive to create.
        private CanvasDevice canvasDevice = null;
        private VideoEncodingProperties encodingProperties;
        

        // Property describing the encoding type the effect supports
        public System.Collections.Generic.IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get { return Commons.SupportedEncodingProperties; } }

        /// <summary>
        /// Taken from the shared Commons settings, as are the supported encodings, so every effect
        /// reading Commons accepts the same frames.
        /// </summary>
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
        /// Used when the effect is disabled.
        /// In our case we offload the effect to the GPU, so this doesn't apply.
        /// </summary>
        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // Any device from an earlier call is disposed before the new one is created, so
            // repeated calls leave only one device alive.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // The using blocks dispose in reverse order. The drawing session closes first and
                // submits its drawing to the render target before the target and the bitmap are
                // released.
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    var invert = new Microsoft.Graphics.Canvas.Effects.InvertEffect
                    {
                        Source = inputBitmap
                    };


                    // The effect is drawn at the origin with no transform, so it covers the output
                    // as far as the input's size reaches.
                    ds.DrawImage(invert);

                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text under the current method's name, ProcessFrame, and
                // does not rethrow.
                Logger.Log(string.Format("invert effect exception: {0}", ex.ToString()), Category.Exception, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }



        }
    }
}
