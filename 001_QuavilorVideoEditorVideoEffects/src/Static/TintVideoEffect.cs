using System;
using Microsoft.Graphics.Canvas;
using Quavilor.LoggerService;
using Windows.Media.Effects;
using Windows.Foundation.Collections;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.UI;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    /// <summary>
    /// Tint video effect that multiplies each frame by a fixed blue-leaning colour.
    /// </summary>
    internal sealed class TintVideoEffect : IBasicVideoEffect
    {
        // This effect's properties.
        private IPropertySet properties = null;
        // It's useful to hold on to the CanvasDevice, because it's expensive to create.
        private CanvasDevice canvasDevice = null;
        private VideoEncodingProperties encodingProperties;
        

        // Property describing the encoding type the effect supports
        public System.Collections.Generic.IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties { get { return Commons.SupportedEncodingProperties; } }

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
            // Frames are wrapped on a device built from the pipeline's Direct3D device, so it must
            // be created here.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }

        /// <summary>
        /// In this example we use the GPU to draw a tint to the video frame.
        /// </summary>
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    // The tint multiplies each channel. At 128, red and green drop to about half,
                    // and blue at 255 keeps its full value.
                    var poster = new Microsoft.Graphics.Canvas.Effects.TintEffect
                    {
                        Color = Color.FromArgb(
                            255, // For alpha we need to specify this if our input contains alpha.
                            128, 128,  255),
                        Source = inputBitmap
                    };


                    // The tinted image fills the whole output frame.
                    ds.DrawImage(poster);

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a bad frame does not end playback.
                Logger.Log(string.Format("tint effect exception: {0}", ex.ToString()), Category.Exception, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }



        }
    }
}
