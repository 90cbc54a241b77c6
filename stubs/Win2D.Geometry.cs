// Stand-in for Win2D's geometry (Microsoft.Graphics.Canvas.Geometry): a path builder keeps the
// figure calls made on it and a geometry what it was made from; nothing is tessellated.
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;
using Windows.Graphics.DirectX.Direct3D11;

namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasFigureLoop
    {
        Closed,
    }

    public enum CanvasDashStyle
    {
        Solid,
    }

    public sealed class CanvasStrokeStyle
    {
        public CanvasDashStyle DashStyle { get; set; }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }

    public sealed class CanvasPathBuilder : IDisposable
    {
        /// <summary>
        /// Figure calls are kept in any order here, where Win2D rejects a segment added outside a
        /// BeginFigure and EndFigure pair.
        /// </summary>
        internal readonly List<DrawCall> Figures = new List<DrawCall>();

        public CanvasPathBuilder(ICanvasResourceCreator resourceCreator)
        {
        }

        public void BeginFigure(Vector2 startPoint)
        {
            Figures.Add(new DrawCall(nameof(BeginFigure), new object[] { startPoint }));
        }

        public void AddArc(Vector2 centerPoint, float radiusX, float radiusY, float startAngle, float sweepAngle)
        {
            Figures.Add(new DrawCall(nameof(AddArc), new object[] { centerPoint, radiusX, radiusY, startAngle, sweepAngle }));
        }

        public void AddLine(Vector2 endPoint)
        {
            Figures.Add(new DrawCall(nameof(AddLine), new object[] { endPoint }));
        }

        public void EndFigure(CanvasFigureLoop figureLoop)
        {
            Figures.Add(new DrawCall(nameof(EndFigure), new object[] { figureLoop }));
        }

        public void Dispose()
        {
        }
    }

    public sealed class CanvasGeometry : IDisposable
    {
        private readonly string source;

        private CanvasGeometry(string source)
        {
            this.source = source;
        }

        public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder)
        {
            return new CanvasGeometry(string.Join(", ", pathBuilder.Figures));
        }

        public static CanvasGeometry CreateText(CanvasTextLayout textLayout)
        {
            return new CanvasGeometry(textLayout.ToString());
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return "CanvasGeometry(" + source + ")";
        }
    }
}
