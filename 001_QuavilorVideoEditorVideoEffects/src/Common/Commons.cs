using System;
using System.Collections.Generic;
using System.Numerics;
using Windows.Foundation;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace Quavilor.VideoEditor.Libraries.Services.Common
{
    /// <summary>
    /// What the video effects share: the formats they take, the fitting of an image into the frame
    /// and the Ken Burns motion.
    /// </summary>
    public static class Commons
    {
        /// <summary>
        /// Balloon shapes behind a caption. CaptionRenderer draws Basic and Square; None draws no
        /// balloon.
        /// </summary>
        public enum BaloonStyle
        {
            None,
            Basic,
            Square,
        }

        /// <summary>
        /// How far the Ken Burns motion zooms into a landscape image: a fifth.
        /// </summary>
        private const float KenBurnsZoom = 1.2f;

        /// <summary>
        /// The effects draw with Win2D on the GPU, which takes ARGB32 frames of any size.
        /// </summary>
        public static IReadOnlyList<VideoEncodingProperties> SupportedEncodingProperties => new List<VideoEncodingProperties> { new VideoEncodingProperties { Subtype = MediaEncodingSubtypes.Argb32 } };

        public static MediaMemoryTypes SupportedMemoryTypes => MediaMemoryTypes.Gpu;

        /// <summary>
        /// The factor that fits an image into a canvas with its aspect kept: the smaller of the two
        /// ratios.
        /// </summary>
        public static double GetScale(Rect imageRect, Rect canvasRect)
        {
            return Math.Min(canvasRect.Width / imageRect.Width, canvasRect.Height / imageRect.Height);
        }

        /// <summary>
        /// The image scaled by GetScale and centred in the canvas.
        /// </summary>
        public static Rect FitRect(Rect imageRect, Rect canvasRect)
        {
            double scale = GetScale(imageRect, canvasRect);
            double width = imageRect.Width * scale;
            double height = imageRect.Height * scale;
            return new Rect(canvasRect.X + (canvasRect.Width - width) / 2, canvasRect.Y + (canvasRect.Height - height) / 2, width, height);
        }

        /// <summary>
        /// The scale that brings a frame of the canvas size to the size of the overlay's position.
        /// </summary>
        public static Vector2 GetOverlayScale(Rect canvasRect, Rect overlayPosition)
        {
            return new Vector2((float)(overlayPosition.Width / canvasRect.Width), (float)(overlayPosition.Height / canvasRect.Height));
        }

        public static double DegreeToRadian(double degree)
        {
            return degree * Math.PI / 180;
        }

        /// <summary>
        /// The Ken Burns motion of an image of the given height that has been scaled by scale about
        /// the canvas centre to cover the canvas: the zoom factor on top of that scale and the pan
        /// offset, both from and to. A landscape image zooms in from its centre; any other image,
        /// taller than the canvas once it covers it, pans from its top edge to its bottom edge, or
        /// from the bottom to the top when upside.
        /// </summary>
        public static void ComputeKenBurns(bool upside, float scale, float height, float canvasHeight, bool isLandscape,
            out float xFrom, out float yFrom, out float xTo, out float yTo, out float scaleFrom, out float scaleTo)
        {
            xFrom = xTo = 0;
            scaleFrom = 1;
            if (isLandscape)
            {
                yFrom = yTo = 0;
                scaleTo = KenBurnsZoom;
                return;
            }
            // The scaled image overhangs the canvas by half its excess at the top and at the
            // bottom; a pan offset of minus that half shows the top edge.
            float overhang = (height * scale - canvasHeight) / 2;
            yFrom = upside ? overhang : -overhang;
            yTo = -yFrom;
            scaleTo = 1;
        }
    }

    /// <summary>
    /// The reference frame sizes, width and height, at which caption sizes are used as given; each
    /// is 1080 high.
    /// </summary>
    public static class LocalSettings
    {
        public static readonly Tuple<float, float> p16_9 = Tuple.Create(1920f, 1080f);
        public static readonly Tuple<float, float> p4_3 = Tuple.Create(1440f, 1080f);
        public static readonly Tuple<float, float> p2_1 = Tuple.Create(2160f, 1080f);
    }

    /// <summary>
    /// Sets a matrix to a scale or a rotation, replacing what it held, so an effect can rebuild the
    /// same field for every frame.
    /// </summary>
    public static class Matrix3x2Extensions
    {
        public static void Scale(ref this Matrix3x2 matrix, float scale)
        {
            matrix = Matrix3x2.CreateScale(scale);
        }

        public static void Scale(ref this Matrix3x2 matrix, float scale, Vector2 centerPoint)
        {
            matrix = Matrix3x2.CreateScale(scale, centerPoint);
        }

        public static void Scale(ref this Matrix3x2 matrix, float xScale, float yScale)
        {
            matrix = Matrix3x2.CreateScale(xScale, yScale);
        }

        public static void Rotation(ref this Matrix3x2 matrix, float radians, Vector2 centerPoint)
        {
            matrix = Matrix3x2.CreateRotation(radians, centerPoint);
        }
    }
}
