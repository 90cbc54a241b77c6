/*
 * Holds the text and style settings of one caption: stroke, underline, strikethrough, shadow,
 * inner shadow, per-character colors, background, balloon, animation and text format. Most members
 * match by name the parameters of CaptionRenderer.DrawCanvas. Some are public fields and others
 * auto-properties, and the class has no logic of its own.
 */
namespace Quavilor.VideoEditor.VideoEffects.Static {
    using Microsoft.Graphics.Canvas.Text;
    using Windows.Foundation;
    using Windows.UI;
    using Quavilor.VideoEditor.VideoEffectsAnimation;
    using Quavilor.VideoEditor.Libraries.Services.Common;

    internal partial class CaptionData {
        public string captionText;

        public bool HasStroke { get; set; }

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public bool HasUnderline { get; set; }

        public bool HasStrikethrough { get; set; }

        public bool HasShadow { get; set; }

        public bool HasMultipleColor { get; set; }

        public Color ShadowColor { get; set; }

        public float ShadowDistance { get; set; }

        public double ShadowOpacity { get; set; }

        public float textAlpha;

        public double padding;

        public bool hasBackground;

        public Commons.BaloonStyle BaloonStyle { get; set; }

        public Color BaloonColor { get; set; }

        public bool IsInnerShadow { get; set; }

        public AnimatedPropertyCollection animationContainer;

        public CanvasTextFormat canvasTextFormat;
    }

}
