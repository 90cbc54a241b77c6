using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation.Collections;
using Windows.Graphics.Effects;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.UI;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using System.Numerics;
using Windows.Foundation;

namespace Quavilor.VideoEditor.VideoEffects
{
    /// <summary>
    /// Rotate effect class.
    /// </summary>
    sealed partial class RotateVideoEffect : IBasicVideoEffect
    {
        /// <summary>
        /// Fields
        /// </summary>
        RotateEffectProperties rotateProperties = new RotateEffectProperties();
        /// <summary>
        /// Holds the configuration passed to SetProperties; it is copied into rotateProperties only
        /// when SetEncodingProperties runs.
        /// </summary>
        private IPropertySet properties;
        private CanvasDevice canvasDevice;
        private Windows.Media.MediaProperties.VideoEncodingProperties encodingProperties;
        private Matrix3x2 transform = Matrix3x2.Identity;
        private Matrix3x2 rotation = Matrix3x2.Identity;
        private Matrix3x2 scale = Matrix3x2.Identity;

        /// <summary>
        /// IBasicVideoEffect implementations.
        /// </summary>
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;
        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;
        public bool TimeIndependent => false;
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

        /// <summary>
        /// Set encoding properties.
        /// </summary>
        /// <param name="encodingProperties"></param>
        /// <param name="device"></param>
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, Windows.Graphics.DirectX.Direct3D11.IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // A new CanvasDevice is created on every call to SetEncodingProperties; the previous
            // one is disposed here and the last one in Close.
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);

            // canvas - video size
            canvasRect.Width = encodingProperties.Width;
            canvasRect.Height = encodingProperties.Height;

            // set properties in class
            if (properties != null)
                ((IEffectProperties)rotateProperties).PropertySet = properties;

            // The image size comes from the configuration, not from the frame, so ImageWidth and
            // ImageHeight must describe the clip being rotated.
            imageRect.Width = rotateProperties.ImageWidth;
            imageRect.Height = rotateProperties.ImageHeight;

            // Ratio of canvas aspect to inverted image aspect, e.g. 1920x1080 canvas with
            // 1920x1080 image gives min(1.78, 0.5625) = 0.5625, so the scale becomes about 1.78.
            // Integer sizes are divided as written, so the cast to float happens after the
            // division.
            var scaleRatio = Math.Min((float)(canvasRect.Width / canvasRect.Height), (float)(imageRect.Height / imageRect.Width));
            var center = new Vector2((float)canvasRect.Width / 2, (float)canvasRect.Height / 2);

            // Fitting happens after scaleRatio is taken, so the ratio uses the raw image size from
            // the properties.
            imageRect = Commons.FitRect(imageRect, canvasRect);

            var angle = rotateProperties.Angle;

            Matrix3x2Extensions.Rotation(ref rotation, (float)Commons.DegreeToRadian(angle), center);
            Matrix3x2Extensions.Scale(ref scale, 1 / scaleRatio, center);
            // At 0, 180 or 360 degrees the frame keeps its orientation and needs no rescale; any
            // other angle also applies the 1/scaleRatio scale about the canvas center.
            transform = angle % 180 == 0 ? rotation : rotation * scale;
        }

        /// <summary>
        /// Compute per frame.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            // Exceptions are logged and swallowed, so a failing frame is passed on without the
            // rotation drawn.
            try
            {
                using CanvasBitmap input = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface);
                using CanvasRenderTarget output = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface);
                using CanvasImageBrush imageBrush = new CanvasImageBrush(canvasDevice, input);
                using CanvasDrawingSession ds = output.CreateDrawingSession();
                // The brush transform maps the input into canvas space; only the area inside
                // imageRect is painted and the rest stays transparent.
                imageBrush.Transform = transform;
                ds.Clear(Colors.Transparent);
                ds.FillRectangle(imageRect, imageBrush);
            }
            catch (Exception error)
            {
                Logger.Log($"rotate effect exception: {error}");
            }
        }
    }
}
