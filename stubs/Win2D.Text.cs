// Stand-in for Win2D's text (Microsoft.Graphics.Canvas.Text): a format holds its settings and a
// layout its text, format, size and the ranges set on it. Nothing is measured: a layout's bounds are
// the size it was given.
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.UI;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasWordWrapping
    {
        Wrap,
    }

    public enum CanvasHorizontalAlignment
    {
        Left,
        Center,
    }

    public enum CanvasVerticalAlignment
    {
        Top,
        Bottom,
    }

    public sealed class CanvasTextFormat : IDisposable
    {
        /// <summary>
        /// Null until set, where a Win2D text format starts with the Segoe UI family.
        /// </summary>
        public string FontFamily { get; set; }
        /// <summary>
        /// 0 until set, where Win2D starts a text format at size 20.
        /// </summary>
        public float FontSize { get; set; }
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public FontStyle FontStyle { get; set; }
        public CanvasWordWrapping WordWrapping { get; set; }
        public CanvasHorizontalAlignment HorizontalAlignment { get; set; }
        public CanvasVerticalAlignment VerticalAlignment { get; set; }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }

    public sealed class CanvasTextLayout : IDisposable
    {
        private readonly string text;
        private readonly CanvasTextFormat textFormat;
        private readonly List<DrawCall> rangeSettings = new List<DrawCall>();

        public CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString, CanvasTextFormat textFormat, float requestedWidth, float requestedHeight)
        {
            text = textString;
            this.textFormat = textFormat;
            LayoutBounds = new Rect(0, 0, requestedWidth, requestedHeight);
        }

        public Rect LayoutBounds { get; }

        public void SetUnderline(int characterIndex, int characterCount, bool hasUnderline)
        {
            rangeSettings.Add(new DrawCall(nameof(SetUnderline), new object[] { characterIndex, characterCount, hasUnderline }));
        }

        public void SetStrikethrough(int characterIndex, int characterCount, bool hasStrikethrough)
        {
            rangeSettings.Add(new DrawCall(nameof(SetStrikethrough), new object[] { characterIndex, characterCount, hasStrikethrough }));
        }

        public void SetColor(int characterIndex, int characterCount, Color color)
        {
            rangeSettings.Add(new DrawCall(nameof(SetColor), new object[] { characterIndex, characterCount, color }));
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return "CanvasTextLayout(\"" + text + "\", " + textFormat + ", " + LayoutBounds + (rangeSettings.Count == 0 ? "" : ", " + string.Join(", ", rangeSettings)) + ")";
        }
    }
}
