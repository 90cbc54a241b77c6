/*
 * Shows a still frame as a texture on a sphere and turns the view around inside it, driven by a
 * Win2D animated canvas. SetBitmap copies the frame's pixels into an array held by the control, so
 * the texture can be built at once if the canvas exists, or later when OnCreateResources creates
 * the renderer. On each Update tick with autoplay on, the horizontal angle advances and the
 * vertical angle eases back toward level. Draw smooths the spin toward those angles, turns it into
 * a look-at target and draws the sphere. IsPaused starts and stops the canvas loop, and is applied
 * when the canvas appears.
 */
using System;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Media;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI;
using Windows.Graphics.Imaging;

namespace CyleVel.Controls
{
    public sealed partial class Camera360PauseControl : Control, ICamera360PauseClass
    {
        /// <summary>
        /// Degrees added to PausedAngleX per Update tick; at Win2D's default fixed step of 60 ticks
        /// a second that is 12 degrees a second.
        /// </summary>
        const float AUTO_PLAY_X_SPEED = 0.2f;
        /// <summary>
        /// Scales the log-based levelling step: at PausedAngleY = -30, ln 30 ≈ 3.40, giving about
        /// 0.136 degrees per tick.
        /// </summary>
        const float AUTO_PLAY_Y_SPEED = 0.04f;
        /// <summary>
        /// Created in OnCreateResources together with canvas, so code that checks canvas for null
        /// may use it.
        /// </summary>
        private Direct3DInterop.Renderer pausedSphere;
        /// <summary>
        /// Last frame's pixels kept in memory so the texture can be rebuilt whenever canvas
        /// resources are created.
        /// </summary>
        private Color[] bitmapColorArrayFromCamera;
        /// <summary>
        /// Pixel size matching the colour array; blank arrays made on null or failed input reuse
        /// it, so before any frame they are empty.
        /// </summary>
        private Size colorArraySize;
        private CanvasAnimatedControl canvas;

        /// <summary>
        /// Smoothed angles in degrees that Draw actually renders, chasing PausedAngleX and
        /// PausedAngleY.
        /// </summary>
        private float currentSpinX;
        private float currentSpinY;
        /// <summary>
        /// Unit-distance point the camera looks at; StartAutoplay reads the sign of its Y, so
        /// levelling follows the last drawn frame.
        /// </summary>
        Vector3 cameraTarget;
        Vector3 cameraPosition;
        Vector3 cameraUpVectorPosition;
        private float pausedHeight;
        private float pausedWidth;
        /// <summary>
        /// Set by ClearBitmap so the next Draw snaps to the target angles instead of easing toward
        /// them.
        /// </summary>
        private bool isFirstAngle;
        /// <summary>
        /// True only while SetBitmap(SoftwareBitmap) copies a new frame, so a Draw during that copy
        /// paints black.
        /// </summary>
        private bool imageShouldBeCleared;
        private bool isPaused;
#pragma warning disable 0108
        /// <summary>
        /// Also drives the canvas timer; before the canvas exists only the field is stored, and
        /// OnCreateResources applies it.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return isPaused;
            }
            set
            {
                isPaused = value;

                if (isPaused)
                {
                    PauseCanvas();

                }
                else
                {
                    StartCanvas();
                }
            }
        }
