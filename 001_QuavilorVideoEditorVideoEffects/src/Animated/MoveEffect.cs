/*
 * Slides each video frame along one axis over time. SetEncodingProperties reads the configured
 * direction and adds a single eased animation, which writes either the X or the Y of
 * finalRectangle. ProcessFrame advances that animation to the frame's time. It then fills a
 * frame-sized rectangle, offset by finalRectangle, with the input frame as an image brush shifted
 * by the same amount. SetEncodingProperties must be called before ProcessFrame, which relies on
 * the device and the animation collection it creates.
 */
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;
using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    public sealed partial class MoveEffect : IBasicVideoEffect
    {
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;

        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;

        /// <summary>
        /// Returns false because the drawn offset depends on each frame's time.
        /// </summary>
        public bool TimeIndependent => false;

        public bool IsReadOnly => false;

        IPropertySet properties;
        Microsoft.Graphics.Canvas.CanvasDevice canvasDevice;
        Windows.Media.MediaProperties.VideoEncodingProperties encodingProperties;
        Matrix3x2 translationMatrix = Matrix3x2.Identity;
        MoveEffectProperties moveEffectProperties = new MoveEffectProperties();
        AnimatedPropertyCollection animationContainer;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
        }

        public void SetProperties(IPropertySet configuration)
        {
            properties = configuration;
        }

        public void DiscardQueuedFrames()
        {
        }

        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            this.encodingProperties = encodingProperties;
            // Replaces any device created by an earlier call so that it is not leaked.
            canvasDevice?.Dispose();
            canvasDevice = Microsoft.Graphics.Canvas.CanvasDevice.CreateFromDirect3D11Device(device);

            if (properties != null)
                moveEffectProperties.PropertySet = properties;

            // Every animation added below begins at StartTime.
            animationContainer = new AnimatedPropertyCollection(moveEffectProperties.StartTime);

            // The slide distances come from the configured image size, not from the encoding width
            // and height.
            var imageWidth = moveEffectProperties.ImageWidth;
            var imageHeight = moveEffectProperties.ImageHeight;

            // Each case animates only one coordinate, and the other keeps whatever finalRectangle
            // already holds. A direction that matches no case adds no animation, so the frame
            // stays at finalRectangle's current position.
            switch (moveEffectProperties.Direction)
            {
                case MoveEffectProperties.MoveDirection.Down:
                    // Down animates Y from 0 to -imageHeight. For example, when the value reaches
                    // -540 with imageHeight 1080, the frame is drawn 540 pixels higher.
                    animationContainer.Add(new FloatAnimatedProperty(0, -imageHeight, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.Y = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.Up:
                    animationContainer.Add(new FloatAnimatedProperty(imageHeight, 0, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.Y = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.TopRight:
                    animationContainer.Add(new FloatAnimatedProperty(-imageHeight, 0, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.Y = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.BottomRight:
                    animationContainer.Add(new FloatAnimatedProperty(0, imageHeight, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.Y = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.Left:
                    animationContainer.Add(new FloatAnimatedProperty(0, -imageWidth, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.X = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.Right:
                    animationContainer.Add(new FloatAnimatedProperty(imageWidth, 0, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.X = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.DownToLeft:
                    // DownToLeft animates X from 0 to imageWidth.
                    animationContainer.Add(new FloatAnimatedProperty(0, imageWidth, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.X = value; }));
                    break;
                case MoveEffectProperties.MoveDirection.DownToRight:
                    animationContainer.Add(new FloatAnimatedProperty(-imageWidth, 0, moveEffectProperties.Duration, Easings.CubicEaseInOut, value => { finalRectangle.X = value; }));
                    break;
            }

            // Only the size is set here, because ProcessFrame overwrites canvasRect's X and Y on
            // every frame.
            canvasRect.Width = encodingProperties.Width;
            canvasRect.Height = encodingProperties.Height;
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Invokes the callbacks that update finalRectangle for this frame's time before it
                // is read below.
                animationContainer.ProcessFrame(context.InputFrame);

                using (var inputBitmap = Microsoft.Graphics.Canvas.CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface))
                using (var renderTarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (var brush = new Microsoft.Graphics.Canvas.Brushes.CanvasImageBrush(canvasDevice, inputBitmap))
                using (var ds = renderTarget.CreateDrawingSession())
                {
                    // Clears the frame so the strip uncovered by the offset rectangle stays
                    // transparent.
                    ds.Clear(Windows.UI.Colors.Transparent);

                    // The brush and the rectangle are shifted by the same offset. This keeps the
                    // brush origin at the rectangle's top-left, so the whole frame is drawn
                    // unscaled at the new position.
                    translationMatrix.Translation = new Vector2((float)finalRectangle.X, (float)finalRectangle.Y);
                    brush.Transform = translationMatrix;
                    canvasRect.X = finalRectangle.X;
                    canvasRect.Y = finalRectangle.Y;

                    ds.FillRectangle(canvasRect, brush);
                }
            }
            catch (Exception e)
            {
                // Logs and swallows the exception, so one bad frame does not stop processing.
                Logger.Log(string.Format("move effect exception: {0}", e.ToString()), Category.Exception, "ProcessFrame");
            }
        }
    }
}
