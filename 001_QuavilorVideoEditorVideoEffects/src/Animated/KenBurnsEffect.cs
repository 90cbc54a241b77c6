/*
 * Applies a pan-and-zoom to the input video through a Win2D 2D transform effect.
 * SetEncodingProperties, which needs SetProperties to have run first, works out a cover scale for
 * the configured image inside the output. It then asks Commons.ComputeKenBurns for start and end
 * values of zoom and x/y offset, and registers three linear animations over Duration that write
 * scale and rectParameter. Each frame, ProcessFrame updates those values, combines them into a
 * scale-then-translate matrix and draws the input through it.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Microsoft.Graphics.Canvas;
using Windows.UI;
using System.Numerics;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;

namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    public sealed partial class KenBurnsEffect : IBasicVideoEffect, IKenBurnsEffectPortraitClass
    {
        #region private variables
        /// <summary>
        /// Created once and reused for every frame, with only its source and matrix changing. Close
        /// disposes it.
        /// </summary>
        private Transform2DEffect transform2DEffect = new Transform2DEffect();
        private KenBurnsEffectProperties kenBurnsProperties = new KenBurnsEffectProperties();
        private Matrix3x2 scaleMatrix = Matrix3x2.Identity;
        private Matrix3x2 translateMatrix = Matrix3x2.Identity;
        private VideoEncodingProperties currentEncodingProperties;
        private IPropertySet properties;
        private AnimatedPropertyCollection animationContainer;
        #endregion

        #region private readonly variables
        private CanvasDevice canvasDevice;
        private float scale, kenburnsScale;
        private Vector2 kenburnsCenterPoint;
        #endregion

        #region IBasicVideoEffect Members
        /// <summary>
        /// Exposes the configuration stored by SetProperties; it is null before that call.
        /// </summary>
        public IPropertySet Properties { get { return this.properties; } }
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties
        {
            get
            {
                List<VideoEncodingProperties> encodingProperties = new List<VideoEncodingProperties>();
                encodingProperties.Add(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 1280, 720));
                return encodingProperties;
            }
        }
        public MediaMemoryTypes SupportedMemoryTypes
        {
            get
            {
                return MediaMemoryTypes.Gpu;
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
            this.transform2DEffect.Dispose();
        }
        public void DiscardQueuedFrames()
        {
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Must run first so that scale and rectParameter hold this frame's values.
                this.animationContainer.ProcessFrame(context.InputFrame);

                using (CanvasBitmap inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(this.canvasDevice, context.InputFrame.Direct3DSurface))
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    ds.Clear(Colors.Transparent);
                    // Source is pointed at this frame's bitmap, which is disposed when the using
                    // block ends, so it has to be reassigned on every frame.
                    transform2DEffect.Source = inputBitmap;

                    // The zoom factor is the animated scale multiplied by the fixed cover scale,
                    // passed with the center of the output as the scale center.
                    scaleMatrix.Scale(scale * kenburnsScale, kenburnsCenterPoint);
                    // Translation is reassigned each frame, so only the current animated offset
                    // applies. It shifts the image left and up by rectParameter.
                    translateMatrix.Translation = new Vector2(-(float)rectParameter.X, -(float)rectParameter.Y);

                    // With System.Numerics row vectors, scaleMatrix * translateMatrix scales first
                    // and translates second.
                    transform2DEffect.TransformMatrix = scaleMatrix * translateMatrix;

                    ds.DrawImage(transform2DEffect);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("ken burns effect exception: {0}", ex.ToString()), Category.Exception, "ProcessFrame");
            }
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.currentEncodingProperties = encodingProperties;
            this.canvasDevice?.Dispose();
            this.canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            if (this.properties != null)
            {
                ((IEffectProperties)this.kenBurnsProperties).PropertySet = this.properties;
            }

            this.animationContainer = new AnimatedPropertyCollection(kenBurnsProperties.StartTime);

            float imageWidth = kenBurnsProperties.ImageWidth;
            float imageHeight = kenBurnsProperties.ImageHeight;
            // A square image counts as not landscape here.
            bool isLandscape = (imageWidth / imageHeight) > 1.0f;

            Windows.Foundation.Rect projectDimension = new Windows.Foundation.Rect(0, 0, currentEncodingProperties.Width, currentEncodingProperties.Height);
            // fitProjectDimension is the image rectangle as Commons.FitRect places it against the
            // output rectangle.
            Windows.Foundation.Rect fitProjectDimension = Commons.FitRect(new Windows.Foundation.Rect(0, 0, imageWidth, imageHeight), projectDimension);

            // Taking the larger ratio makes the fitted image cover the whole output. For example,
            // a fit of 405x720 inside 1280x720 gives max(3.16, 1) ≈ 3.16.
            kenburnsScale = (float)Math.Max(projectDimension.Width / fitProjectDimension.Width, projectDimension.Height / fitProjectDimension.Height);
            kenburnsCenterPoint = new Vector2((float)projectDimension.Width / 2, (float)projectDimension.Height / 2);

            float scaleFrom, xFrom, xTo, yFrom, yTo, scaleTo;
            // Produces start and end values for zoom and both offsets from Upside, the cover
            // scale, the fitted height, the output height and the orientation.
            Commons.ComputeKenBurns(kenBurnsProperties.Upside, kenburnsScale, (float)fitProjectDimension.Height, currentEncodingProperties.Height, isLandscape,
                out xFrom, out yFrom, out xTo, out yTo, out scaleFrom, out scaleTo);

            // All three animations share StartTime and Duration, so zoom and pan move together.
            this.animationContainer.Add(new FloatAnimatedProperty(scaleFrom, scaleTo, kenBurnsProperties.Duration, Easings.Linear, (value) => this.scale = value));
            this.animationContainer.Add(new FloatAnimatedProperty(xFrom, xTo, kenBurnsProperties.Duration, Easings.Linear, (value) => this.rectParameter.X = value));
            this.animationContainer.Add(new FloatAnimatedProperty(yFrom, yTo, kenBurnsProperties.Duration, Easings.Linear, (value) => this.rectParameter.Y = value));
        }

        public void SetProperties(IPropertySet configuration)
        {
            this.properties = configuration;
        }

        #endregion
    }

}
