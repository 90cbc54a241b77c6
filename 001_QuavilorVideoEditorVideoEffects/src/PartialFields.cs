// The fields of the partial effect classes that their own files use without declaring.
using Windows.Foundation;
using Windows.UI;

namespace Quavilor.VideoEditor.VideoEffects
{
    sealed partial class RotateVideoEffect
    {
        private Rect canvasRect;
        /// <summary>
        /// Rect is a struct, so until it is assigned this field has zero width and height; passing
        /// it to Commons.GetScale as the image divides by zero, which gives infinity or NaN rather
        /// than throwing.
        /// </summary>
        private Rect imageRect;
    }
}

namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    public sealed partial class FadeEffect
    {
        private Rect canvasRect;
    }

    public sealed partial class KenBurnsEffect
    {
        private Rect rectParameter;
    }

    public sealed partial class KenBurnsEffect2
    {
        private Rect canvasRect;
    }

    public sealed partial class MoveEffect
    {
        private Rect canvasRect;
        private Rect finalRectangle;
    }
}

namespace Quavilor.VideoEditor.VideoEffects.Compositor
{
    sealed partial class ChromaKeyCompositor
    {
        private Rect canvasRect;
    }

    sealed partial class FadeOutCompositor
    {
        private Rect canvasRect;
    }

    internal sealed partial class KenBurnsCompositor
    {
        private Rect canvasRect;
    }

    internal sealed partial class OverlayBlendCompositor
    {
        private Rect canvasRect;
    }

    sealed partial class TransitionFadeCompositor
    {
        private Rect canvasRect;
    }
}

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal sealed partial class TextVideoEffect
    {
        private Rect canvasRect;
        private Rect textRect;
        /// <summary>
        /// Color is a struct: until it is assigned, every channel is zero, alpha included, so text
        /// drawn with it would be fully transparent.
        /// </summary>
        private Color textColor;
        private Color outlineColor;
    }

    public sealed partial class ZoomEffect
    {
        private Rect canvasRect;
    }

    internal partial class CaptionData
    {
        /// <summary>
        /// These fields are public, unlike the private ones of the effects, so code outside
        /// CaptionData can read and write each caption's rects and colours directly; being structs,
        /// they are copied whenever they are read.
        /// </summary>
        public Rect textRect;
        public Rect bgRect;
        public Color foregroundColor;
        public Color backgroundColor;
    }

    sealed partial class CaptionEffect
    {
        private Rect canvasRect;
    }

    sealed partial class TitleTextEffect
    {
        private Rect canvasRect;
        private Rect mainTextRect;
        private Rect subTextRect;
        private Color textColor;
        private Color outlineColor;
    }
}
