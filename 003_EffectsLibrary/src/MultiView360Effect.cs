/*
 * Draws each incoming GPU video frame through a renderer that shows four views from one camera
 * position. SetEncodingProperties builds the Win2D device and the renderer. It also fixes four
 * look-at matrices, 90 degrees apart around the vertical axis, and one shared perspective
 * projection. ProcessFrame then wraps the input and output Direct3D surfaces, gives the input to
 * the renderer as its texture and draws into the output. Width and Height are read from the
 * configuration property set, so SetProperties must have supplied them before
 * SetEncodingProperties computes the aspect ratio.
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
    /// Class containing the basic video effect that will apply and draw a 360 video to the screen as a 3d renderer
    /// </summary>
    internal sealed partial class MultiView360Effect : IBasicVideoEffect, IEffectMulti360Class
    {
        private VideoEncodingProperties _currentEncodingProperties;
        /// <summary>
        /// Win2D device wrapping the pipeline's Direct3D device; it is replaced on every
        /// SetEncodingProperties call and disposed in Close.
        /// </summary>
        private CanvasDevice _canvasDevice;
        /// <summary>
        /// Property set supplied through SetProperties; Width and Height are read from it, and it
        /// stays null until SetProperties runs.
        /// </summary>
        private IPropertySet _configuration;
        MultiRenderer sphere; // the renderer for drawing it

        // the cameras for the 3d 360
        System.Numerics.Vector3 cameraPosition;
        /// <summary>
        /// Up vector shared by every look-at matrix; +Y makes the four views turn around the
        /// vertical axis.
        /// </summary>
        System.Numerics.Vector3 cameraUpVectorPosition;
        System.Numerics.Vector3 cameraTarget; // where we are looking
        System.Numerics.Vector3 cameraTarget2; // where we are looking
        System.Numerics.Vector3 cameraTarget3; // where we are looking
        System.Numerics.Vector3 cameraTarget4; // where we are looking

        private float Width
        {

            get
            {
                // Yields 0 when there is no configuration or no Width key; the cast unboxes, so
                // the stored value must be a boxed float or an InvalidCastException is thrown.
                if (_configuration != null && _configuration.ContainsKey("Width"))
                {
                    return (float)_configuration["Width"];
                }
                else
                    return 0.0f;
            }
            // Writes straight into the property set, so SetProperties must already have supplied
            // one.
            set { _configuration["Width"] = value; }
        }
        private float Height
        {

            get
            {
                // Same fallback as Width: 0 when absent, and the stored value must be a boxed
                // float.
                if (_configuration != null && _configuration.ContainsKey("Height"))
                {
                    return (float)_configuration["Height"];
                }
                else
                    return 0.0f;
            }
            set { _configuration["Height"] = value; }
        }
       
        public void ProcessFrame(ProcessVideoFrameContext context)
        {
            // Wraps the incoming GPU surface as a bitmap for this frame only; the using block
            // disposes it once drawing ends.
            using (CanvasBitmap bitmap = CanvasBitmap.CreateFromDirect3D11Surface(_canvasDevice, context.InputFrame.Direct3DSurface))
            {
                // Drawing targets the output frame's surface directly, so whatever the renderer
                // draws becomes the effect's output.
                using (CanvasRenderTarget renderTarget = CanvasRenderTarget.CreateFromDirect3D11Surface(_canvasDevice, context.OutputFrame.Direct3DSurface))
                using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
                {
                    // The texture is set before Draw so the renderer samples the current frame.
                    sphere.SetTexture(bitmap);                    
                    sphere.Draw(ds);
                   
                }
            }
        }


        /// <summary>
        /// Rebuilds everything tied to the Direct3D device: the old Win2D device is disposed first
        /// and a fresh renderer is created for the new one.
        /// </summary>
        public void SetEncodingProperties(VideoEncodingProperties encodingProperties, IDirect3DDevice device)
        {
            _currentEncodingProperties = encodingProperties;
            _canvasDevice?.Dispose();
            _canvasDevice = CanvasDevice.CreateFromDirect3D11Device(device);
            sphere = new MultiRenderer(_canvasDevice); // set up the 360 renderer
            _MySenderDevice = device;
            cameraPosition = new System.Numerics.Vector3();
            cameraPosition.X = 0.0f; cameraPosition.Y = 0.0f; cameraPosition.Z = 0.0f;
            cameraUpVectorPosition = new System.Numerics.Vector3();
            cameraUpVectorPosition.X = 0.0f; cameraUpVectorPosition.Y = 1.0f; cameraUpVectorPosition.Z = 0.0f;
            // Angle π gives sin ≈ 0 and cos = -1, so the first camera looks down -Z; Y is tan(0) =
            // 0, which keeps every target on the horizon.
            cameraTarget = new System.Numerics.Vector3()
            {
                X = (float)Math.Sin((Math.PI) / 1.0f),
                Z = (float)Math.Cos((Math.PI) / 1.0f),
                Y = (float)Math.Tan((Math.PI * 0.0f) / 180.0f)
            };
            // Angle 3π/2 gives (-1, 0, ≈0), looking down -X.
            cameraTarget2 = new System.Numerics.Vector3()
            {
                X = (float)Math.Sin((3.0f * Math.PI) / 2.0f),
                Z = (float)Math.Cos((3.0f * Math.PI) / 2.0f),
                Y = (float)Math.Tan((Math.PI * 0.0f) / 180.0f)
            };
            // Angle 0 gives (0, 0, 1), looking down +Z.
            cameraTarget3 = new System.Numerics.Vector3()
            {
                X = (float)Math.Sin(0.0f),
                Z = (float)Math.Cos(0.0f),
                Y = (float)Math.Tan((Math.PI * 0.0f) / 180.0f)
            };
            // Angle π/2 gives (1, 0, ≈0), looking down +X, which completes four views spaced 90
            // degrees apart.
            cameraTarget4 = new System.Numerics.Vector3()
            {
                X = (float)Math.Sin((1.0f * Math.PI) / 2.0f),
                Z = (float)Math.Cos((1.0f * Math.PI) / 2.0f),
                Y = (float)Math.Tan((Math.PI * 0.0f) / 180.0f)
            };
            /*
             * Use these to add the camera positions for each camera in the renderer
             */
            sphere.SetViews(
                System.Numerics.Matrix4x4.CreateLookAt(cameraPosition, cameraTarget, cameraUpVectorPosition),
                System.Numerics.Matrix4x4.CreateLookAt(cameraPosition, cameraTarget2, cameraUpVectorPosition),
                System.Numerics.Matrix4x4.CreateLookAt(cameraPosition, cameraTarget3, cameraUpVectorPosition),
                System.Numerics.Matrix4x4.CreateLookAt(cameraPosition, cameraTarget4, cameraUpVectorPosition)
                );
            // One projection serves all four views: a 1-radian (about 57 degree) field of view,
            // near plane 0.1 and far plane 10. The aspect ratio is Width / Height from the
            // configuration, so if either key is absent the getter yields 0 and the ratio is not
            // finite.
            System.Numerics.Matrix4x4 projection = System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView(1.0f, Width / Height, .1f, 10);
            sphere.SetProjections(
                projection,projection,projection,projection
                );
            
        }
        /// <summary>
        /// Only stores the property set; nothing is read from it until SetEncodingProperties runs.
        /// </summary>
        public void SetProperties(IPropertySet configuration)
        {
            _configuration = configuration;
          
        }
        /// <summary>
        /// False because ProcessFrame writes a new image into the output frame.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        public MediaMemoryTypes SupportedMemoryTypes
        {
            // GPU only, which matches ProcessFrame's use of the frames' Direct3D surfaces.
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

                // Builds a new list on each read, holding a single format: uncompressed 32-bit
                // ARGB at 800x600.
                List < VideoEncodingProperties > encodingProperties = new List<VideoEncodingProperties>();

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
        /// No frames are held between calls, so there is nothing to discard.
        /// </summary>
        public void DiscardQueuedFrames()
        {

        }
    }
}
