/*
 * Draws each incoming GPU video frame through a single-view renderer whose camera sits at the
 * origin and turns to a yaw and pitch read from a shared configuration property set. SetProperties
 * stores that property set and seeds the current spin, and SetEncodingProperties builds the Win2D
 * device and renderer. ProcessFrame eases the current spin toward the configured SpinX and SpinY,
 * rebuilds the view and projection, and draws into the output frame. A PlaybackState kept in the
 * same property set drives a two-frame blank-out followed by a snap back to the configured angles.
 * Each frame's input bitmap is also published in the property set under CanvasLastBitmap.
 */
using Microsoft.Graphics.Canvas;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Direct3DInterop;
using System.Numerics;
using Windows.ApplicationModel;
using Windows.System;
using Windows.Storage;
namespace EffectsLibrary
{
    /// <summary>
    /// Stages of the pause handling, stored in the configuration so the effect and whoever writes
    /// the property set share them; ProcessFrame moves from PausedStageOne through PausedStageTwo
    /// and ReturningFromPause back to Playing, one step per frame.
    /// </summary>
    enum PlaybackState { Playing, PausedStageOne, PausedStageTwo, ReturningFromPause}
    
    /// <summary>
    /// Class containing the basic video effect that will apply and draw a 360 video to the screen as a 3d renderer
    /// </summary>
    internal sealed partial class SingleView360Effect : IBasicVideoEffect, IEffect360Class
    {
        private VideoEncodingProperties _currentEncodingProperties;
        private CanvasDevice _canvasDevice;
        private IPropertySet _configuration;
        /// <summary>
        /// Yaw in degrees that the camera actually uses, eased toward SpinX each frame.
        /// </summary>
        float currentSpinX = 0.0f; // the current spin of it
        /// <summary>
        /// Pitch in degrees, eased toward SpinY; its tangent becomes the target's Y.
        /// </summary>
        float currentSpinY = 0.0f; // the current spin of it
        Renderer sphere; // the renderer for drawing it
        private float SpinX
        {
            get
            {
                // Target yaw in degrees; 0 when absent, and the unboxing cast needs the stored
                // value to be a boxed float.
                if (_configuration != null && _configuration.ContainsKey("SpinX"))
                {
                    return (float)_configuration["SpinX"];
                }
                else
                    return 0.0f;
            }
            set { _configuration["SpinX"] = value; } // spin of the sphere on X axis
        }
        private float SpinY
        {
            get
            {
                // Target pitch in degrees, with the same fallback and cast rule as SpinX.
                if (_configuration != null && _configuration.ContainsKey("SpinY"))
                {
                    return (float)_configuration["SpinY"];
                }
                else
                    return 0.0f;
            }
            set { _configuration["SpinY"] = value; } // spin of the sphere on Y axis
        }