#pragma warning restore 0108
        public void ResetState(bool isAutoplayEnabled)
        {
            #region validate : temporary frame problem
            //CanvasControl can't draw surface frame when image is not changed. so we make PausedAngleX, PausedAngleY to 0 when reset. This is for setting image have changed.
            PausedAngleX = PausedAngleY = 0;
            #endregion

            currentSpinX = currentSpinY = 0;
            ResetCamera();
            IsAutoplayEnabled = isAutoplayEnabled;
        }

        /// <summary>
        /// The camera sits at the origin, inside the sphere, with +Y up; the zeroed target is
        /// replaced by the next Draw.
        /// </summary>
        private void ResetCamera()
        {
            cameraPosition.X = 0;
            cameraPosition.Y = 0;
            cameraPosition.Z = 0;

            cameraUpVectorPosition.X = 0;
            cameraUpVectorPosition.Y = 1.0f;
            cameraUpVectorPosition.Z = 0;

            cameraTarget.X = 0;
            cameraTarget.Y = 0;
            cameraTarget.Z = 0;
        }

        private void OnSizeChangedFired(object sender, SizeChangedEventArgs e)
        {
            pausedHeight = (float)ActualHeight;
            pausedWidth = (float)ActualWidth;
        }

        protected override void OnApplyTemplate()
        {
            var canvasAnimatedControl = GetTemplateChild<CanvasAnimatedControl>("pausedCanvasAnimatedControl");
            if (canvasAnimatedControl != null)
            {
                canvasAnimatedControl.CreateResources += OnCreateResources;
                canvasAnimatedControl.Draw += OnDraw;
                canvasAnimatedControl.Update += OnUpdate;
            }
        }

        /// <summary>
        /// Runs once per fixed-step tick of the canvas, separate from Draw, so angles advance at a
        /// steady rate.
        /// </summary>
        private void OnUpdate(ICanvasAnimatedControl sender, CanvasAnimatedUpdateEventArgs args)
        {
            if (IsAutoplayEnabled)
            {
                StartAutoplay();
            }
        }

        /// <summary>
        /// The horizontal angle grows without bound. The vertical angle moves toward zero and is
        /// clamped so it never crosses level. For example, PausedAngleY = -20 gives a negative
        /// target Y and a step of ln 20 × 0.04 ≈ 0.12, so the angle becomes -19.88.
        /// </summary>
        private void StartAutoplay()
        {
            PausedAngleX += AUTO_PLAY_X_SPEED;
            // Log of |PausedAngleY| is zero at 1, so the pull toward level slows as the angle
            // shrinks and stops within 1 degree; Math.Max with 1 keeps Log from going negative,
            // which would push the angle away from level.
            var deltaYSpeed = ((float)Math.Log(Math.Max(Math.Abs(PausedAngleY), 1)) * AUTO_PLAY_Y_SPEED);
            // When the target Y is exactly zero neither branch runs, so a level view stays level.
            if (cameraTarget.Y < 0)
            {
                PausedAngleY += deltaYSpeed;
                // The clamp stops a large step from overshooting past level into the other half.
                PausedAngleY = Math.Min(PausedAngleY, 0);
            }
            else if (cameraTarget.Y > 0)
            {
                PausedAngleY -= deltaYSpeed;
                PausedAngleY = Math.Max(PausedAngleY, 0);
            }
        }

        /// <summary>
        /// Builds the renderer when the canvas creates device resources, and uploads any frame
        /// stored before then.
        /// </summary>
        private void OnCreateResources(CanvasAnimatedControl sender, CanvasCreateResourcesEventArgs args)
        {
            canvas = sender;

            //Need to this set to use Win2D rendering timer
            canvas.Paused = IsPaused;

            pausedSphere = new Direct3DInterop.Renderer(canvas);

            if (bitmapColorArrayFromCamera != null)
            {
                pausedSphere.SetTexture(CanvasBitmap.CreateFromColors(canvas, bitmapColorArrayFromCamera, (int)colorArraySize.Width, (int)colorArraySize.Height));
            }
            ResetCamera();
        }

        private void OnDraw(ICanvasAnimatedControl sender, CanvasAnimatedDrawEventArgs args)
        {
            if (imageShouldBeCleared)
            {
                args.DrawingSession.Clear(Colors.Black);
            }
            else
            {

                //Without smooth filter While autoplay spin is stopped, if angle is changed, 
                // surface paused jumps to maximum head angle.
                if (isFirstAngle)
                {
                    // Equivalent to assigning the target angles directly, so no easing happens on
                    // this frame.
                    currentSpinX += PausedAngleX - currentSpinX;
                    currentSpinY += PausedAngleY - currentSpinY;
                    isFirstAngle = false;
                }
                else
                {
                    // - Low-pass filter
                    currentSpinX += (float)((PausedAngleX - currentSpinX) * 0.25);
                    // Each frame closes a quarter of the remaining gap: moving from 0 toward 40
                    // gives 10, 17.5, 23.1 and so on.
                    currentSpinY += (float)((PausedAngleY - currentSpinY) * 0.25);
                }
                
                // The horizontal angle picks a point on the unit circle in the XZ plane: 0° looks
                // along +Z and 90° along +X.
                cameraTarget.X = (float)Math.Sin(Math.PI * currentSpinX / 180);
                cameraTarget.Z = (float)Math.Cos(Math.PI * currentSpinX / 180);
                // Tan gives the height at horizontal distance 1, so 45° gives Y = 1; the height
                // grows without limit as the angle nears 90°.
                cameraTarget.Y = (float)Math.Tan(Math.PI * currentSpinY / 180);

                pausedSphere.SetView(Matrix4x4.CreateLookAt(cameraPosition, cameraTarget, cameraUpVectorPosition));
                // Field of view is 1 radian, near plane 0.1 and far plane 10, with the aspect
                // ratio taken from the control's size.
                pausedSphere.SetProjection(Matrix4x4.CreatePerspectiveFieldOfView(1, pausedWidth / pausedHeight, 0.1f, 10));

                pausedSphere.Draw(args.DrawingSession);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the named part is absent or of another type.
        /// </summary>
        private T GetTemplateChild<T>(string name) where T : class
        {
            var child = GetTemplateChild(name);
            if (child == default(T) || (child != null && !(child is T)))
            {
                return default(T);
            }
            return (T)child;
        }

        /// <summary>
        /// Converts the bitmap on the shared device; the converted bitmap can be disposed because
        /// the overload copies its pixels into the array.
        /// </summary>
        public void SetBitmap(SoftwareBitmap softwareBitmap)
        {
            imageShouldBeCleared = true;
            using (CanvasBitmap canvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(CanvasDevice.GetSharedDevice(), softwareBitmap))
            {
                SetBitmap(canvasBitmap);
            }
            imageShouldBeCleared = false;
        }
        /// <summary>
        /// If the bitmap is null or reading it fails, the result is an all-zero, transparent frame
        /// of the previous size.
        /// </summary>
        internal void SetBitmap(CanvasBitmap canvasBitmapFromPlayingVideo)
        {
            try
            {
                if (canvasBitmapFromPlayingVideo != null)
                {
                    bitmapColorArrayFromCamera = canvasBitmapFromPlayingVideo.GetPixelColors();

                    colorArraySize.Height = canvasBitmapFromPlayingVideo.SizeInPixels.Height;
                    colorArraySize.Width = canvasBitmapFromPlayingVideo.SizeInPixels.Width;
                }
                else
                {
                    bitmapColorArrayFromCamera = new Color[(int)(colorArraySize.Width * colorArraySize.Height)];
                }
            }
            catch (Exception)
            {
                bitmapColorArrayFromCamera = new Color[(int)(colorArraySize.Width * colorArraySize.Height)];
            }

            // Without a canvas, the colours wait in the array for OnCreateResources.
            if (canvas != null)
            {
                pausedSphere.SetTexture(CanvasBitmap.CreateFromColors(canvas, bitmapColorArrayFromCamera, (int)colorArraySize.Width, (int)colorArraySize.Height));
            }
        }

        /// <summary>
        /// Uploads a transparent texture sized from the control's width and height, and makes the
        /// next Draw snap to the angles.
        /// </summary>
        public void ClearBitmap()
        {
            if (canvas != null)
            {
                pausedSphere.SetTexture(CanvasBitmap.CreateFromColors(canvas, new Color[(int)(pausedWidth * pausedHeight)], (int)pausedWidth, (int)pausedHeight));
            }

            isFirstAngle = true;
        }

        /// <summary>
        /// Stops Win2D's update and draw loop; it does nothing before the canvas is created.
        /// </summary>
        public void PauseCanvas()
        {
            if (canvas != null)
            {
                canvas.Paused = true;
            }
        }

        public void StartCanvas()
        {
            if (canvas != null)
            {
                canvas.Paused = false;
            }
        }
    }
}
