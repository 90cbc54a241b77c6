/*
 * Composites each overlay surface onto a black canvas through one shared Transform2DEffect, then
 * draws the background frame over the overlay's position with an opacity that falls over time.
 * Each overlay's matrix chains several steps: orientation correction for photos tagged as rotated
 * 90 or 270 degrees, the overlay's own rotation, fitting into the canvas, and an optional Ken
 * Burns zoom and pan. Ken Burns animations are cached per clip start time, advanced by the
 * background frame's time, and push their values into the scaleAnimation and translateAnimation
 * fields before the matrix is built. SetEncodingProperties must run first, because it creates the
 * device and sizes canvasRect.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Storage.FileProperties;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Quavilor.LoggerService;
using Quavilor.VideoEditor.Libraries.Services.Common;
using Quavilor.VideoEditor.VideoEffectsAnimation;

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    internal sealed partial class KenBurnsCompositor : IVideoCompositor
    {
        /// <summary>
        /// A single effect is reused for every overlay; its Source and TransformMatrix are
        /// overwritten per surface, and Close disposes it.
        /// </summary>
        private Transform2DEffect transform2DEffect = new Transform2DEffect();

        private CanvasDevice canvasDevice;
        /// <summary>
        /// Keyed by Ken Burns start ticks. An entry is built the first time a start time is seen
        /// and nothing here removes it. Two clips with the same start time therefore share the
        /// first clip's animation values.
        /// </summary>
        private Dictionary<long, AnimatedPropertyCollection> animationDictionary = new Dictionary<long, AnimatedPropertyCollection>();

        /// <summary>
        /// These matrices are fields but are reset to identity for each overlay, so nothing carries
        /// over between surfaces.
        /// </summary>
        private Matrix3x2 translate = Matrix3x2.Identity;
        private Matrix3x2 relocate = Matrix3x2.Identity;
        private Matrix3x2 scale = Matrix3x2.Identity;
        private Matrix3x2 rotation = Matrix3x2.Identity;
        private Matrix3x2 preRotation = Matrix3x2.Identity;
        private Matrix3x2 preTranslate = Matrix3x2.Identity;
        private Matrix3x2 preScale = Matrix3x2.Identity;
        private Matrix3x2 preTranslateRotation = Matrix3x2.Identity;
        private Matrix3x2 rotateFix = Matrix3x2.Identity;

        private VideoEncodingProperties encodingProperties;
        /// <summary>
        /// Animated zoom factor, written only by the scale animation's callback. It multiplies
        /// kenburnsInitialScale when the matrix is built.
        /// </summary>
        private float scaleAnimation = 0f;
        /// <summary>
        /// Animated pan, written by the X and Y animation callbacks and applied negated as the
        /// final translation.
        /// </summary>
        private Vector2 translateAnimation;
        private Vector2 kenburnsCenterPoint = Vector2.Zero;

        public bool TimeIndependent => false;

        public void Close(MediaEffectClosedReason reason)
        {
            canvasDevice?.Dispose();
            transform2DEffect.Dispose();
        }

        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
        }

        public void DiscardQueuedFrames()
        {
        }

        /// <summary>
        /// Each call replaces the device. canvasRect takes the output size, which every fit and Ken
        /// Burns computation below is measured against.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device)
        {
            encodingProperties = backgroundProperties;
            canvasDevice?.Dispose();
            canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
            canvasRect.Width = encodingProperties.Width;
            canvasRect.Height = encodingProperties.Height;
        }

        public void CompositeFrame(CompositeVideoFrameContext context)
        {
            try
            {
                using (CanvasRenderTarget canvasRenderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasBitmap backgroundFrameSurface = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, context.BackgroundFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = canvasRenderTarget.CreateDrawingSession())
                {
                    // Anything the transformed images do not cover stays black.
                    ds.Clear(Windows.UI.Colors.Black);
                    foreach (var surface in context.SurfacesToOverlay)
                        using (CanvasBitmap sourceDirect3dSurface = CanvasBitmap.CreateFromDirect3D11Surface(canvasDevice, surface))
                        {
                            var overlay = context.GetOverlayForSurface(surface);
                            // Starts from the overlay's own rotation in degrees; a photo's
                            // orientation tag may add to it below.
                            var overlayRotation = overlay.Clip.GetOverlayRotation();
                            var clipRect = overlay.Clip.GetClipRect();
                            var kenburnsStartTime = overlay.Clip.GetKenburnsStartTime();
                            var rotateClipAngle = false;
                            var frameRotation = 0;
                            // Only photos are re-oriented. Rotate90 adds 90 and Rotate270 adds
                            // 270, wrapping at 360, so a 180 overlay with a Rotate90 photo becomes
                            // 270.
                            if (overlay.Clip.GetIsVideo() == false)
                            {
                                var photoOrientationValue = overlay.Clip.GetPhotoOrientationValue();
                                if (photoOrientationValue == PhotoOrientation.Rotate270 || photoOrientationValue == PhotoOrientation.Rotate90)
                                {
                                    if (photoOrientationValue == PhotoOrientation.Rotate90)
                                    {
                                        overlayRotation = (overlayRotation + 90) % 360;
                                        frameRotation = 90;
                                    }
                                    else
                                    {
                                        overlayRotation = (overlayRotation + 270) % 360;
                                        frameRotation = 270;
                                    }
                                    rotateClipAngle = true;
                                }
                            }

                            // Source size; it is swapped below for quarter turns so that the scale
                            // ratio uses the rotated shape.
                            var surfaceWidth = sourceDirect3dSurface.Bounds.Width;
                            var surfaceHeight = sourceDirect3dSurface.Bounds.Height;

                            transform2DEffect.Source = sourceDirect3dSurface;
                            var rotateClipFitRect = new Rect();
                            var rotateClipFitCenter = Vector2.Zero;
                            translate = Matrix3x2.Identity;
                            relocate = Matrix3x2.Identity;
                            scale = Matrix3x2.Identity;
                            rotation = Matrix3x2.Identity;
                            preRotation = Matrix3x2.Identity;
                            preTranslate = Matrix3x2.Identity;
                            preScale = Matrix3x2.Identity;
                            preTranslateRotation = Matrix3x2.Identity;
                            rotateFix = Matrix3x2.Identity;

                            if (rotateClipAngle)
                            {
                                if (frameRotation == 270)
                                {
                                    // For Rotate270: fit a rectangle with the clip's sides swapped
                                    // into the surface and move it to the origin. Then turn it 90
                                    // degrees about its bottom-left corner, shift it up by its
                                    // height, and stretch it back to the full surface size.
                                    rotateClipFitRect = Commons.FitRect(new Rect(0, 0, clipRect.Height, clipRect.Width), sourceDirect3dSurface.Bounds);

                                    preTranslateRotation.Translation = new Vector2(-(float)rotateClipFitRect.X, -(float)rotateClipFitRect.Y);
                                    rotateClipFitCenter = new Vector2(0, (float)rotateClipFitRect.Height);
                                    preRotation.Rotation((float)Commons.DegreeToRadian(90), rotateClipFitCenter);
                                    preTranslate.Translation = new Vector2(0, -(float)rotateClipFitRect.Height);
                                    preScale.Scale((float)sourceDirect3dSurface.Bounds.Width / (float)rotateClipFitRect.Height, (float)sourceDirect3dSurface.Bounds.Height / (float)rotateClipFitRect.Width);
                                }
                                else if (frameRotation == 90)
                                {
                                    // For Rotate90, the mirror of the branch above: turn 270
                                    // degrees about the fitted rectangle's top-right corner, then
                                    // shift it left by its width.
                                    rotateClipFitRect = Commons.FitRect(new Rect(0, 0, clipRect.Height, clipRect.Width), sourceDirect3dSurface.Bounds);

                                    preTranslateRotation.Translation = new Vector2(-(float)rotateClipFitRect.X, -(float)rotateClipFitRect.Y);
                                    rotateClipFitCenter = new Vector2((float)rotateClipFitRect.Width, 0);
                                    preRotation.Rotation((float)Commons.DegreeToRadian(270), rotateClipFitCenter);
                                    preTranslate.Translation = new Vector2(-(float)rotateClipFitRect.Width, 0);
                                    preScale.Scale((float)sourceDirect3dSurface.Bounds.Width / (float)rotateClipFitRect.Height, (float)sourceDirect3dSurface.Bounds.Height / (float)rotateClipFitRect.Width);
                                }
                            }

                            // A quarter turn swaps width and height for both the source and the
                            // clip, so a 1920x1080 clip at 90 degrees is fitted as 1080x1920.
                            if (overlayRotation == 90 || overlayRotation == 270)
                            {
                                (surfaceHeight, surfaceWidth) = (surfaceWidth, surfaceHeight);
                                (clipRect.Height, clipRect.Width) = (clipRect.Width, clipRect.Height);
                            }

                            // Where the overlay lands on the canvas; its size drives the scale
                            // ratio and its offset drives relocate.
                            var fitRect = Commons.FitRect(clipRect, canvasRect);
                            var kenburnsInitialScale = 1.0f;
                            if (overlay.Clip.HasKenburns())
                            {
                                bool overlayIsLandscape = (float)clipRect.Width / (float)clipRect.Height > 1.0f;
                                // Picks the larger of the two canvas-to-fit ratios so the zoomed
                                // image covers the canvas on both axes. For example, a 1920x1080
                                // canvas and a 1440x1080 fit give max(1.333, 1) = 1.333.
                                kenburnsInitialScale = (float)Math.Max(canvasRect.Width / fitRect.Width, canvasRect.Height / fitRect.Height);
                                kenburnsCenterPoint = new Vector2((float)canvasRect.Width / 2f, (float)canvasRect.Height / 2f);

                                // Built once per start time. ComputeKenBurns supplies start and
                                // end values for scale and for X and Y translation, and each
                                // becomes a linear animation over the clip's Ken Burns duration.
                                if (!animationDictionary.ContainsKey(kenburnsStartTime))
                                {
                                    animationDictionary[kenburnsStartTime] = new AnimatedPropertyCollection(TimeSpan.FromTicks(kenburnsStartTime));
                                    Commons.ComputeKenBurns(overlay.Clip.IsUpside(), kenburnsInitialScale, (float)overlay.Position.Height, (float)canvasRect.Height, overlayIsLandscape,
                                        out float kbTranslateXAnimationFrom,
                                        out float kbTranslateYAnimationFrom,
                                        out float kbTranslateXAnimation,
                                        out float kbTranslateYAnimation,
                                        out float kbScaleAnimationFrom,
                                        out float kbScaleAnimation);

                                    animationDictionary[kenburnsStartTime].Add(new FloatAnimatedProperty(kbScaleAnimationFrom,
                                                                                                     kbScaleAnimation,
                                                                                                     TimeSpan.FromTicks(overlay.Clip.GetKenburnsDuration()),
                                                                                                     Easings.Linear,
                                                                                                     value => scaleAnimation = value));
                                    animationDictionary[kenburnsStartTime].Add(new FloatAnimatedProperty(kbTranslateXAnimationFrom,
                                                                                                     kbTranslateXAnimation,
                                                                                                     TimeSpan.FromTicks(overlay.Clip.GetKenburnsDuration()),
                                                                                                     Easings.Linear,
                                                                                                     value => translateAnimation.X = value));
                                    animationDictionary[kenburnsStartTime].Add(new FloatAnimatedProperty(kbTranslateYAnimationFrom,
                                                                                                     kbTranslateYAnimation,
                                                                                                     TimeSpan.FromTicks(overlay.Clip.GetKenburnsDuration()),
                                                                                                     Easings.Linear,
                                                                                                     value => translateAnimation.Y = value));
                                }

                                // Advances the animations to the background frame's time. This
                                // must happen before the matrix is built below, because it updates
                                // scaleAnimation and translateAnimation.
                                animationDictionary[kenburnsStartTime].ProcessFrame(context.BackgroundFrame);
                            }

                            // The rotation pivot depends on the angle. At 90 degrees it is the
                            // bottom-left corner, with a shift up by the height; at 180 it is the
                            // centre; at 270 it is the top-right corner, with a shift left by the
                            // width. At 0 the matrix stays identity.
                            Vector2 rotationCenterPoint = Vector2.Zero;
                            if (overlayRotation == 90)
                            {
                                rotationCenterPoint = new Vector2(0, (float)sourceDirect3dSurface.Bounds.Height);
                                translate.Translation = new Vector2(0, -(float)sourceDirect3dSurface.Bounds.Height);
                            }
                            else if (overlayRotation == 180)
                            {
                                rotationCenterPoint = new Vector2((float)sourceDirect3dSurface.Bounds.Width / 2, (float)sourceDirect3dSurface.Bounds.Height / 2);
                            }
                            else if (overlayRotation == 270)
                            {
                                rotationCenterPoint = new Vector2((float)sourceDirect3dSurface.Bounds.Width, 0);
                                translate.Translation = new Vector2(-(float)sourceDirect3dSurface.Bounds.Width, 0);
                            }

                            // Maps the (possibly swapped) source size onto fitRect. For example, a
                            // 1920x1080 source fitted to 1440x810 scales by 0.75 on both axes.
                            var scaleRatio = new Vector2((float)fitRect.Width / (float)surfaceWidth, (float)fitRect.Height / (float)surfaceHeight);

                            rotation.Rotation((float)Commons.DegreeToRadian(overlayRotation), rotationCenterPoint);
                            Matrix3x2 kenburnsScale = Matrix3x2.Identity;
                            Matrix3x2 kenburnsTranslate = Matrix3x2.Identity;

                            relocate.Translation = new Vector2((float)fitRect.X, (float)fitRect.Y);

                            // Ken Burns zooms about the canvas centre by the cover scale times the
                            // animated factor, then pans by the negated animated offset.
                            if (overlay.Clip.HasKenburns())
                            {
                                kenburnsScale.Scale(kenburnsInitialScale * scaleAnimation, kenburnsCenterPoint);
                                kenburnsTranslate.Translation = new Vector2(-translateAnimation.X, -translateAnimation.Y);
                            }

                            scale.Scale(scaleRatio.X, scaleRatio.Y);

                            if (rotateClipAngle)
                            {
                                // Non-identity only for photos tagged Rotate90 or Rotate270; every
                                // other overlay keeps rotateFix as identity.
                                rotateFix = preTranslateRotation * preRotation * preTranslate * preScale;
                            }

                            // System.Numerics multiplies row vectors, so the steps apply left to
                            // right: orientation fix, rotation, translate, scale, move to the fit
                            // position, Ken Burns zoom, then pan. Reordering the factors changes
                            // the result.
                            transform2DEffect.TransformMatrix = rotateFix * rotation * translate * scale * relocate * kenburnsScale * kenburnsTranslate;

                            ds.DrawImage(transform2DEffect);
                            // The background is drawn over the overlay's position with opacity 1 -
                            // 2 x (seconds since the overlay's delay). That gives 1 at the delay,
                            // 0.5 after 0.25 s and 0 at 0.5 s.
                            ds.DrawImage(backgroundFrameSurface, overlay.Position, overlay.Position, (float)(1.0d - (context.OutputFrame.RelativeTime.Value - overlay.Delay).TotalSeconds * 2));
                        }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and ends this frame's drawing. The output keeps whatever was
                // already drawn, and the next frame starts again.
                Logger.Log(string.Format("zoom effect exception: {0}", ex.ToString()), Category.ERROR, nameof(CompositeFrame));
            }
        }
    }
}
