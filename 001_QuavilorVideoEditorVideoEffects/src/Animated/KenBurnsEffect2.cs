/*
 * Animates a slow zoom and pan over each video frame. SetEncodingProperties loads the effect
 * settings and fits the image rectangle into the output canvas. It then builds one animated scale
 * and two animated translation components, each of which writes into a field through a callback.
 * ProcessFrame advances these animations to the input frame's time and draws the input frame
 * through a matrix built from the current values. SetEncodingProperties must run before
 * ProcessFrame, because it creates both the device and the animation collection.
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
    public sealed partial class KenBurnsEffect2 : IBasicVideoEffect
    {
        IPropertySet properties;
        Microsoft.Graphics.Canvas.CanvasDevice canvasDevice;
        VideoEncodingProperties encodingProperties;
        Vector2 imageOffset;
        Vector2 translation;
        AnimatedPropertyCollection animationContainer;

        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => Commons.SupportedEncodingProperties;

        public MediaMemoryTypes SupportedMemoryTypes => Commons.SupportedMemoryTypes;

        /// <summary>
        /// Returns false because each frame's output depends on its time through the animations.
        /// </summary>
        public bool TimeIndependent => false;

        public bool IsReadOnly => false;

        Matrix3x2 noScale = Matrix3x2.Identity;
        Matrix3x2 noTranslation = Matrix3x2.Identity;
        Matrix3x2 translateMatrix = Matrix3x2.Identity;
        Matrix3x2 scaleMatrix = Matrix3x2.Identity;
        float scale = 1.0f;
        KenBurnsEffectProperties kenBurnsProperties = new KenBurnsEffectProperties();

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
            // Disposes any device left from an earlier call before creating a new one.
            canvasDevice?.Dispose();
            canvasDevice = Microsoft.Graphics.Canvas.CanvasDevice.CreateFromDirect3D11Device(device);

            // With no configuration set, the defaults of kenBurnsProperties are used.
            if (properties != null)
                kenBurnsProperties.PropertySet = properties;

            canvasRect.Width = encodingProperties.Width;
            canvasRect.Height = encodingProperties.Height;

            // The scale animation eases from ScaleStart to ScaleFinal over Duration, beginning at
            // StartTime.
            animationContainer = new AnimatedPropertyCollection(kenBurnsProperties.StartTime)
            {
                new FloatAnimatedProperty(kenBurnsProperties.ScaleStart, kenBurnsProperties.ScaleFinal, kenBurnsProperties.Duration, Easings.CubicEaseInOut, value => { scale = value; }),
            };

            var rect = new Windows.Foundation.Rect(0, 0, kenBurnsProperties.ImageWidth, kenBurnsProperties.ImageHeight);
            var relativeRect = Commons.FitRect(rect, canvasRect);
            // minScale converts positions from image coordinates into canvas coordinates.
            float minScale = (float)Commons.GetScale(rect, canvasRect);

            imageOffset.X = (float)relativeRect.X;
            imageOffset.Y = (float)relativeRect.Y;

            Vector2 positionStart = kenBurnsProperties.PosStart * minScale;
            Vector2 positionFinal = kenBurnsProperties.PosFinal * minScale;

            // Start and end positions are scaled and then shifted by the fitted offset: with
            // PosStart.X = 100, minScale = 0.5 and relativeRect.X = 160, the animation starts at
            // 100 × 0.5 + 160 = 210.
            animationContainer.Add(new FloatAnimatedProperty(positionStart.X + (float)relativeRect.X, positionFinal.X + (float)relativeRect.X, kenBurnsProperties.Duration, Easings.CubicEaseInOut, value => { translation.X = value; }));
            animationContainer.Add(new FloatAnimatedProperty(positionStart.Y + (float)relativeRect.Y, positionFinal.Y + (float)relativeRect.Y, kenBurnsProperties.Duration, Easings.CubicEaseInOut, value => { translation.Y = value; }));
        }

        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            try
            {
                // Runs every animation callback for this frame's time, so scale and translation
                // hold current values before they are read below.
                animationContainer.ProcessFrame(context.InputFrame);

                using (var inputBitmap = Microsoft.Graphics.Canvas.CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.InputFrame.Direct3DSurface))
                using (var renderTarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (var ds = renderTarget.CreateDrawingSession())
                {
                    // The negated translation moves the image left and up by the animated amount.
                    // When both components are NaN, the previous translation is kept.
                    if (!float.IsNaN(translation.X) || !float.IsNaN(translation.Y))
                        translateMatrix.Translation = -translation;

                    // A NaN scale skips the update and leaves the previous scaleMatrix in place.
                    if (!float.IsNaN(scale))
                        scaleMatrix.Scale(scale);

                    using var effect = new Microsoft.Graphics.Canvas.Effects.Transform2DEffect()
                    {
                        InterpolationMode = Microsoft.Graphics.Canvas.CanvasImageInterpolation.Linear,
                        TransformMatrix = translateMatrix * scaleMatrix,
                        Source = inputBitmap,
                    };

                    // Clears the frame so that areas the transformed image does not cover come out
                    // transparent.
                    ds.Clear(Windows.UI.Colors.Transparent);
                    ds.DrawImage(effect, imageOffset);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so a failing frame does not propagate out
                // of the effect.
                Logger.Log(string.Format("ken burns effect exception: {0}", e.ToString()), Category.Exception, "ProcessFrame");
            }
        }
    }
}
