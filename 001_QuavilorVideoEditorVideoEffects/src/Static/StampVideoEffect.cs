/*
 * Turns each video frame into a two-tone stamp look on the GPU. Win2D first removes all color,
 * then posterizes each channel to two levels. SetEncodingProperties must run before ProcessFrame,
 * because it creates the CanvasDevice that wraps the frame surfaces. Exceptions during a frame are
 * logged instead of propagated.
 */
using System;
using Microsoft.Graphics.Canvas;
using Quavilor.LoggerService;
using Windows.Media.Effects;
using Windows.Foundation.Collections;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX.Direct3D11;
using Quavilor.VideoEditor.Libraries.Services.Common;

using Microsoft.Graphics.Canvas.Effects;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed class StampVideoEffect : IBasicVideoEffect
    {
        // This effect's properties.
        private IPropertySet properties = null;
        // It's useful to hold on to the CanvasDevice, because it's expensive to create.
        private CanvasDevice canvasDevice = null;
        private VideoEncodingProperties encodingProperties;
        private SaturationEffect saturation = new SaturationEffect();
        

        // Property describing the encoding type the effect supports
        public System.Collections.Generic.IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get { return Commons.SupportedEncodingProperties; } }

        public MediaMemoryTypes SupportedMemoryTypes { get { return Commons.SupportedMemoryTypes; } }

        public bool TimeIndependent { get { return false; } }

        public bool IsReadOnly { get { return false; } }

        public void Close(MediaEffectClosedReason reason)
        {
            // Only the device is disposed here, and SetEncodingProperties recreates it.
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
            // The old device is disposed before it is replaced, so repeated calls keep a single
            // device.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Disposal runs innermost first: the drawing session ends and flushes into the
                // render target before the target and the bitmap go.
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    // Saturation 0 reduces each pixel to its gray level, so the red, green and
                    // blue channels come out equal.
                    var saturation = new SaturationEffect
                    {
                        Saturation = 0f,
                        Source = inputBitmap
                    };

                    // Each channel is posterized to two values, and the channels are already equal
                    // from the step above. Every channel therefore lands on the same one of two
                    // levels, so each pixel ends up either black or white.
                    var poster = new PosterizeEffect
                    {
                        BlueValueCount = 2,
                        GreenValueCount = 2,
                        RedValueCount = 2,
                        Source = saturation
                    };
                    
                    // Drawing the last effect evaluates the whole chain, desaturation then
                    // posterize, from the input bitmap in a single draw.
                    ds.DrawImage(poster);

                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the method name and does not rethrow, so later frames
                // are still processed.
                Logger.Log(string.Format("stamp effect exception: {0}", ex.ToString()), Category.Exception, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }



        }
    }
}
