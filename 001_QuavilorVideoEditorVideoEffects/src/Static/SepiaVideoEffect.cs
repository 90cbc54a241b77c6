/*
 * Renders each video frame with Win2D's sepia-tone effect on the GPU. SetEncodingProperties must
 * come first, because it swaps in a CanvasDevice built from the pipeline's Direct3D device.
 * ProcessFrame uses that device to view the input and output surfaces as a bitmap and a render
 * target, clears the output and draws the sepia image. Failures inside a frame are logged and not
 * rethrown.
 */
using System;
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.VideoEffectsAnimation;
using Windows.Media.Effects;
using Windows.UI;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX.Direct3D11;
using Microsoft.Graphics.Canvas.Text;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed class SepiaVideoEffect : IBasicVideoEffect
    {

        private IPropertySet properties = null;
        private CanvasDevice canvasDevice = null;
        private VideoEncodingProperties encodingProperties;



        public System.Collections.Generic.IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get { return Commons.SupportedEncodingProperties; } }

        /// <summary>
        /// Shared with the other effects through Commons, so a change to the memory type or the
        /// encodings there applies to all of them together.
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
        /// Used when the effect is disabled 
        /// </summary>
        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // Disposing the previous device first means only one device stays alive if encoding
            // properties are set more than once.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // The using blocks dispose in reverse order, so the drawing session ends and
                // flushes before the render target and the bitmap are released.
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    // Only the source is set, so the sepia intensity stays at the library default.
                    var sepia = new SepiaEffect
                    {
                        Source = inputBitmap
                        
                    };
                    
                
                    // Clearing first makes the sepia image replace the output frame's earlier
                    // content. Without it, translucent parts of the input would be blended over
                    // whatever the output surface already held.
                    ds.Clear(Colors.Transparent);
                    ds.DrawImage(sepia);
                    
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text with the method name, and the frame is left as far
                // as drawing got.
                Logger.Log(string.Format("sepia effect exception: {0}", ex.ToString()), Category.Exception, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
    
    
        }
    }
}