        System.Numerics.Vector3 cameraPosition;
        System.Numerics.Vector3 cameraUpVectorPosition;
        System.Numerics.Vector3 cameraTarget; // where we are looking
        /// <summary>
        /// Last input frame as a bitmap; it is kept across calls because it is also published in
        /// the configuration, and it is disposed only when the next frame replaces it.
        /// </summary>
        private CanvasBitmap inputBitmap;
        private float Width
        {

            get
            {
                // Frame size used both for the aspect ratio and for the blank texture's pixel
                // count; 0 when absent.
                if (_configuration != null && _configuration.ContainsKey("Width"))
                {
                    return (float)_configuration["Width"];
                }
                else
                    return 0.0f;
            }
            set { _configuration["Width"] = value; }
        }
        private float Height
        {

            get
            {
                if (_configuration != null && _configuration.ContainsKey("Height"))
                {
                    return (float)_configuration["Height"];
                }
                else
                    return 0.0f;
            }
            set { _configuration["Height"] = value; }
        }
        private PlaybackState ReturningFromPause
        {

            get
            {
                // A missing configuration or key counts as Playing.
                if (_configuration != null && _configuration.ContainsKey("ReturningFromPause"))
                {
                    return (PlaybackState)_configuration["ReturningFromPause"];
                }
                else
                    return PlaybackState.Playing;
            }
            // Writes back into the property set, so any reader of the configuration sees the stage
            // advance.
            set { _configuration["ReturningFromPause"] = value; }
        }
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            // The previous frame's bitmap is released once the next frame takes its place.
            inputBitmap?.Dispose();
            inputBitmap = CanvasBitmap.CreateFromDirect3D11Surface(_canvasDevice, context.InputFrame.Direct3DSurface);
            // The published bitmap is the same object that is disposed at the start of the next
            // call, so a reader must use it before the next frame arrives.
            _configuration["CanvasLastBitmap"] = inputBitmap;
            using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(_canvasDevice, context.OutputFrame.Direct3DSurface))
            using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
            {
                switch (ReturningFromPause)
                {
                    case PlaybackState.Playing:
                        sphere.SetTexture(inputBitmap);
                        // Closes a quarter of the remaining gap each frame: with SpinX 90 and a
                        // current value of 0, the yaw goes 22.5, 39.375, 52.03…, leaving 0.75^n of
                        // the gap after n frames.
                        currentSpinX += (float)((SpinX - currentSpinX) * 0.25);
                        currentSpinY += (float)((SpinY - currentSpinY) * 0.25);
                        break;
                    case PlaybackState.PausedStageOne:
                        // Replaces the texture with a Width by Height bitmap of default all-zero
                        // colours, draws it and advances the stage; the early return skips the
                        // spin, camera and projection update for this frame.
                        sphere.SetTexture(CanvasBitmap.CreateFromColors(_canvasDevice, new Windows.UI.Color[(int)(Width * Height)], (int)Width, (int)Height));
                        ReturningFromPause = PlaybackState.PausedStageTwo;
                        sphere.Draw(ds);
                        return;
                    case PlaybackState.PausedStageTwo:
                        // Draws once more with the texture the renderer was last given, without
                        // touching the camera, then moves on to ReturningFromPause.
                        ReturningFromPause = PlaybackState.ReturningFromPause;
                        sphere.Draw(ds);
                        return;
                    case PlaybackState.ReturningFromPause:
                        sphere.SetTexture(inputBitmap);
                        // Restores the live frame and jumps straight to the configured angles
                        // instead of easing; for example, a current value of 10 with SpinX 90
                        // becomes 90 in one step.
                        currentSpinX += SpinX - currentSpinX;
                        currentSpinY += SpinY - currentSpinY;
                        ReturningFromPause = PlaybackState.Playing;
                        break;
                }
                    // Yaw turns the target around the vertical axis: spin 0 gives (0, y, 1) and 90
                    // gives (1, y, 0). Pitch sets y to the tangent of the angle, so 45 degrees
                    // gives y = 1 and values near ±90 send y toward infinity.
                    cameraTarget.X = (float)Math.Sin((Math.PI * currentSpinX) / 180.0f);
                    cameraTarget.Z = (float)Math.Cos((Math.PI * currentSpinX) / 180.0f);
                    cameraTarget.Y = (float)Math.Tan((Math.PI * currentSpinY) / 180.0f);
                    // The camera stays at the origin with +Y up, so only the target changes from
                    // frame to frame.
                    sphere.SetView(System.Numerics.Matrix4x4.CreateLookAt(cameraPosition, cameraTarget, cameraUpVectorPosition));
                    // Rebuilt every frame, so a change to Width or Height takes effect at once:
                    // 1-radian field of view, near 0.1, far 10.
                    sphere.SetProjection(System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView(1.0f, Width / Height, .1f, 10));
                    sphere.Draw(ds);
            }
        }


        /// <summary>
        /// Rebuilds everything tied to the Direct3D device: the old Win2D device is disposed and a
        /// fresh renderer is created.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            _currentEncodingProperties = encodingProperties;
            _canvasDevice?.Dispose();
            _canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
                    sphere = new Renderer(_canvasDevice); // set up the 360 renderer
            _MySenderDevice = device;
            cameraPosition = new System.Numerics.Vector3();
            cameraPosition.X = 0.0f; cameraPosition.Y = 0.0f; cameraPosition.Z = 0.0f;
            cameraUpVectorPosition = new System.Numerics.Vector3();
            cameraUpVectorPosition.X = 0.0f; cameraUpVectorPosition.Y = 1.0f; cameraUpVectorPosition.Z = 0.0f;
            cameraTarget = new System.Numerics.Vector3();
            // Starts at the origin, but every ProcessFrame path that builds the view overwrites it
            // first.
            cameraTarget.X = 0.0f; cameraTarget.Y = 0.0f; cameraTarget.Z = 0.0f;
        }
        public void SetProperties(IPropertySet configuration)
        {
            _configuration = configuration;
            // Seeds the current spin with the configured values, so the first frame starts at the
            // target angles instead of easing from 0.
            currentSpinX = SpinX;
            currentSpinY = SpinY;
        }
        /// <summary>
        /// False because ProcessFrame writes a new image into the output frame.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        public MediaMemoryTypes SupportedMemoryTypes
        {
            get { return MediaMemoryTypes.Gpu; }
        }

        public bool TimeIndependent
        {
            get { return false; } // as we cannot guarentee where it will go we set this to false
        }
        public IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties
        {
            get
            {

                List < VideoEncodingProperties > encodingProperties = new List<VideoEncodingProperties>();

                // A new single-entry list on each read: uncompressed 32-bit ARGB at 800x600.
                encodingProperties.Add(VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Argb32, 800, 600));
                return encodingProperties;
            }
        }
        /// <summary>
        /// Releases the Win2D device; only SetEncodingProperties creates a new one.
        /// </summary>
        public void Close(MediaEffectClosedReason reason)
        {
            if(_canvasDevice != null)
            _canvasDevice.Dispose();
        }

        /// <summary>
        /// Nothing is queued; the only frame kept is inputBitmap, which the next ProcessFrame
        /// replaces.
        /// </summary>
        public void DiscardQueuedFrames()
        {

        }
    }
}
