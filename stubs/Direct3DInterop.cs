// Stand-in for the Direct3DInterop sphere renderer, a native Direct3D component that draws a texture
// on the inside of a sphere. Nothing is rendered: Draw records the texture, views and projections it
// was given on the drawing session's target surface.
using System.Numerics;
using Microsoft.Graphics.Canvas;
using Windows.Graphics.DirectX.Direct3D11;

namespace Direct3DInterop
{
    public sealed class Renderer
    {
        private IDirect3DSurface texture;
        private Matrix4x4 view;
        private Matrix4x4 projection;

        public Renderer(ICanvasResourceCreator resourceCreator)
        {
        }

        public void SetTexture(IDirect3DSurface texture)
        {
            this.texture = texture;
        }

        public void SetView(Matrix4x4 view)
        {
            this.view = view;
        }

        public void SetProjection(Matrix4x4 projection)
        {
            this.projection = projection;
        }

        public void Draw(CanvasDrawingSession drawingSession)
        {
            drawingSession.Record("Renderer.Draw", texture, view, projection);
        }
    }

    public sealed class MultiRenderer
    {
        private IDirect3DSurface texture;
        private Matrix4x4[] views = new Matrix4x4[4];
        private Matrix4x4[] projections = new Matrix4x4[4];

        public MultiRenderer(ICanvasResourceCreator resourceCreator)
        {
        }

        public void SetTexture(IDirect3DSurface texture)
        {
            this.texture = texture;
        }

        public void SetViews(Matrix4x4 view1, Matrix4x4 view2, Matrix4x4 view3, Matrix4x4 view4)
        {
            views = new[] { view1, view2, view3, view4 };
        }

        public void SetProjections(Matrix4x4 projection1, Matrix4x4 projection2, Matrix4x4 projection3, Matrix4x4 projection4)
        {
            projections = new[] { projection1, projection2, projection3, projection4 };
        }

        public void Draw(CanvasDrawingSession drawingSession)
        {
            drawingSession.Record("MultiRenderer.Draw", texture, views[0], views[1], views[2], views[3], projections[0], projections[1], projections[2], projections[3]);
        }
    }
}
