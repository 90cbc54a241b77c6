/*
 * Shows a fixed zoomed view of the video: each frame is painted through an image brush whose
 * transform comes from Scale and the point (X, Y). SetEncodingProperties, called after
 * SetProperties, applies the configuration, creates the device, and computes that transform and
 * the fill rectangle once. ProcessFrame reuses them on every frame, so nothing changes over time.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Windows.UI;
using System.Numerics;
using Windows.Foundation;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    public sealed partial class ZoomEffect : IBasicVideoEffect
    {
        #region private variables
        private ZoomEffectProperties zoomEffectProperties = new ZoomEffectProperties();
        /// <summary>
        /// Starts as identity and gets its scale in SetEncodingProperties; ProcessFrame only reads
        /// it.
        /// </summary>
        private Matrix3x2 zoomTransform = Matrix3x2.Identity;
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
                return Libraries.Services.Common.Commons.SupportedMemoryTypes;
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
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            if (this.properties != null)
            {
                ((IEffectProperties)this.zoomEffectProperties).PropertySet = this.properties;
            }
            // X and Y from the properties form the point passed as the scale center.
            Vector2 center = new Vector2(this.zoomEffectProperties.X, this.zoomEffectProperties.Y);
            this.zoomTransform.Scale(this.zoomEffectProperties.Scale, center);

            // canvasRect covers the full output frame and is the area filled on each frame.
            this.canvasRect.Width = encodingProperties.Width;
            this.canvasRect.Height = encodingProperties.Height;
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasImageBrush brush = new CanvasImageBrush(this.canvasDevice, inputBitmap))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    // Nearest-neighbor sampling keeps magnified pixels as hard-edged blocks
                    // instead of smoothing them.
                    brush.Interpolation = CanvasImageInterpolation.NearestNeighbor;
                    // The brush transform maps the input image into output space, so the same
                    // fixed zoom applies to every frame.
                    brush.Transform = this.zoomTransform;

                    // Cleared to transparent first, so any part of canvasRect that the brush
                    // leaves empty stays transparent.
                    ds.Clear(Colors.Transparent);
                    // Filling the whole output rectangle with the transformed brush draws the
                    // zoomed frame.
                    ds.FillRectangle(this.canvasRect, brush);
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so a failing frame does not propagate into the media
                // pipeline.
                Logger.Log(String.Format("zoom effect exception: {0}", ex.ToString()), Category.Exception, "ProcessFrame");
            }
        }
        #endregion
    }
}
