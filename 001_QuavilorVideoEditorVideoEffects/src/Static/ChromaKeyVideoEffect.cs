/*
 * Removes near-black pixels from each GPU video frame with the Lumia imaging chroma-key effect and
 * writes the result into the output frame. SetEncodingProperties must run before ProcessFrame. It
 * wraps the pipeline's Direct3D device in a Win2D CanvasDevice and creates the image source and
 * renderer that ProcessFrame reuses. For each frame, the input surface is attached to the image
 * source and the chroma-key effect reads from it. The result is rendered into a render target
 * built over the output surface, and both surfaces are detached afterwards.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.UI;
using Windows.Foundation;
using Windows.Media.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.DirectX;
using Windows.Media.MediaProperties;

using Lumia.Imaging;
using Lumia.Imaging.Adjustments;

using GPUVideoEffects = Lumia.Imaging.Compositing.ChromaKeyEffect;
namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed class ChromaKeyVideoEffect : Windows.Media.Effects.IBasicVideoEffect, IChromaKeyLumiaEffectClass
    {
                

        /// <summary>
        /// Holds whatever SetProperties last stored, and is null until that call.
        /// </summary>
        public Windows.Foundation.Collections.IPropertySet Properties => this.properties;

        #region Device-dependent resources.

        private Windows.Foundation.Collections.IPropertySet properties;
        private Microsoft.Graphics.Canvas.CanvasDevice canvasDevice;
        

        private Lumia.Imaging.Direct3DSurfaceImageSource surfaceImageSource;
        private Lumia.Imaging.Direct3DSurfaceRenderer surfaceRenderer;
        #endregion

        #region Effect properties.

        /// <summary>
        /// A new empty list is built on every read, so this effect names no particular encoding.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Windows.Media.MediaProperties.VideoEncodingProperties> SupportedEncodingProperties { get { return new System.Collections.Generic.List<Windows.Media.MediaProperties.VideoEncodingProperties>(); } }

        public Windows.Media.Effects.MediaMemoryTypes SupportedMemoryTypes
        {
            // Gpu means frames arrive as Direct3D surfaces, which is how ProcessFrame reads them
            // through Direct3DSurface.
            get { return Windows.Media.Effects.MediaMemoryTypes.Gpu; }
        }

        public bool TimeIndependent
        {
            get { return false; }
        }

        /// <summary>
        /// False because ProcessFrame writes its own result into the output frame.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        #endregion



        public void Close(Windows.Media.Effects.MediaEffectClosedReason reason)
        {
            // Only the canvas device is released here, and the next SetEncodingProperties call
            // creates a new one.
            this.canvasDevice?.Dispose();
        }

        

        public void DiscardQueuedFrames()
        {
        }

        /// <summary>
        /// If we support the Gpu memory, something must draw.
        /// In other words, something must read the input frame and produce the output frame.
        /// The input and output frames might, or might not be the same frame.
        /// </summary>
        public void ProcessFrame(Windows.Media.Effects.ProcessVideoFrameContext context)
        {
            Windows.Graphics.DirectX.Direct3D11.IDirect3DSurface inputSurface = context.InputFrame.Direct3DSurface;
            Windows.Graphics.DirectX.Direct3D11.IDirect3DSurface outputSurface = context.OutputFrame.Direct3DSurface;

            // When either frame has no GPU surface, the frame is skipped and nothing is written to
            // the output.
            if (inputSurface == null || outputSurface == null)
            {
                return;
            }

            this.surfaceImageSource.Direct3DSurface = inputSurface;
            // The key color and tolerance are reset on every frame, so values set on the shared
            // effect elsewhere do not last. Pixels within a color distance of 0.25 of black are
            // the ones keyed out.
            this.chromaKeyEffect.Color = Colors.Black;
            this.chromaKeyEffect.ColorDistance = 0.25;
            this.chromaKeyEffect.Source = this.surfaceImageSource;

            // Creates the renderer when SetEncodingProperties has not done so. The image source
            // has no such fallback, so ProcessFrame still depends on that earlier call.
            if (this.surfaceRenderer == null)
            {
                this.surfaceRenderer = new Lumia.Imaging.Direct3DSurfaceRenderer();
            }
            // The render target is a Win2D view over the output surface, created on the device
            // from SetEncodingProperties, so that device must come from the frame's own Direct3D
            // device.
            Microsoft.Graphics.Canvas.CanvasRenderTarget renderTarget = Microsoft.Graphics.Canvas.CanvasRenderTarget.CreateFromDirect3D11Surface(this.canvasDevice, outputSurface);
            this.surfaceRenderer.Direct3DSurface = renderTarget;


            surfaceRenderer.Source = chromaKeyEffect;

            // Blocks until rendering finishes, because ProcessFrame is synchronous and the render
            // target is disposed right after.
            surfaceRenderer.RenderAsync().AsTask().Wait();

            renderTarget.Dispose();

            // Detaching the surfaces drops references to the pipeline's frames, so the next frame
            // starts clean.
            this.surfaceImageSource.Direct3DSurface = null;
            this.surfaceRenderer.Direct3DSurface = null;
        }

        public void SetEncodingProperties(Windows.Media.MediaProperties.VideoEncodingProperties encodingProperties, Windows.Graphics.DirectX.Direct3D11.IDirect3DDevice device)
        {
            this.canvasDevice?.Dispose();
            this.canvasDevice = Microsoft.Graphics.Canvas.CanvasDevice.CreateFromDirect3D11Device(device);

            if (this.surfaceImageSource == null)
            {
                this.surfaceImageSource = new Lumia.Imaging.Direct3DSurfaceImageSource();
            }
            if (this.surfaceRenderer == null)
            {
                this.surfaceRenderer = new Lumia.Imaging.Direct3DSurfaceRenderer();
            }

            
        }

        public void SetProperties(Windows.Foundation.Collections.IPropertySet configuration)
        {
            this.properties = configuration;
        }
        /// <summary>
        /// Created once per instance and reused for every frame; only its color, distance and
        /// source change per frame.
        /// </summary>
        private Lumia.Imaging.Compositing.ChromaKeyEffect chromaKeyEffect = new Lumia.Imaging.Compositing.ChromaKeyEffect();
    }
}
