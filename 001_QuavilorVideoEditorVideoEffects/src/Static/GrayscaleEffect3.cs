/*
 * Converts each video frame to grayscale with Win2D's GrayscaleEffect, with no animation and no
 * configuration read. SetEncodingProperties creates the Win2D device from the pipeline's Direct3D
 * device. ProcessFrame then wraps the input and output surfaces and draws the grayscale version of
 * one into the other.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Windows.UI;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    public sealed class GrayscaleEffect3 : IBasicVideoEffect
    {
        #region private variables
        private IPropertySet properties;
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
                return Commons.SupportedEncodingProperties;
            }
        }
        public MediaMemoryTypes SupportedMemoryTypes
        {
            get
            {
                return Commons.SupportedMemoryTypes;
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
            // Disposing the previous device first means a repeated call replaces it rather than
            // keeping both.
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // The input bitmap wraps the frame's Direct3D surface and is disposed when this
                // frame is done.
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                {
                    // The render target wraps the output frame's surface, so drawing into it
                    // writes the effect's result.
                    using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                    using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                    {
                        // A new effect object is built each frame around the current input bitmap.
                        GrayscaleEffect grayScaleEffect = new GrayscaleEffect() { Source = inputBitmap };
                        // Draws at the origin, at the input's own size.
                        ds.DrawImage(grayScaleEffect);
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so one failing frame does not propagate
                // into the media pipeline.
                Logger.Log(String.Format("grayscale effect exception: {0}", ex.ToString()), Category.Exception, "ProcessFrame");
            }
        }
        #endregion
    }
}
